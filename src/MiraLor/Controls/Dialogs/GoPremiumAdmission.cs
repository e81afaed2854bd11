namespace MiraLor.Controls.Dialogs;
using QuareFen.Configuration.LocalStorageSettings;
using MiraLor.Settings;
using OfficeSuite.Settings;
using OfficeSuite.TagManager.GoPremium;
using System;
using System.Threading.Tasks;

/// <summary>
/// Handles frequency, views and recency checks for GoPremium dialog.
/// </summary>
public class GoPremiumAdmission
{
    private readonly GoPremiumConfiguration goPremiumConfiguration;
    private readonly ISharedSettingsRepository sharedSettingsRepository;

    public GoPremiumAdmission(GoPremiumConfiguration goPremiumConfiguration, ISharedSettingsRepository sharedSettingsRepository)
    {
        // Both dependencies are required; checks happen here so later calls can use them without
        // null checks.
        ArgumentNullException.ThrowIfNull(goPremiumConfiguration);
        ArgumentNullException.ThrowIfNull(sharedSettingsRepository);
        this.goPremiumConfiguration = goPremiumConfiguration;
        this.sharedSettingsRepository = sharedSettingsRepository;
    }

    /// <summary>
    /// Checks if the dialog can be displayed based on frequency, max views, and recency.
    /// </summary>
    public bool ShouldDisplay()
    {
        if (!goPremiumConfiguration.DisplayDialog)
            return false;

        // ForceReload makes a showing recorded elsewhere count at once instead of using a cached
        // copy.
        var settings = sharedSettingsRepository.Read<IGoPremiumDialogSettings>(DataLoadingMode.ForceReload);
        var lastDisplayTime = settings.LastTimeDisplay;
        int displayCount = settings.CountOfViews;

        // If nothing was recorded, LastTimeDisplay falls back to DateTime.MinValue, making this
        // gap huge so the frequency check passes.
        double minutesSinceLastDisplayed = (DateTime.UtcNow - lastDisplayTime).TotalMinutes;

        // Zero turns the gap off; otherwise the elapsed time must exceed the period, so with a
        // period of 60 a gap of exactly 60 minutes is still refused.
        bool frequencyAllows = goPremiumConfiguration.FrequencyPeriodInMinutes == 0 || goPremiumConfiguration.FrequencyPeriodInMinutes < minutesSinceLastDisplayed;
        // Zero means no cap; with MaxViews 3, counts 0 to 2 pass and 3 is refused.
        bool maxViewsAllows = goPremiumConfiguration.MaxViews == 0 || !(displayCount >= goPremiumConfiguration.MaxViews);

        return frequencyAllows && maxViewsAllows;
    }

    /// <summary>
    /// Returns true if the dialog was displayed since a specific UTC time.
    /// </summary>
    public bool WasDisplayedSince(DateTime sinceUtc)
    {
        var lastDisplayTime = sharedSettingsRepository.Read<IGoPremiumDialogSettings>(DataLoadingMode.ForceReload).LastTimeDisplay;
        // Strictly later only; a showing stamped exactly at sinceUtc does not count.
        return lastDisplayTime > sinceUtc;
    }

    /// <summary>
    /// Async method to mark dialog as displayed.
    /// </summary>
    public Task MarkAsDisplayed()
    {
        try
        {
            // Atomic so the time and the incremented count are stored together and concurrent
            // callers do not lose an increment.
            sharedSettingsRepository.ReadWriteAtomic(setting =>
            {
                setting.LastTimeDisplay = DateTime.UtcNow;
                setting.CountOfViews = setting.CountOfViews + 1;
            });
        }
        catch { }

        // Storage failures are swallowed above, so the returned task always completes
        // successfully.
        return Task.CompletedTask;
    }
}
