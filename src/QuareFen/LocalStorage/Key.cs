namespace QuareFen.LocalStorage;

/// <summary>
/// Identifies one stored value: its name within its category.
/// </summary>
public sealed record Key(string Name, string Category);
