/*
 * Tests BrivoViaKeyActivator against the AccountServer and KeyRedemption implementations, with one
 * KeyRedemption serving as feature list, one-off check, key writer and analytics. Every activation
 * redeems KEY-1 from the menu trigger. Tests then check the returned ActivationResult, what the
 * server recorded, which keys were written locally and what was tracked. In these cases failures
 * come back as results, not as thrown exceptions.
 */
using OfficeSuite.BrivoVia.Contracts;
using OfficeSuite.BrivoVia.Exceptions;
using QuareFen.Monetization.Activation;

namespace MiraLor.Tests;

public class KeyActivationTests
{
    private readonly AccountServer server = new();
    private readonly KeyRedemption redemption = new();
    private readonly ApplicationMode mode = new();

    private Task<ActivationResult> Activate() =>
        new BrivoViaKeyActivator(server, redemption, redemption, redemption, redemption, mode, new Logger())
            .ActivateWithKeyAsync("KEY-1", "menu", CancellationToken.None);

    [Theory]
    [InlineData("ada@example.org", "ada@example.org")]
    [InlineData(null, "anonymous")]
    public async Task AKeyActivatesForTheAccountOrKeptLocallyWhenSignedOut(string? account, string redeemedBy)
    {
        server.SignIn(account);
        // Turns premium on at the moment the activator hands purchase data to the server.
        server.PurchaseHandled = () => mode.IsPremium = true;

        ActivationResult result = await Activate();

        Assert.True(result.IsActivated);
        Assert.Equal(("Premium yearly", 1024L, "1"), (result.Success!.Title, result.Success.StorageSize, result.Success.Features["ads-free"]));
        // Legacy is excluded, so only ads-free and storage are sent; the redeemer is the account,
        // or anonymous when signed out.
        Assert.Equal([$"KEY-1 by {redeemedBy} for ads-free,storage"], server.Redeemed);
        // Only a signed-out activation keeps the key locally.
        Assert.Equal(account is null ? ["KEY-1"] : [], redemption.WrittenKeys);
        Assert.Equal(["success menu"], redemption.Tracked);
    }

    /// <summary>
    /// Server codes map as follows: an invalid key gives NotAvailable; already activated gives
    /// AlreadyUsed with the consuming account, and a blank account such as a single space leaves
    /// ConsumedBy null; any other code gives Unknown.
    /// </summary>
    [Theory]
    [InlineData(ApiErrorCode.InvalidSubscriptionKey, null, ActivationError.NotAvailable, null)]
    [InlineData(ApiErrorCode.SubscriptionKeyAlreadyActivated, "bob@example.org", ActivationError.AlreadyUsed, "bob@example.org")]
    [InlineData(ApiErrorCode.SubscriptionKeyAlreadyActivated, " ", ActivationError.AlreadyUsed, null)]
    [InlineData(ApiErrorCode.Unknown, null, ActivationError.Unknown, null)]
    public async Task ARefusalTellsWhy(ApiErrorCode code, string? consumedBy, ActivationError expected, string? expectedConsumedBy)
    {
        server.KeyRefusal = new ServerCodeErrorException(code, new ServerErrorPayload { ConsumedBy = consumedBy });
        server.SignIn(null);

        ActivationResult result = await Activate();

        // ErrorCode holds the server code's name, and the same name is tracked with the failure.
        Assert.Equal((false, expected, code.ToString(), expectedConsumedBy), (result.IsActivated, result.Error, result.ErrorCode, result.ConsumedBy));
        Assert.Equal([$"fail menu {code}"], redemption.Tracked);
        Assert.Empty(redemption.WrittenKeys);
    }

    /// <summary>
    /// For a key not valid for this product, Consumed with a known one-off edition yields a
    /// previous one-off result carrying that edition; Expired yields NotInstalledProduct, and
    /// Valid, or no edition at all, yields NotAvailable.
    /// </summary>
    [Theory]
    [InlineData("Home 2019", KeyStatus.Consumed, null)]
    [InlineData("Home 2019", KeyStatus.Expired, ActivationError.NotInstalledProduct)]
    [InlineData("Home 2019", KeyStatus.Valid, ActivationError.NotAvailable)]
    [InlineData(null, KeyStatus.Consumed, ActivationError.NotAvailable)]
    public async Task AnUnmatchedKeyMayBeAPreviousOneOff(string? previousOneOff, KeyStatus status, ActivationError? expected)
    {
        server.KeyRefusal = new ServerCodeErrorException(ApiErrorCode.SubscriptionKeyNotValidForThisProduct);
        server.KeyStatus = status;
        redemption.PreviousOneOffEdition = previousOneOff;

        ActivationResult result = await Activate();

        Assert.Equal(expected, result.Error);
        Assert.Equal(expected is null, result.IsPreviousOneOff);
        Assert.Equal(expected is null ? "Home 2019" : null, result.PreviousOneOffEdition);
    }

    [Theory]
    [InlineData(true, ActivationError.Timeout, "timeout")]
    [InlineData(false, ActivationError.Unknown, "")]
    public async Task ATimeoutOrAnyOtherFailureIsReturnedNotThrown(bool timedOut, ActivationError expected, string expectedCode)
    {
        // A cancellation becomes Timeout with code "timeout", while any other exception becomes
        // Unknown with an empty code.
        server.KeyRefusal = timedOut ? new OperationCanceledException() : new InvalidOperationException("broken");

        ActivationResult result = await Activate();

        Assert.Equal((expected, expectedCode), (result.Error, result.ErrorCode));
        Assert.Equal([$"fail menu {expectedCode}"], redemption.Tracked);
    }

    [Fact]
    public async Task AFailureIsNotTrackedWhilePremium()
    {
        // While premium, a refused key is not tracked at all.
        mode.IsPremium = true;
        server.KeyRefusal = new ServerCodeErrorException(ApiErrorCode.InvalidSubscriptionKey);

        await Activate();

        Assert.Empty(redemption.Tracked);
    }
}
