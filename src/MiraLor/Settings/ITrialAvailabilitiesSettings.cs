/*
 * Settings holding a string Id, a UTC refresh time, and in-app trial availabilities kept as one
 * string.
 */
using System;
using QuareFen.Configuration.LocalStorageSettings;

namespace MiraLor.Settings
{
    [GenerateSettingsRepositoryExtensionMethods("ITrialAvailabilitiesSettings")]
    public interface ITrialAvailabilitiesSettings : ISettings
    {
        string Id { get; set; }
        DateTime LastRefreshUtc { get; set; }

        string InAppsTrialAvailabilities { get; set; }
    }
}
