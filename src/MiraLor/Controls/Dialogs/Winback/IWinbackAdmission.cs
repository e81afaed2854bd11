/*
 * Exposes one flag telling whether the user is in winback.
 */
namespace MiraLor.Controls.Dialogs.Winback;

public interface IWinbackAdmission
{
    bool IsInWinback { get; }
}
