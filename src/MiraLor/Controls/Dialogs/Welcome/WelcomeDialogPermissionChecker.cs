/*
 * Decides whether the welcome dialog should be shown by reading a persisted flag from the shared
 * settings repository, and sets that flag after the dialog has been shown, so ShouldDisplay
 * returns true until MarkAsDisplayed succeeds.
 */
namespace MiraLor.Controls.Dialogs.Welcome;

using MiraLor.Settings;
using OfficeSuite.Settings;
using System;

public class WelcomeDialogPermissionChecker
{
    private readonly ISharedSettingsRepository sharedSettingsRepository;

    public WelcomeDialogPermissionChecker(ISharedSettingsRepository sharedSettingsRepository)
    {
        ArgumentNullException.ThrowIfNull(sharedSettingsRepository);

        this.sharedSettingsRepository = sharedSettingsRepository;
    }

    /// <summary>
    /// Checks if the WelcomeDialog can be displayed (first time).
    /// </summary>
    public bool ShouldDisplay()
    {
        return !GetIsWelcomeDialogDisplayed();
    }

    /// <summary>
    /// Marks "Get Started" button as clicked.
    /// </summary>
    public void MarkAsDisplayed()
    {
        // Any exception from the write is discarded, so a failed write leaves the flag unset and
        // the dialog eligible to show again.
        try
        {
            sharedSettingsRepository.Write(settings =>
            {
                settings.IsWelcomeDialogDisplayed = true;
            });
        }
        catch { }
    }

    private bool GetIsWelcomeDialogDisplayed()
    {
        return sharedSettingsRepository.Read<IWelcomeDialogSettings>().IsWelcomeDialogDisplayed;
    }
}
