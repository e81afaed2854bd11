/*
 * Exposes one flag telling whether a trial is available.
 */
namespace MiraLor.Controls.Dialogs.Trial.TrialAvailability;

public interface ITrialAvailability
{
    bool IsTrialAvailable { get; }
}
