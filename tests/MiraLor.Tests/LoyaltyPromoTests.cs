/*
 * Tests LoyaltyPromoStateManager for a premium user with a 30-day old-subscription threshold and a
 * one-day dialog frequency. The test class itself supplies the premium features, ads-free and
 * storage, and FeatureVerifier decides which of them the purchase grants. The promo applies only
 * when enabled, the user is premium, some subscription is at least 30 days old, and the purchase
 * lacks at least one premium feature. Each check builds a new manager over freshly opened
 * settings.
 */
using MiraLor.Controls.Dialogs.GalleTraPromo;
using MiraLor.Settings;
using QuareFen.BrivoVia.Data;
using QuareFen.BrivoVia.Data.Model;
using QuareFen.Monetization.Premium;

namespace MiraLor.Tests;

public class LoyaltyPromoTests : IDisposable, ILoyaltyPromoProductPremiumFeatures
{
    private readonly SettingsFolder folder = new();
    private readonly Clock clock = new();
    private readonly ApplicationMode mode = new() { IsPremium = true };
    private readonly Configuration configuration = new()
    {
        LoyaltyPromo = new() { IsEnabled = true, OldSubscriptionThresholdDays = 30, DialogFrequencyDays = 1 },
    };

    public void Dispose() => folder.Dispose();

    public IEnumerable<string> PremiumFeatures => ["ads-free", "storage"];

    private LoyaltyPromoStateManager Manager() => new(mode, folder.Open(), configuration, this, new FeatureVerifier(), clock);

    /// <summary>
    /// Turns an age in days into Unix seconds before the clock; for example, 40 days gives the
    /// clock's time minus 3,456,000 seconds.
    /// </summary>
    private SubscriptionData SubscribedDaysAgo(double days) =>
        new() { ValidFrom = new DateTimeOffset(clock.UtcNow.AddDays(-days)).ToUnixTimeSeconds() };

    [Fact]
    public void AnOldSubscriptionWithoutAllPremiumFeaturesGetsThePromo()
    {
        SubscriptionData old = SubscribedDaysAgo(40);
        // A subscription with ValidFrom left unset must not be picked, and the 3-day-old one is
        // too young, so the 40-day-old one is returned.
        mode.Subscriptions = [new SubscriptionData(), SubscribedDaysAgo(3), old];
        // The purchase grants ads-free but not storage, so not every premium feature is held.
        mode.Purchase = new PurchaseInfoModel(new Dictionary<string, string> { ["ads-free"] = "1" });

        Assert.True(Manager().ShouldShowDialog());
        Assert.True(Manager().IsPromoAvailable());
        Assert.Same(old, Manager().GetEligibleSubscriptionOrDefault());
    }

    [Theory]
    [InlineData(29.9, false)]
    [InlineData(30, true)]
    public void TheSubscriptionMustBeOldEnough(double days, bool expected)
    {
        // 29.9 days falls under the 30-day threshold, while exactly 30 reaches it.
        mode.Subscriptions = [SubscribedDaysAgo(days)];

        Assert.Equal(expected, Manager().IsPromoAvailable());
        Assert.Equal(expected, Manager().GetEligibleSubscriptionOrDefault() is not null);
    }

    [Theory]
    [InlineData("1", "1", false)]
    [InlineData("1", "0", true)]
    [InlineData("true", "false", true)]
    [InlineData("1", "", true)]
    public void AllPremiumFeaturesGrantedGiveNoPromo(string adsFree, string storage, bool expected)
    {
        // Both features granted means no promo; a storage value of "0", "false" or empty counts as
        // not granted, so the promo applies.
        mode.Subscriptions = [SubscribedDaysAgo(40)];
        mode.Purchase = new PurchaseInfoModel(new Dictionary<string, string> { ["ads-free"] = adsFree, ["storage"] = storage });

        Assert.Equal(expected, Manager().IsPromoAvailable());
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void DisabledOrFreeGetsNoPromo(bool isEnabled, bool isPremium)
    {
        // A disabled configuration, or a user who is not premium, gets no promo even with an old
        // subscription.
        configuration.LoyaltyPromo = configuration.LoyaltyPromo with { IsEnabled = isEnabled };
        mode.IsPremium = isPremium;
        mode.Subscriptions = [SubscribedDaysAgo(40)];

        Assert.False(Manager().IsPromoAvailable());
    }

    [Theory]
    [InlineData("2026-12-13T23:50:00Z", "2026-12-14T00:10:00Z", true)]
    [InlineData("2026-12-14T00:10:00Z", "2026-12-14T23:50:00Z", false)]
    public void TheDialogFrequencyCountsCalendarDays(string shown, string now, bool expected)
    {
        // The frequency counts UTC calendar days, not 24-hour spans: twenty minutes across
        // midnight is a new day and allows the dialog, while nearly 24 hours within one day does
        // not.
        folder.Open().Write((ILoyaltyPromoSettings settings) => settings.DialogLastDisplayed = DateTime.Parse(shown).ToUniversalTime());
        clock.UtcNow = DateTime.Parse(now).ToUniversalTime();

        Assert.Equal(expected, Manager().ShouldShowDialog());
    }
}
