namespace MiraLor.Controls.Dialogs.PersonalPromo;

/// <summary>
/// Watches, for a free user, when a personal promo becomes available or goes away.
/// </summary>
public interface IPersonalPromoMonitoring
{
    void Start(DateTime installationDateUtc);

    void Stop();

    event EventHandler PromoAvailabilityChanged;
}
