/*
 * Carries a subscription key and a feature list; both default to empty.
 */
namespace OfficeSuite.BrivoVia.Contracts;

public sealed class SubscriptionWithKeyRequest
{
    public string SubscriptionKey { get; set; } = String.Empty;

    public string[] Features { get; set; } = [];
}
