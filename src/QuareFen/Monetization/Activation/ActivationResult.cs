namespace QuareFen.Monetization.Activation;

/// <summary>
/// The outcome of an activation: a success, a refusal with its reason and server code, a key used by
/// another account, or a key of a previous one-off purchase.
/// </summary>
public sealed class ActivationResult
{
    private ActivationResult()
    {
    }

    public ActivationSuccess? Success { get; private init; }

    public bool IsActivated => Success is not null;

    public ActivationError? Error { get; private init; }

    public string ErrorCode { get; private init; } = String.Empty;

    /// <summary>
    /// The account that already used the key.
    /// </summary>
    public string? ConsumedBy { get; private init; }

    /// <summary>
    /// The previous one-off edition that the key belongs to.
    /// </summary>
    public string? PreviousOneOffEdition { get; private init; }

    public bool IsPreviousOneOff { get; private init; }

    public static ActivationResult Activated(ActivationSuccess success) => new() { Success = success };

    public static ActivationResult Refused(ActivationError error, string errorCode = "") => new() { Error = error, ErrorCode = errorCode };

    public static ActivationResult RefusedByAnotherAccount(string account, string errorCode) =>
        new() { Error = ActivationError.AlreadyUsed, ErrorCode = errorCode, ConsumedBy = account };

    public static ActivationResult PreviousOneOff(string? oneOff) => new() { IsPreviousOneOff = true, PreviousOneOffEdition = oneOff };
}
