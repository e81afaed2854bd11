/*
 * ActivateWithKeyAsync wraps ActivateCoreAsync with logging and analytics, and turns each kind of
 * exception into an ActivationResult instead of letting it escape. ActivateCoreAsync creates the
 * subscription and fetches extended features and channel products through the signed-in or
 * signed-out API overloads, then passes both to HandlePurchaseData. A server refusal goes to
 * ReadRefusalAsync, which maps the ApiErrorCode. For a key not valid for this product,
 * ReadRefusalAsync probes the key again in ReadUnmatchedKeyAsync. The failure event in the finally
 * block depends only on premiumState, so it is sent on every path where the user is not premium
 * afterwards.
 */
using QuareFen.Core.Contracts.Interfaces;
using QuareFen.BrivoVia;
using QuareFen.BrivoVia.Data.Extensions;
using QuareFen.BrivoVia.Data.Model;
using QuareFen.BrivoVia.Features;
using QuareFen.BrivoVia.Login;
using QuareFen.Monetization.Premium;
using MiraLor.Utils.Analytics;
using OfficeSuite.BrivoVia.Contracts;
using OfficeSuite.BrivoVia.Data;
using OfficeSuite.BrivoVia.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuareFen.Monetization.Purchases;
using MiraLor.Settings;


namespace QuareFen.Monetization.Activation;

// Redeems an activation key through MS Connect:
// * for a signed-in user on the account, for a signed-out user with the key kept locally
// * when the key is refused, tells why:
//     * the key is unknown, or already used, possibly by another account
//     * the key is not valid for this product, but belongs to a previous one-off purchase
//     * the call timed out
//     * anything else is an unknown failure
public sealed class BrivoViaKeyActivator : IKeyActivator
{
    /// <summary>
    /// Error code used for any cancellation, both in the refused result and in the failure
    /// analytics event.
    /// </summary>
    private const string TimeoutErrorCode = "timeout";

    /// <summary>
    /// Supplies both the API client and the current user; Api and User are read again on every
    /// activation.
    /// </summary>
    private readonly IBrivoViaService brivoVia;
    /// <summary>
    /// Source of the feature names: the excluded ones are dropped from the subscription request,
    /// while the GetExtendedFeatures calls still use the full list.
    /// </summary>
    private readonly IProductRelevantFeatures productFeatures;
    /// <summary>
    /// Used only in ReadUnmatchedKeyAsync, to recognise a key belonging to a previous one-off
    /// purchase.
    /// </summary>
    private readonly IPurchaseVerifier purchaseVerifier;
    /// <summary>
    /// Written to only on the signed-out path, after the subscription was created.
    /// </summary>
    private readonly IActivationKeyWriter activationKeyWriter;
    private readonly IActivateWithKeyAnalytics analytics;
    /// <summary>
    /// Read in the finally block to decide whether to track a failure.
    /// </summary>
    private readonly IPremiumState premiumState;
    private readonly ILogger logger;

    public BrivoViaKeyActivator(
        IBrivoViaService brivoVia,
        IProductRelevantFeatures productFeatures,
        IPurchaseVerifier purchaseVerifier,
        IActivationKeyWriter activationKeyWriter,
        IActivateWithKeyAnalytics analytics,
        IPremiumState premiumState,
        ILogger logger)
    {
        // Every dependency is required; a null one throws ArgumentNullException at construction,
        // not on first use.
        ArgumentNullException.ThrowIfNull(brivoVia);
        ArgumentNullException.ThrowIfNull(productFeatures);
        ArgumentNullException.ThrowIfNull(purchaseVerifier);
        ArgumentNullException.ThrowIfNull(activationKeyWriter);
        ArgumentNullException.ThrowIfNull(analytics);
        ArgumentNullException.ThrowIfNull(premiumState);
        ArgumentNullException.ThrowIfNull(logger);

        this.brivoVia = brivoVia;
        this.productFeatures = productFeatures;
        this.purchaseVerifier = purchaseVerifier;
        this.activationKeyWriter = activationKeyWriter;
        this.analytics = analytics;
        this.premiumState = premiumState;
        this.logger = logger;
    }

    public async Task<ActivationResult> ActivateWithKeyAsync(
        string activationKey,
        string triggeredBy,
        CancellationToken cancellationToken)
    {
        // Stays empty on success and on the generic exception path, so an unknown failure is
        // tracked with an empty code.
        string errorCode = String.Empty;
        try
        {
            // The success event and log run only if the whole core sequence completed without
            // throwing.
            ActivationResult result = await ActivateCoreAsync(activationKey, cancellationToken);
            analytics.TrackActivateWithKeySuccess(triggeredBy);
            logger.LogInfo($"Activated with a key; triggeredBy={triggeredBy}");

            return result;
        }
        catch (ServerCodeErrorException refusal)
        {
            // Set here so the failure event in the finally block carries the server code.
            errorCode = refusal.Code.ToString();
            logger.LogWarn($"MS Connect refused the key with {refusal.Code}; triggeredBy={triggeredBy}", refusal);

            // Awaited inside the catch; for an unmatched key this makes further API calls before
            // the refusal is returned.
            return await ReadRefusalAsync(activationKey, refusal, cancellationToken);
        }
        catch (OperationCanceledException oce)
        {
            // Any OperationCanceledException, including one from the caller's own token, is
            // reported as a timeout.
            errorCode = TimeoutErrorCode;
            logger.LogWarn($"Activating with a key timed out; triggeredBy={triggeredBy}", oce);

            return ActivationResult.Refused(ActivationError.Timeout, TimeoutErrorCode);
        }
        catch (Exception ex)
        {
            // Catch order matters: server refusals and cancellations are handled above, and
            // everything else becomes an Unknown refusal with no code.
            logger.LogError($"Activating with a key failed; triggeredBy={triggeredBy}", ex);

            return ActivationResult.Refused(ActivationError.Unknown);
        }
        finally
        {
            // a successful activation makes the premium state refresh, which makes
            // the app mode report premium right away; report it as a success only, not also as a failure
            if (!premiumState.IsPremium)
                analytics.TrackActivateWithKeyFail(triggeredBy, errorCode);
        }
    }

    /// <summary>
    /// Any exception from the API calls or from HandlePurchaseData propagates to
    /// ActivateWithKeyAsync, which classifies it.
    /// </summary>
    private async Task<ActivationResult> ActivateCoreAsync(string activationKey, CancellationToken cancellationToken)
    {
        IBrivoVia api = brivoVia.Api;
        // Passed to GetExtendedFeatures so the features are also requested for this key.
        string[] keys = [activationKey];
        // For example, Features {a, b, c} with excluded {c} sends {a, b} in the request.
        SubscriptionWithKeyRequest request = new()
        {
            SubscriptionKey = activationKey,
            Features = productFeatures.Features
                .Except(productFeatures.FeaturesExcludedFromKeyRedemption)
                .ToArray(),
        };

        CreateSubscriptionWithKeyResult subscription;
        ExtendedFeaturesResult features;
        List<ChannelProductActivation> products;

        User user = brivoVia.User;
        // Signed-in calls carry the account and token, and this branch never writes the key
        // locally.
        if (user.IsLogged)
        {
            subscription = await api
                .CreateSubscriptionWithKeyRequest(user.Account, user.Token, request, cancellationToken);

            features = await api
                .GetExtendedFeatures(user.Account, user.Token, productFeatures.Features, keys, cancellationToken);

            products = await api
                .GetChannelProducts(user.Account, user.Token, cancellationToken);
        }
        else
        {
            // The key is written only after this call succeeds, so a refused key is never stored.
            subscription = await api
                .CreateSubscriptionWithKeyRequest(request, cancellationToken);

            // signed out: keep the key locally
            activationKeyWriter.WriteActivationKey(activationKey);

            features = await api
                .GetExtendedFeatures(productFeatures.Features, keys, cancellationToken);

            products = await api
                .GetChannelProducts(cancellationToken);
        }
        // Runs before the success result is built; an exception here reaches the generic catch in
        // ActivateWithKeyAsync.
        await brivoVia.HandlePurchaseData(features, products);

        // If UserFeatures is null, the success has storage size 0 and an empty feature map; a null
        // plan title becomes an empty string.
        FeaturesResult? userFeatures = features.UserFeatures;
        string title = subscription.PricingPlanTitle ?? String.Empty;
        long storageSize = userFeatures?.StorageSize ?? 0L;
        IReadOnlyDictionary<string, string> grantedFeatures = userFeatures?.Features ?? ReadOnlyDictionary<string, string>.Empty;

        ActivationSuccess success = new(title, storageSize, grantedFeatures);
        return ActivationResult.Activated(success);
    }

    /// <summary>
    /// Every branch returns the server code as a string alongside the mapped ActivationError.
    /// </summary>
    private async Task<ActivationResult> ReadRefusalAsync(
        string activationKey,
        ServerCodeErrorException refusal,
        CancellationToken cancellationToken)
    {
        string errorCode = refusal.Code.ToString();
        switch (refusal.Code)
        {
            case ApiErrorCode.InvalidSubscriptionKey:
                return ActivationResult.Refused(ActivationError.NotAvailable, errorCode);

            case ApiErrorCode.SubscriptionKeyAlreadyActivated:
                // A null payload or a blank consumer gives a plain AlreadyUsed refusal; otherwise
                // the consuming account is reported.
                string? other = refusal.Payload?.ConsumedBy;
                return String.IsNullOrWhiteSpace(other)
                    ? ActivationResult.Refused(ActivationError.AlreadyUsed, errorCode)
                    : ActivationResult.RefusedByAnotherAccount(other, errorCode);

            case ApiErrorCode.SubscriptionKeyNotValidForThisProduct:
                return await ReadUnmatchedKeyAsync(activationKey, errorCode, cancellationToken);

            default:
                // Any other server code maps to Unknown but still carries the code, unlike the
                // generic exception path.
                return ActivationResult.Refused(ActivationError.Unknown, errorCode);
        }
    }

    // A key that is not valid for this product may belong to a previous one-off purchase;
    // that case is told apart by the key's features and its validation status.
    private async Task<ActivationResult> ReadUnmatchedKeyAsync(
        string activationKey,
        string errorCode,
        CancellationToken cancellationToken)
    {
        // Every exception here is logged and swallowed and falls through to NotAvailable, so this
        // method does not throw.
        try
        {
            // Uses the overload without account and token, whatever the user's sign-in state.
            ExtendedFeaturesResult features = await brivoVia.Api
                .GetExtendedFeatures(productFeatures.Features, [ activationKey ], cancellationToken);

            // Goes on only if the response lists this key and the verifier sees a previous
            // one-off; the verifier also yields the value passed to PreviousOneOff.
            if (features.Keys.TryGetValue(activationKey, out FeaturesResult? keyFeatures) &&
                purchaseVerifier.IsPreviousOneOff(keyFeatures.ToPurchaseInfo().ToPurchaseInfoModel(), out string? one))
            {
                // Reached only for a recognised previous one-off; the key's status, not its
                // features, picks between the two specific results.
                KeyValidationResponse outcome = await brivoVia.Api
                    .ValidateKey(activationKey, cancellationToken);

                // already consumed by the previous one-off purchase
                if (outcome.Status == KeyStatus.Consumed)
                    return ActivationResult.PreviousOneOff(one);
                // expired, so it is not for the installed product
                else if (outcome.Status == KeyStatus.Expired)
                    return ActivationResult.Refused(ActivationError.NotInstalledProduct, errorCode);
                // unable to tell, fallback to generic error
            }
        }
        catch (Exception ex)
        {
            logger.LogWarn("Checking whether an unmatched key belongs to a previous one-off failed.", ex);
        }

        // Reached when the key is unlisted, is not a previous one-off, has another status, or a
        // call failed; each case gives the same refusal as an invalid key.
        return ActivationResult.Refused(ActivationError.NotAvailable, errorCode);
    }
}
