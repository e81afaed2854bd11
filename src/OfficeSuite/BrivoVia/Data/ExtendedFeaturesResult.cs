namespace OfficeSuite.BrivoVia.Data;

public sealed class ExtendedFeaturesResult
{
    /// <summary>
    /// The features of the user; null when the server returned none.
    /// </summary>
    public FeaturesResult? UserFeatures { get; set; }

    /// <summary>
    /// The features of each queried key, by key.
    /// </summary>
    public Dictionary<string, FeaturesResult> Keys { get; set; } = new();
}
