namespace OfficeSuite.TagManager.Trial;

/// <summary>
/// A trial of one in-app, checked on its own instead of the plans' trials.
/// </summary>
public sealed record StandaloneTrialConfiguration
{
    public bool IsEnabled { get; init; }

    public string InApp { get; init; } = String.Empty;
}
