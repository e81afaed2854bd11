namespace OfficeSuite.TagManager.MsTagManager.Containers;

/// <summary>
/// The tag manager setup handed to the web paywall.
/// </summary>
public sealed record MtmSetup
{
    public string? ContainerId { get; init; }
}
