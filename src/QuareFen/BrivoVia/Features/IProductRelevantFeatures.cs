namespace QuareFen.BrivoVia.Features;

/// <summary>
/// The features this product asks the account server about.
/// </summary>
public interface IProductRelevantFeatures
{
    IEnumerable<string> Features { get; }

    IEnumerable<string> FeaturesExcludedFromKeyRedemption { get; }
}
