using QuareFen.Configuration.LocalStorageSettings;


namespace MiraLor.AppMode;

// Application mode state kept in local settings.
[GenerateSettingsRepositoryExtensionMethods("IApplicationModeSettings")]
public interface IApplicationModeSettingsDefinition : ISettings
{
    /// <summary>
    /// One-off edition is only meaningful when IsOneOff is set.
    /// </summary>
    bool IsOneOff { get; set; }
    string? OneOffEdition { get; set; }
    bool IsPremiumExpired { get; set; }
}
