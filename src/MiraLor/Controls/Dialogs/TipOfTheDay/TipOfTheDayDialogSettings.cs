using System;

using QuareFen.Configuration.LocalStorageSettings;

using MiraLor.Settings;

namespace MiraLor.Controls.Dialogs.TipOfTheDay;

/// <summary>
/// Encapsulates read and write operations for the Tip of the Day dialog settings.
/// Provides atomic operations to retrieve and claim the next tip.
/// </summary>
public class TipOfTheDayDialogSettings
{
    public const int MaxTipNumber = 20;

    private readonly ISettingsRepository applicationSettingsRepository;

    public TipOfTheDayDialogSettings(ISettingsRepository applicationSettingsRepository)
    {
        ArgumentNullException.ThrowIfNull(applicationSettingsRepository);

        this.applicationSettingsRepository = applicationSettingsRepository;
    }

    /// <summary>
    /// Gets the current tip number.
    /// </summary>
    public int TipNumber => applicationSettingsRepository.Read<ITipOfTheDayDialogSettings>().TipNumber;

    /// <summary>
    /// Gets the last time the tip dialog was displayed.
    /// </summary>
    public DateTime LastTimeDisplayed => applicationSettingsRepository.Read<ITipOfTheDayDialogSettings>().LastTimeDisplayed;

    /// <summary>
    /// Tries to get the next tip number based on the current time and delay.
    /// </summary>
    /// <param name="utcNow">Current UTC time.</param>
    /// <param name="delayInMinutes">Delay in minutes before a new tip can be retrieved.</param>
    /// <param name="tipNumber">Output parameter for the next tip number. Set to 0 if no valid tip is found.</param>
    /// <returns>True if a valid tip number is found; otherwise, false.</returns>
    public bool TryGetNextTip(DateTime utcNow, int delayInMinutes, out int tipNumber)
    {
        // Reads with FetchOnlyNew so the check sees recent writes from other readers; the answer
        // is only a preview, and only TryClaimNextTip records a showing.
        return TryGetNextTip(applicationSettingsRepository.Read<ITipOfTheDayDialogSettings>(dataLoadingMode: DataLoadingMode.FetchOnlyNew), utcNow, delayInMinutes, out tipNumber);
    }

    /// <summary>
    /// Atomically attempts to claim the next tip, canceling any concurrent retrievals to prevent multiple displays.
    /// </summary>
    /// <param name="utcNow">Current UTC time.</param>
    /// <param name="delayInMinutes">Delay time between current and last time offer was displayed</param>
    /// <param name="tipNumber">Output parameter for the claimed tip number.</param>
    /// <returns>True if the tip was successfully claimed; otherwise, false.</returns>
    public bool TryClaimNextTip(DateTime utcNow, int delayInMinutes, out int tipNumber)
    {
        int claimedTipNumber = 0;
        try
        {
            // The check and the update run inside one atomic read-write, so two concurrent callers
            // cannot both claim the same tip.
            applicationSettingsRepository.ReadWriteAtomic((ITipOfTheDayDialogSettings settings) =>
            {
                // Reset on entry so a value from an earlier run of the delegate is not kept if
                // this run finds no tip.
                claimedTipNumber = 0;
#pragma warning disable SA1118 // Parameter should not span multiple lines
                if (TryGetNextTip(
                    settings: settings,
                    utcNow: utcNow,
                    delayInMinutes: delayInMinutes,
                    tipNumber: out int currentTipNumber))
#pragma warning restore SA1118 // Parameter should not span multiple lines
                {
                    settings.TipNumber = currentTipNumber;
                    settings.LastTimeDisplayed = utcNow;
                    claimedTipNumber = currentTipNumber;
                }
            });
        }
        catch
        {
           // Any failure during the atomic update counts as "not claimed", so the dialog is not
           // shown when the showing could not be recorded.
           claimedTipNumber = 0;
        }

        tipNumber = claimedTipNumber;
        // Tip numbers handed out always start at 1, so 0 can mean "nothing claimed".
        return claimedTipNumber != 0;
    }

    /// <summary>
    /// A tip is due once delayInMinutes have passed since the last showing and the stored number is
    /// below MaxTipNumber. Example: stored 19 gives 20; stored 20 gives none. A delay of 0 or
    /// less is always met.
    /// </summary>
    private static bool TryGetNextTip(ITipOfTheDayDialogSettings settings, DateTime utcNow, int delayInMinutes, out int tipNumber)
    {
        // If it has been more than DelayInMinutes, a new dialog cycle begins
        if ((utcNow - settings.LastTimeDisplayed).TotalMinutes >= delayInMinutes
            && settings.TipNumber < MaxTipNumber)
        {
            tipNumber = settings.TipNumber + 1;
            return true;
        }

        tipNumber = 0;
        return false;
    }
}
