/*
 * Decides whether the fallback promo may be shown, and records when it was shown. IsPromoAvailable
 * first rules out a disabled config, premium users, users with expired subscriptions, and a cart
 * whose in-app SKU matches the configured one. It then counts whole days since the last display,
 * or since first startup if there was none, and compares them with the matching threshold.
 * RecordShown stores the current UTC time, which moves later checks onto the last-seen branch.
 */
using System;

using MiraLor.AppMode;
using MiraLor.Settings;
using MiraLor.TagManager.Providers.FallbackPromo;

using QuareFen.Core.Contracts.Interfaces;

using OfficeSuite.Settings;
using OfficeSuite.TagManager.FallbackPromo;

namespace MiraLor.Controls.Dialogs.FallbackPromo;

public class FallbackPromoAvailability : IFallbackPromoAvailability
{
    private readonly IApplicationMode applicationMode;
    private readonly IFallbackOfferConfigProvider configProvider;
    private readonly ISharedSettingsRepository settingsRepository;
    private readonly IDateTimeProvider dateTimeProvider;
    private readonly IQuarefenRegistries quarefenRegistries;

    public FallbackPromoAvailability(
        IApplicationMode applicationMode,
        IFallbackOfferConfigProvider configProvider,
        ISharedSettingsRepository settingsRepository,
        IDateTimeProvider dateTimeProvider,
        IQuarefenRegistries quarefenRegistries)
    {
        ArgumentNullException.ThrowIfNull(applicationMode);
        ArgumentNullException.ThrowIfNull(configProvider);
        ArgumentNullException.ThrowIfNull(settingsRepository);
        ArgumentNullException.ThrowIfNull(dateTimeProvider);
        ArgumentNullException.ThrowIfNull(quarefenRegistries);

        this.applicationMode = applicationMode;
        this.configProvider = configProvider;
        this.settingsRepository = settingsRepository;
        this.dateTimeProvider = dateTimeProvider;
        this.quarefenRegistries = quarefenRegistries;
    }

    public bool IsPromoAvailable(string cartInApp = null)
    {
        FallbackOfferConfiguration config = configProvider.GetFallbackOfferConfiguration();

        // IsSame is an ordinal comparison, so a null cartInApp matches a null config.InApp and
        // blocks the promo.
        if (!config.IsEnabled || applicationMode.IsPremium || applicationMode.HasExpiredSubscriptions || IsSame(cartInApp, config.InApp))
        {
            return false;
        }

        DateTime now = dateTimeProvider.UtcNow;

        int daysAgo;
        int daysAgoThreshold;
        DateTime lastSeenDate = settingsRepository.Read<IFallbackPromoSettings>().FallbackLastDisplayedUtc;

        // MinValue is the default DateTime, meaning the promo has never been displayed.
        if (lastSeenDate == DateTime.MinValue)
        {
            // The user has never seen the promo! Without a readable startup date the wait can't be
            // counted, so the promo is not shown.
            if (!quarefenRegistries.TryReadStartupDate(out DateTime firstStartup))
            {
                return false;
            }

            // TimeSpan.Days truncates: 2 days and 23 hours counts as 2.
            daysAgo = (now - firstStartup).Days;
            daysAgoThreshold = config.InstalledDateThreshold;
        }
        else
        {
            daysAgo = (now - lastSeenDate).Days;
            daysAgoThreshold = config.LastSeenDateThreshold;
        }

        // Once shown, the promo stays available for less than 24 hours after that display (daysAgo
        // 0), then again once the threshold is reached. With a threshold of 7: 5 hours ago gives
        // true, 3 days gives false, 7 days gives true.
        return IsPromoDayToday(daysAgo, lastSeenDate) || daysAgo >= daysAgoThreshold;
    }

    public void RecordShown()
    {
        DateTime shownUtc = dateTimeProvider.UtcNow;
        // The atomic write keeps concurrent writers from overwriting each other's timestamp.
        settingsRepository.ReadWriteAtomic((IFallbackPromoSettings settings) =>
        {
            settings.FallbackLastDisplayedUtc = shownUtc;
        });
    }

    private static bool IsPromoDayToday(int daysAgo, DateTime lastSeenDate)
    {
        // The MinValue check stops a first startup within the last day from counting as a same-day
        // repeat.
        return lastSeenDate != DateTime.MinValue && daysAgo == 0;
    }

    private static bool IsSame(string cartInApp, string fallbackInApp)
    {
        return string.Equals(cartInApp, fallbackInApp);
    }
}
