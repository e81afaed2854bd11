namespace MiraLor.WebServices;

/// <summary>
/// The plans that the pricing service knows, by in-app.
/// </summary>
public sealed record PlansInfo(IReadOnlyDictionary<string, Plan> Plans);
