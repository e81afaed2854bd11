namespace QuareFen.Monetization.Activation;

/// <summary>
/// The plan, storage and features that an activated key granted.
/// </summary>
public sealed record ActivationSuccess(string Title, long StorageSize, IReadOnlyDictionary<string, string> Features);
