namespace OfficeSuite.BrivoVia.Exceptions;

/// <summary>
/// Details that the account server sends with an error code.
/// </summary>
public sealed class ServerErrorPayload
{
    /// <summary>
    /// The account that already used a key.
    /// </summary>
    public string? ConsumedBy { get; set; }
}
