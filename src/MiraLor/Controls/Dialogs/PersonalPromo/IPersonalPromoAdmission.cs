/*
 * Exposes one flag telling whether the user has a personal promo.
 */
namespace MiraLor.Controls.Dialogs.PersonalPromo;

public interface IPersonalPromoAdmission
{
    bool HasPersonalPromo { get; }
}
