/*
 * Features as name-to-value pairs plus a storage size; features default to empty.
 */
namespace OfficeSuite.BrivoVia.Data;

public sealed class FeaturesResult
{
    public long StorageSize { get; set; }

    public IReadOnlyDictionary<string, string> Features { get; set; } = new Dictionary<string, string>();
}
