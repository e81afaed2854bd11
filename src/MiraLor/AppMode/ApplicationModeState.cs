namespace MiraLor.AppMode;

/// <summary>
/// The application mode at one moment, as a mode change reports it.
/// </summary>
public sealed record ApplicationModeState(bool IsPremium, bool HasAnyProductPremiumFeature);
