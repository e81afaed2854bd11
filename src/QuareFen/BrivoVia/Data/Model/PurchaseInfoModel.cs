namespace QuareFen.BrivoVia.Data.Model;

/// <summary>
/// The features available through a purchase: feature name to value.
/// </summary>
public sealed record PurchaseInfoModel(IReadOnlyDictionary<string, string> Available);
