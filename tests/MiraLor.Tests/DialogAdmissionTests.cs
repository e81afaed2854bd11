/*
 * Tests how the welcome, tip-of-the-day and go-premium admissions decide whether a dialog may be
 * shown, and that their records persist in settings reopened from the same folder. xUnit builds a
 * new instance, and so a new SettingsFolder, for each test and disposes it afterwards. The tip
 * tests pass time in explicitly. GoPremiumAdmission takes no clock, so its tests work against real
 * UTC time.
 */
using MiraLor.Controls.Dialogs;
using MiraLor.Controls.Dialogs.TipOfTheDay;
using MiraLor.Controls.Dialogs.Welcome;
using MiraLor.Settings;
using OfficeSuite.TagManager.GoPremium;

namespace MiraLor.Tests;

public class DialogAdmissionTests : IDisposable
{
    private static readonly DateTime Now = new(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc);
    private readonly SettingsFolder folder = new();

    public void Dispose() => folder.Dispose();

    [Fact]
    public void TheWelcomeDialogIsShownOnceAcrossProcesses()
    {
        var checker = new WelcomeDialogPermissionChecker(folder.Open());
        Assert.True(checker.ShouldDisplay());

        checker.MarkAsDisplayed();

        Assert.False(checker.ShouldDisplay());
        Assert.False(new WelcomeDialogPermissionChecker(folder.Open()).ShouldDisplay());
    }

    [Fact]
    public void ATipIsClaimedOncePerDelay()
    {
        var tips = new TipOfTheDayDialogSettings(folder.Open());

        // Trace: claiming at Now with a delay of 60 gives tip 1; 59 minutes later is too early and
        // yields 0; at exactly 60 minutes TryGetNextTip reports tip 2.
        Assert.True(tips.TryClaimNextTip(Now, 60, out int first));
        Assert.False(tips.TryClaimNextTip(Now.AddMinutes(59), 60, out int early));
        // TryGetNextTip is expected only to look ahead: the reopened settings still hold tip 1 and
        // the time of the first claim.
        Assert.True(tips.TryGetNextTip(Now.AddMinutes(60), 60, out int next));

        Assert.Equal((1, 0, 2), (first, early, next));
        var restarted = new TipOfTheDayDialogSettings(folder.Open());
        Assert.Equal((1, Now), (restarted.TipNumber, restarted.LastTimeDisplayed));
    }

    /// <summary>
    /// A stored 19 claims tip 20, while a stored 20 is refused, reports 0 and stays stored, making
    /// 20 the last tip.
    /// </summary>
    [Theory]
    [InlineData(19, true, 20)]
    [InlineData(20, false, 0)]
    public void TipsStopAfterTheLast(int stored, bool expected, int expectedTip)
    {
        var repository = folder.Open();
        repository.Write((ITipOfTheDayDialogSettings settings) => settings.TipNumber = stored);

        // A zero delay takes timing out of the check, so only the tip limit decides.
        Assert.Equal(expected, new TipOfTheDayDialogSettings(repository).TryClaimNextTip(Now, 0, out int tip));
        Assert.Equal(expectedTip, tip);
        Assert.Equal(expected ? expectedTip : stored, repository.Read<ITipOfTheDayDialogSettings>().TipNumber);
    }

    [Fact]
    public async Task GoPremiumIsAdmittedAgainOnlyAfterItsPeriod()
    {
        // Taken before marking, since the admission records real time and WasDisplayedSince must
        // find that record after this instant.
        DateTime before = DateTime.UtcNow;
        var admission = new GoPremiumAdmission(new GoPremiumConfiguration { DisplayDialog = true, FrequencyPeriodInMinutes = 60, MaxViews = 5 }, folder.Open());
        Assert.True(admission.ShouldDisplay());

        await admission.MarkAsDisplayed();

        Assert.False(admission.ShouldDisplay());
        Assert.True(admission.WasDisplayedSince(before));
        // One marking raises the stored view count from 0 to 1.
        Assert.Equal(1, folder.Open().Read<IGoPremiumDialogSettings>().CountOfViews);
    }

    /// <summary>
    /// Rows: display off never admits; with a 60-minute period, 59.9 minutes refuses and 60.1
    /// admits; a zero period admits at once; MaxViews 3 admits at 2 views and refuses at 3;
    /// MaxViews 0 sets no limit, admitting even at 1000 views.
    /// </summary>
    [Theory]
    [InlineData(false, 0, 0, 1000.0, false)]
    [InlineData(true, 60, 0, 59.9, false)]
    [InlineData(true, 60, 0, 60.1, true)]
    [InlineData(true, 0, 0, 0.0, true)]
    [InlineData(true, 0, 3, 1000.0, true, 2)]
    [InlineData(true, 0, 3, 1000.0, false, 3)]
    [InlineData(true, 0, 0, 1000.0, true, 1000)]
    public void GoPremiumRules(bool displayDialog, int periodMinutes, int maxViews, double minutesAgo, bool expected, int views = 0)
    {
        var repository = folder.Open();
        repository.Write((IGoPremiumDialogSettings settings) =>
        {
            settings.LastTimeDisplay = DateTime.UtcNow.AddMinutes(-minutesAgo);
            settings.CountOfViews = views;
        });
        var configuration = new GoPremiumConfiguration { DisplayDialog = displayDialog, FrequencyPeriodInMinutes = periodMinutes, MaxViews = maxViews };

        Assert.Equal(expected, new GoPremiumAdmission(configuration, repository).ShouldDisplay());
    }

    [Fact]
    public void WasDisplayedSinceIsStrict()
    {
        var repository = folder.Open();
        repository.Write((IGoPremiumDialogSettings settings) => settings.LastTimeDisplay = Now);
        var admission = new GoPremiumAdmission(new GoPremiumConfiguration(), repository);

        // The comparison is strictly after: a display at the instant itself does not count, but
        // one tick earlier does.
        Assert.False(admission.WasDisplayedSince(Now));
        Assert.True(admission.WasDisplayedSince(Now.AddTicks(-1)));
    }
}
