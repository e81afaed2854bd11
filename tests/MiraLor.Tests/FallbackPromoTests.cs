/*
 * Tests when the fallback promo is offered, with a first startup ten days before the clock, a
 * 7-day install threshold and a 5-day last-seen threshold. Each check builds a new
 * FallbackPromoAvailability over freshly opened settings, so RecordShown must reach later checks
 * through storage.
 */
using MiraLor.Controls.Dialogs.FallbackPromo;
using MiraLor.Settings;
using OfficeSuite.TagManager.FallbackPromo;

namespace MiraLor.Tests;

public class FallbackPromoTests : IDisposable
{
    private readonly SettingsFolder folder = new();
    private readonly ApplicationMode mode = new();
    private readonly Configuration configuration = new()
    {
        FallbackOffer = new() { IsEnabled = true, InApp = "fallback", InstalledDateThreshold = 7, LastSeenDateThreshold = 5 },
    };
    private readonly Clock clock = new();

    public FallbackPromoTests() => clock.StartupDate = clock.UtcNow.AddDays(-10);

    public void Dispose() => folder.Dispose();

    private FallbackPromoAvailability Availability() => new(mode, configuration, folder.Open(), clock, clock);

    [Fact]
    public void ThePromoStaysForItsDayThenWaitsForTheLastSeenThreshold()
    {
        Assert.True(Availability().IsPromoAvailable("yearly"));

        Availability().RecordShown();
        DateTime shown = clock.UtcNow;

        // Trace: shown at t, the promo is still available at t plus 23 hours, is hidden at t plus
        // 4.9 days, and returns at t plus 5 days, when the last-seen threshold is met.
        clock.UtcNow = shown.AddHours(23);
        Assert.True(Availability().IsPromoAvailable());
        clock.UtcNow = shown.AddDays(4.9);
        Assert.False(Availability().IsPromoAvailable());
        clock.UtcNow = shown.AddDays(5);
        Assert.True(Availability().IsPromoAvailable());
    }

    [Theory]
    [InlineData(true, false, "yearly")]
    [InlineData(false, true, "yearly")]
    [InlineData(false, false, "fallback")]
    public void PremiumExpiredOrTheSameInAppNeverGetIt(bool isPremium, bool hasExpiredSubscriptions, string cartInApp)
    {
        mode.IsPremium = isPremium;
        mode.HasExpiredSubscriptions = hasExpiredSubscriptions;

        // Premium, expired subscriptions, or a cart already holding the fallback in-app each block
        // the promo.
        Assert.False(Availability().IsPromoAvailable(cartInApp));
    }

    [Theory]
    [InlineData(6.9, false)]
    [InlineData(7, true)]
    public void NeverShownCountsFromTheFirstStartup(double daysSinceStartup, bool expected)
    {
        // Never shown: 6.9 days since the first startup is under the 7-day threshold, while
        // exactly 7 reaches it.
        clock.StartupDate = clock.UtcNow.AddDays(-daysSinceStartup);

        Assert.Equal(expected, Availability().IsPromoAvailable());
    }
}
