namespace QuareFen.Monetization.Premium;

public class FeatureVerifier
{
    /// <summary>
    /// A feature is supported when the map holds it with a value that grants it: not empty, "0" or "false".
    /// </summary>
    public bool IsFeatureSupported(string feature, IReadOnlyDictionary<string, string> features)
    {
        return features.TryGetValue(feature, out string? value)
            && !String.IsNullOrEmpty(value)
            && value != "0"
            && !String.Equals(value, "false", StringComparison.OrdinalIgnoreCase);
    }
}
