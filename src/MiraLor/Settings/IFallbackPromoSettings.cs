/*
 * Local-storage settings that record the UTC time the fallback promo was last displayed.
 */
using QuareFen.Configuration.LocalStorageSettings;
using System;


namespace MiraLor.Settings
{
    [GenerateSettingsRepositoryExtensionMethods("IFallbackPromoSettings")]
    public interface IFallbackPromoSettings : ISettings
    {
        DateTime FallbackLastDisplayedUtc { get; set; }
    }
}
