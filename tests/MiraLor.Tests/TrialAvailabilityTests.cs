/*
 * Drives the trial-availability service against in-memory fakes for configuration, account server,
 * store, application mode and clock, with its answer cached in a settings repository. Started
 * builds and initialises the service, then tests change the fakes and read IsTrialAvailable. The
 * tests show the cached answer recomputed when the offered in-apps change, when the last refresh
 * is over a day old, when another account signs in, or when the trial is disabled. A failed
 * refresh keeps the cached answer only for a server-unavailable error.
 */
using MiraLor.Controls.Dialogs.Trial.TrialAvailability;
using MiraLor.Settings;
using QuareFen.Configuration.LocalStorageSettings;
using OfficeSuite.BrivoVia.Exceptions;

namespace MiraLor.Tests;

public class TrialAvailabilityTests : IDisposable
{
    private readonly SettingsFolder folder = new();
    private readonly Configuration configuration = new();
    private readonly AccountServer server = new();
    private readonly Store store = new();
    private readonly ApplicationMode mode = new();
    /// <summary>
    /// This repository is shared with the cache, so tests can edit the stored refresh time
    /// directly.
    /// </summary>
    private readonly LocalStorageSettingsRepository repository;
    private readonly WpfTrialAvailabilitySettings cache;

    public TrialAvailabilityTests()
    {
        repository = folder.Open();
        cache = new(new Logger(), repository);
    }

    public void Dispose() => folder.Dispose();

    private async Task<WpfTrialAvailability> Started()
    {
        // The store fake is passed for several constructor parameters, and the service is
        // initialised before it is returned.
        var trial = new WpfTrialAvailability(configuration, server, store, mode, cache, new InlineDispatcher(), new Logger(), store, store, store, store, new Clock());
        await trial.Init();
        return trial;
    }

    [Fact]
    public async Task TheTrialIsAvailableUntilTheAccountConsumesIt()
    {
        var trial = await Started();
        Assert.True(trial.IsTrialAvailable);
        // A second cache reading the same folder sees the signed-in account, so Init has written
        // the user to storage.
        Assert.Equal("ada@example.org", new WpfTrialAvailabilitySettings(new Logger(), folder.Open()).GetUser());

        server.ConsumedByAccount.Add("yearly");
        // The account's consumed trial takes effect only after the explicit Refresh.
        await trial.Refresh();

        Assert.False(trial.IsTrialAvailable);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task DisabledOrAProductPremiumFeatureClearsTheCache(bool disabledByConfiguration)
    {
        var trial = await Started();
        Assert.True(cache.HasData);

        // Either path must both hide the trial and clear the cached data.
        if (disabledByConfiguration)
            configuration.ChangeTrial(new() { IsTrialEnabled = false });
        else
            mode.Change(isPremium: false, hasAnyProductPremiumFeature: true);

        Assert.False(trial.IsTrialAvailable);
        Assert.False(cache.HasData);
    }

    [Fact]
    public async Task TheCachedAnswerServesUntilTheInAppsChange()
    {
        var trial = await Started();
        server.ConsumedByAccount.Add("yearly");

        // Offering the same in-apps in another order still uses the cached true answer. Dropping
        // monthly changes the set, and the new check finds yearly consumed.
        store.Offer("yearly", "monthly");
        Assert.True(trial.IsTrialAvailable);

        store.Offer("yearly");
        Assert.False(trial.IsTrialAvailable);
    }

    [Fact]
    public async Task TheCachedAnswerIsRefreshedAfterADay()
    {
        var trial = await Started();
        server.ConsumedByAccount.Add("yearly");
        // Backdating the last refresh by 25 hours makes the cache more than a day old, so the
        // offer is checked again and finds yearly consumed.
        repository.Write((ITrialAvailabilitiesSettings settings) => settings.LastRefreshUtc = DateTime.UtcNow.AddHours(-25));

        store.Offer("monthly", "yearly");

        Assert.False(trial.IsTrialAvailable);
    }

    [Fact]
    public async Task AnotherAccountIsAskedAgain()
    {
        server.ConsumedByAccount.Add("yearly");
        var trial = await Started();
        Assert.False(trial.IsTrialAvailable);

        server.ConsumedByAccount.Clear();
        // Signing in as another account brings a new answer without an explicit Refresh, and the
        // cache then records that account as its user.
        server.SignIn("bob@example.org");

        Assert.True(trial.IsTrialAvailable);
        Assert.Equal("bob@example.org", cache.GetUser());
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public async Task AFailedRefreshFallsBackToTheCacheOnlyWhenTheServerIsUnavailable(bool serverUnavailable, bool expected)
    {
        var trial = await Started();
        // A server-unavailable error keeps the cached true answer, while any other exception
        // leaves the trial unavailable.
        server.Failure = serverUnavailable ? new ServerUnavailableException("offline") : new InvalidOperationException("broken");

        await trial.Refresh();

        Assert.Equal(expected, trial.IsTrialAvailable);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task OneConsumedInAppBlocksEveryTrialUnlessOnlyTheFeaturedOneIsChecked(bool startedPremium)
    {
        // The monthly trial consumed on this device hides the trial, and it becomes available
        // again once the personal promo changes. Starting from both premium and non-premium checks
        // that leaving premium gives the same result.
        store.ConsumedOnDevice.Add("monthly");
        mode.IsPremium = startedPremium;
        var trial = await Started();
        mode.Change(isPremium: false, hasAnyProductPremiumFeature: false);
        Assert.False(trial.IsTrialAvailable);

        store.ChangePersonalPromo(true);

        Assert.True(trial.IsTrialAvailable);
    }

    [Fact]
    public async Task InAppsWithoutATrialPeriodHaveNoTrial()
    {
        // The monthly plan is built with 0 and yearly is removed, so no offered in-app has a
        // trial.
        store.Plans["monthly"] = new(0);
        store.Plans.Remove("yearly");

        Assert.False((await Started()).IsTrialAvailable);
    }

    [Theory]
    [InlineData("ada@example.org", true)]
    [InlineData(null, false)]
    public async Task AStandaloneTrialAsksTheAccountOrTheAnonymousCheck(string? account, bool expected)
    {
        // With a standalone trial, a signed-in account is still given the trial. A signed-out user
        // gets the anonymous answer, where the standalone in-app is consumed.
        configuration.Trial = new() { IsTrialEnabled = true, StandaloneTrial = new() { IsEnabled = true, InApp = "standalone" } };
        server.ConsumedAnonymously.Add("standalone");
        server.SignIn(account);

        Assert.Equal(expected, (await Started()).IsTrialAvailable);
    }
}
