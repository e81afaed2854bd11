/*
 * Local-storage settings for the Msi cleanup dialog: how often it and its welcome step were
 * displayed, and its last UTC display time.
 */
using QuareFen.Configuration.LocalStorageSettings;
using System;


namespace MiraLor.Settings
{
    [GenerateSettingsRepositoryExtensionMethods("IMsiCleanupDialogSettings")]
    public interface IMsiCleanupDialogSettings : ISettings
    {
        int DisplayCount { get; set; }
        DateTime LastDisplayedUtc { get; set; }
        int WelcomeStepDisplayCount { get; set; }
    }
}
