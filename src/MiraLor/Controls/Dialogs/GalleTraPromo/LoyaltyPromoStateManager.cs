using System;
using System.Collections.Generic;
using System.Linq;

using MiraLor.AppMode;
using MiraLor.Settings;
using MiraLor.TagManager.Providers.LoyaltyPromo;
using MiraLor.Utils;

using QuareFen.Core.Contracts.Interfaces;
using QuareFen.Monetization.Premium;
using QuareFen.Monetization.Purchases;
using QuareFen.BrivoVia.Data;

using OfficeSuite.Settings;
using OfficeSuite.TagManager.LoyaltyPromo;

namespace MiraLor.Controls.Dialogs.GalleTraPromo;

/// <summary>
/// Manages the state and eligibility of the Loyalty Promo offer.  
/// <para>
/// Determines whether the promo should be shown based on dialog frequency, subscription eligibility,  
/// and premium feature availability. The dialog frequency is the smallest time interval between two promo offer displays.
/// </para>
/// </summary>
public class LoyaltyPromoStateManager
{
    /// <summary>
    /// Shared empty map used when there is no purchase, so every premium feature counts as missing.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> NoFeatures = new Dictionary<string, string>();

    private IApplicationMode applicationMode;

    private ISharedSettingsRepository settingsRepository;

    private ILoyaltyPromoConfigProvider configProvider;

    private readonly ILoyaltyPromoProductPremiumFeatures loyaltyPromoProductPremiumFeatures;
    private readonly FeatureVerifier featureVerifier;
    private readonly IDateTimeProvider dateTimeProvider;

    public LoyaltyPromoStateManager(IApplicationMode applicationMode, ISharedSettingsRepository settingsRepository, ILoyaltyPromoConfigProvider configProvider, ILoyaltyPromoProductPremiumFeatures loyaltyPromoProductPremiumFeatures, FeatureVerifier featureVerifier, IDateTimeProvider dateTimeProvider)
    {
        this.applicationMode = applicationMode;
        this.settingsRepository = settingsRepository;
        this.configProvider = configProvider;
        this.loyaltyPromoProductPremiumFeatures = loyaltyPromoProductPremiumFeatures;
        this.featureVerifier = featureVerifier;
        this.dateTimeProvider = dateTimeProvider;
    }

    /// <summary>
    /// Determines whether enough time has passed since the last dialog display to allow it again today.
    /// </summary>
    public bool ShouldShowDialog()
    {
        // A stored value of DateTime.MinValue gives a very large day gap, so a dialog that has
        // never been shown passes the check.
        DateTime dlgLastDisplayed = settingsRepository.Read<ILoyaltyPromoSettings>().DialogLastDisplayed;

        // Compares calendar dates, not elapsed time. Example: shown at 23:50, checked at 00:10 the
        // next day, gives 1 day.
        return (dateTimeProvider.UtcNow.Date - dlgLastDisplayed.Date).Days
            >= configProvider.GetLoyaltyPromoConfig().DialogFrequencyDays;
    }

    /// <summary>
    /// Determines whether the offer is available by checking configuration flags.
    /// </summary>
    public bool IsPromoAvailable()
    {
        LoyaltyPromoConfiguration config = configProvider.GetLoyaltyPromoConfig();

        // Check if configuration is enabled, the user is premium and has a subscription older than the threshold
        if (config.IsEnabled &&
            applicationMode.IsPremium &&
            applicationMode.Subscriptions.Any(sub => sub.ValidFrom.HasValue && IsOlderThan(sub.ValidFrom.Value, config.OldSubscriptionThresholdDays)))
        {
            // True when at least one of the product's premium features is not supported by the
            // features currently available.
            return DoesNotHaveAllPremiumFeatures(applicationMode.Purchase?.Available ?? NoFeatures, loyaltyPromoProductPremiumFeatures.PremiumFeatures);
        }

        return false;
    }

    /// <summary>
    /// Gets the subscription eligible for the promo offer.  
    /// A subscription is eligible if premium for at least the configured threshold days.  
    /// If multiple subscriptions exist, the first match is returned.
    /// </summary>
    public SubscriptionData GetEligibleSubscriptionOrDefault()
    {
        // The threshold is read from the configuration again for each subscription, and
        // subscriptions without ValidFrom are skipped.
        return applicationMode.Subscriptions.FirstOrDefault(sub =>
            sub.ValidFrom.HasValue &&
            IsOlderThan(sub.ValidFrom.Value, configProvider.GetLoyaltyPromoConfig().OldSubscriptionThresholdDays));
    }

    /// <summary>
    /// validFrom is a Unix timestamp. Fractional days count, so 29.9 days does not meet a 30-day
    /// threshold.
    /// </summary>
    private bool IsOlderThan(long validFrom, int daysThreshold)
    {
        DateTime dateFromUnixTimestamp = UnixTimeConverter.FromUnixTimestamp(validFrom);
        return (dateTimeProvider.UtcNow - dateFromUnixTimestamp).TotalDays >= daysThreshold;
    }

    private bool DoesNotHaveAllPremiumFeatures(IReadOnlyDictionary<string, string> features, IEnumerable<string> premiumFeatures)
    {
        return !premiumFeatures.All(feature => featureVerifier.IsFeatureSupported(feature, features));
    }
}
