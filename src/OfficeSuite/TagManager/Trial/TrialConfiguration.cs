/*
 * Trial switch plus a standalone trial that defaults to a new, disabled one.
 */
namespace OfficeSuite.TagManager.Trial;

public sealed record TrialConfiguration
{
    public bool IsTrialEnabled { get; init; }

    public StandaloneTrialConfiguration StandaloneTrial { get; init; } = new();
}
