namespace QuareFen.BrivoVia.Data;

/// <summary>
/// What a purchase grants: feature name to value.
/// </summary>
public sealed record PurchaseInfo(IReadOnlyDictionary<string, string> Features);
