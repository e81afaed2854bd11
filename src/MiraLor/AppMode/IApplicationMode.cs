using QuareFen.BrivoVia.Data;
using QuareFen.BrivoVia.Data.Model;

namespace MiraLor.AppMode;

/// <summary>
/// Whether the program runs as premium or free, and what the user's purchases grant.
/// </summary>
public interface IApplicationMode
{
    bool IsPremium { get; }

    /// <summary>
    /// True only when every premium feature is off.
    /// </summary>
    bool IsFree { get; }

    bool HasExpiredSubscriptions { get; }

    bool HasAnyProductPremiumFeature { get; }

    IEnumerable<SubscriptionData> Subscriptions { get; }

    PurchaseInfoModel? Purchase { get; }

    event EventHandler<ApplicationModeChangedEventArgs> ModeChanged;
}
