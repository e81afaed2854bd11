namespace MiraLor.AppMode;

/// <summary>
/// Application mode state kept in the shared settings.
/// </summary>
public interface IApplicationModeSettings
{
    bool IsOneOff { get; }

    string OneOffEdition { get; }

    bool IsPremiumExpired { get; set; }

    void UpdateOneOffSettings(bool isOneOff, string oneOffEdition);
}
