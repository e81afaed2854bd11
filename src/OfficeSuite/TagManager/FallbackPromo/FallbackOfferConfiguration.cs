namespace OfficeSuite.TagManager.FallbackPromo;

public sealed record FallbackOfferConfiguration
{
    public bool IsEnabled { get; init; }

    public string? InApp { get; init; }

    /// <summary>
    /// Whole days after the first startup before the promo is first offered.
    /// </summary>
    public int InstalledDateThreshold { get; init; }

    /// <summary>
    /// Whole days after the promo was last shown before it is offered again.
    /// </summary>
    public int LastSeenDateThreshold { get; init; }
}
