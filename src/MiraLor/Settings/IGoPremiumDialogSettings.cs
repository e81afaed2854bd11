/*
 * Local-storage settings for the go-premium dialog: the last time it was displayed and how many
 * views it has had.
 */
using QuareFen.Configuration.LocalStorageSettings;
using System;


namespace MiraLor.Settings;

[GenerateSettingsRepositoryExtensionMethods("IGoPremiumDialogSettings")]
public interface IGoPremiumDialogSettings : ISettings
{
    DateTime LastTimeDisplay { get; set; }
    int CountOfViews { get; set; }
}
