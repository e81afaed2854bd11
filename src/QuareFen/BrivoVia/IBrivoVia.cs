/*
 * Declares the account server calls: trial checks, key subscriptions, feature and channel-product
 * queries, and key validation; every call takes a cancellation token.
 */
using OfficeSuite.BrivoVia.Contracts;
using OfficeSuite.BrivoVia.Data;

namespace QuareFen.BrivoVia;

/// <summary>
/// The account server's API; the overloads without account and token are the anonymous ones.
/// </summary>
public interface IBrivoVia
{
    /// <summary>
    /// Tells whether the account's trial of the given in-app is already consumed.
    /// </summary>
    Task<bool> IsTrialConsumed(string account, string inApp, string token, CancellationToken cancellationToken);

    Task<bool> IsTrialConsumed(string inApp, CancellationToken cancellationToken);

    /// <summary>
    /// Creates a subscription from the request's key and features for the account.
    /// </summary>
    Task<CreateSubscriptionWithKeyResult> CreateSubscriptionWithKeyRequest(string account, string token, SubscriptionWithKeyRequest request, CancellationToken cancellationToken);

    Task<CreateSubscriptionWithKeyResult> CreateSubscriptionWithKeyRequest(SubscriptionWithKeyRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the user's features and each listed key's features, both limited to the requested
    /// feature names.
    /// </summary>
    Task<ExtendedFeaturesResult> GetExtendedFeatures(string account, string token, IEnumerable<string> features, IEnumerable<string> keys, CancellationToken cancellationToken);

    Task<ExtendedFeaturesResult> GetExtendedFeatures(IEnumerable<string> features, IEnumerable<string> keys, CancellationToken cancellationToken);

    /// <summary>
    /// Lists the account's products activated through sales channels.
    /// </summary>
    Task<List<ChannelProductActivation>> GetChannelProducts(string account, string token, CancellationToken cancellationToken);

    Task<List<ChannelProductActivation>> GetChannelProducts(CancellationToken cancellationToken);

    /// <summary>
    /// Checks a key without account or token and returns its status.
    /// </summary>
    Task<KeyValidationResponse> ValidateKey(string key, CancellationToken cancellationToken);
}
