using QuareFen.Configuration.LocalStorageSettings;
using System;


namespace MiraLor.Settings;

/// <summary>
/// The dialog and the notification keep separate timestamps, so each is throttled on its own.
/// </summary>
[GenerateSettingsRepositoryExtensionMethods("IMobiOfficePromoSettings")]
public interface ILoyaltyPromoSettings : ISettings
{
    DateTime DialogLastDisplayed { get; set; }
    DateTime NotificationLastDisplayed { get; set; }
}
