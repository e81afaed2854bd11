/*
 * Local-storage settings for the tip-of-the-day dialog: the current tip number and when the dialog
 * was last displayed.
 */
using QuareFen.Configuration.LocalStorageSettings;
using System;


namespace MiraLor.Settings
{
    [GenerateSettingsRepositoryExtensionMethods("ITipOfTheDayDialogSettings")]
    public interface ITipOfTheDayDialogSettings : ISettings
    {
        int TipNumber { get; set; }
        DateTime LastTimeDisplayed { get; set; }
    }
}
