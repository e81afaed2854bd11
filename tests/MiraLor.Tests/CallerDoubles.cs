/*
 * Provides settable implementations of the services handed to the library and dialogs, each kept
 * as small as the tests need. Tests set public properties to arrange a scenario, then read
 * recorded lists such as Calls, Redeemed, WrittenKeys and Tracked to see what happened and in
 * which order. Methods such as Change, ChangeTrial, Offer, ChangePersonalPromo and SignIn update
 * state first and raise their event afterwards, so handlers read the new values. Server calls
 * return already completed tasks, and failures come back as faulted tasks rather than as
 * exceptions thrown from the call.
 */
using MiraLor.AppMode;
using MiraLor.Cloud;
using MiraLor.Controls.Dialogs.Trial.TrialAvailability;
using MiraLor.Controls.Dialogs.Winback;
using MiraLor.TagManager.Providers;
using MiraLor.TagManager.Providers.ABTests;
using MiraLor.TagManager.Providers.AppLinks;
using MiraLor.Utils;
using MiraLor.Utils.Analytics;
using OfficeSuite.TagManager.MsTagManager.Containers;
using QuareFen.BrivoVia.Features;
using QuareFen.Monetization.Activation;
using MiraLor.Controls.Dialogs.PersonalPromo;
using MiraLor.Controls.Dialogs.Trial.TrialConfigProvider;
using MiraLor.TagManager.Providers.FallbackPromo;
using MiraLor.TagManager.Providers.InApps;
using MiraLor.TagManager.Providers.LoyaltyPromo;
using MiraLor.TagManager.Providers.PurchaseNotification;
using MiraLor.WebServices;
using OfficeSuite.BrivoVia.Contracts;
using OfficeSuite.BrivoVia.Data;
using OfficeSuite.TagManager.FallbackPromo;
using OfficeSuite.TagManager.LoyaltyPromo;
using OfficeSuite.TagManager.Trial;
using QuareFen.BrivoVia;
using QuareFen.BrivoVia.Data;
using QuareFen.BrivoVia.Data.Model;
using QuareFen.BrivoVia.DeviceIdentification;
using QuareFen.BrivoVia.EventArguments;
using QuareFen.BrivoVia.Login;
using QuareFen.Core.Contracts.Interfaces;
using QuareFen.Monetization.Premium;
using QuareFen.Threading.Tasks;

namespace MiraLor.Tests;

// What the rest of the program hands in to the library, as plain settable doubles.

public sealed class Clock : IDateTimeProvider, IQuarefenRegistries
{
    /// <summary>
    /// Starts at a fixed UTC instant so hour and day arithmetic in tests repeats exactly; tests
    /// move time by assigning a new value.
    /// </summary>
    public DateTime UtcNow { get; set; } = new(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Left unset it is DateTime.MinValue; TryReadStartupDate hands back whatever is stored here.
    /// </summary>
    public DateTime StartupDate { get; set; }

    /// <summary>
    /// Always reports success, so the code under test never meets a missing startup date here.
    /// </summary>
    public bool TryReadStartupDate(out DateTime startupDate)
    {
        startupDate = StartupDate;
        return true;
    }
}

/// <summary>
/// Discards every message, so logging cannot change a test's outcome.
/// </summary>
public sealed class Logger : ILogger
{
    public void LogInfo(string message, Exception? exception = null) { }

    public void LogWarn(string message, Exception? exception = null) { }

    public void LogError(string message, Exception exception) { }
}

/// <summary>
/// Runs work on the calling thread at once instead of handing it to another thread.
/// </summary>
public sealed class InlineDispatcher : IDispatcher
{
    /// <summary>
    /// Calls the action directly and returns its own task, so awaiting InvokeAsync awaits the
    /// action itself.
    /// </summary>
    public Task InvokeAsync(Func<Task> action) => action();

    /// <summary>
    /// Evaluates func before building the task; if func throws, the exception escapes
    /// InvokeFuncAsync instead of faulting the returned task.
    /// </summary>
    public Task<T> InvokeFuncAsync<T>(Func<T> func) => Task.FromResult(func());
}

/// <summary>
/// Serves both the mode queries and IPremiumState from one IsPremium property, so code given either
/// interface sees the same value.
/// </summary>
public sealed class ApplicationMode : IApplicationMode, IPremiumState
{
    public bool IsPremium { get; set; }

    /// <summary>
    /// Free needs both flags off; for example, IsPremium false with HasAnyProductPremiumFeature
    /// true is not free.
    /// </summary>
    public bool IsFree => !IsPremium && !HasAnyProductPremiumFeature;

    public bool HasExpiredSubscriptions { get; set; }

    public bool HasAnyProductPremiumFeature { get; set; }

    /// <summary>
    /// Empty by default, so subscription checks find nothing until a test assigns a list.
    /// </summary>
    public IEnumerable<SubscriptionData> Subscriptions { get; set; } = [];

    public PurchaseInfoModel? Purchase { get; set; }

    public event EventHandler<ApplicationModeChangedEventArgs>? ModeChanged;

    /// <summary>
    /// The old state is captured before assignment so the event carries both states, and assignment
    /// comes before the event so handlers reading the properties see the new mode.
    /// </summary>
    public void Change(bool isPremium, bool hasAnyProductPremiumFeature)
    {
        var oldMode = new ApplicationModeState(IsPremium, HasAnyProductPremiumFeature);
        (IsPremium, HasAnyProductPremiumFeature) = (isPremium, hasAnyProductPremiumFeature);
        ModeChanged?.Invoke(this, new(oldMode, new ApplicationModeState(isPremium, hasAnyProductPremiumFeature)));
    }
}

/// <summary>
/// Each configuration getter returns its settable property; only ChangeTrial raises Changed, while
/// assigning the other properties directly raises nothing.
/// </summary>
public sealed class Configuration : IFallbackOfferConfigProvider, ILoyaltyPromoConfigProvider, IAbandonedPurchaseConfigProvider, ITrialConfigurationProvider
{
    public FallbackOfferConfiguration FallbackOffer { get; set; } = new();

    public LoyaltyPromoConfiguration LoyaltyPromo { get; set; } = new();

    /// <summary>
    /// Abandoned purchase and trial start enabled, so a test must switch them off explicitly.
    /// </summary>
    public AbandonedPurchaseConfiguration AbandonedPurchase { get; set; } = new(IsEnabled: true);

    public TrialConfiguration Trial { get; set; } = new() { IsTrialEnabled = true };

    public event EventHandler? Changed;

    public FallbackOfferConfiguration GetFallbackOfferConfiguration() => FallbackOffer;

    public LoyaltyPromoConfiguration GetLoyaltyPromoConfig() => LoyaltyPromo;

    public AbandonedPurchaseConfiguration GetAbandonedPurchaseConfig() => AbandonedPurchase;

    public TrialConfiguration GetTrialConfig() => Trial;

    public void ChangeTrial(TrialConfiguration trial)
    {
        Trial = trial;
        Changed?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// The store side of the program: offered in-apps, their plans and the trials consumed on this device.
/// </summary>
public sealed class Store : IInApps, ICheckoutService, IPricingInfoService, IPersonalPromoAdmission, IPersonalPromoMonitoring, IDeviceIdService
{
    public List<string> Offered { get; set; } = ["monthly", "yearly"];

    public Dictionary<string, Plan> Plans { get; } = new() { ["monthly"] = new(7), ["yearly"] = new(14) };

    /// <summary>
    /// In-apps whose trial counts as consumed on this device.
    /// </summary>
    public HashSet<string> ConsumedOnDevice { get; } = [];

    public bool HasPersonalPromo { get; set; }

    public event EventHandler? Changed;

    public event EventHandler? PromoAvailabilityChanged;

    public IEnumerable<string> InApps() => Offered;

    /// <summary>
    /// Always names yearly as featured, whatever is offered.
    /// </summary>
    public string GetFeaturedInApp() => "yearly";

    public string GetDeviceId() => "device";

    public Task<PlansInfo> GetPlansInfo(IEnumerable<string> inApps) => Task.FromResult(new PlansInfo(Plans));

    /// <summary>
    /// Builds one entry per requested in-app; for example, asking for monthly and yearly with only
    /// yearly consumed gives monthly false and yearly true. A duplicate name in inApps makes
    /// ToDictionary throw.
    /// </summary>
    public Task<Dictionary<string, bool>> IsTrialConsumed(string deviceId, IEnumerable<string> inApps) =>
        Task.FromResult(inApps.ToDictionary(inApp => inApp, ConsumedOnDevice.Contains));

    /// <summary>
    /// Start and Stop do nothing, so no background work runs.
    /// </summary>
    public void Start(DateTime installationDateUtc) { }

    public void Stop() { }

    /// <summary>
    /// Replaces the whole offered list, then raises Changed; because of params, Offer() with no
    /// arguments offers nothing.
    /// </summary>
    public void Offer(params List<string> inApps)
    {
        Offered = inApps;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void ChangePersonalPromo(bool hasPersonalPromo)
    {
        HasPersonalPromo = hasPersonalPromo;
        PromoAvailabilityChanged?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// The account server and its signed-in user. Failure, when set, fails the trial calls; KeyRefusal
/// refuses the key.
/// </summary>
public sealed class AccountServer : IBrivoViaService, IUserProvider, IBrivoVia
{
    /// <summary>
    /// Starts signed in with an account and a token; SignIn(null) clears both.
    /// </summary>
    public User User { get; private set; } = new("ada@example.org", "token");

    /// <summary>
    /// Api returns this same object, so calls made through Api and through the service share one
    /// state.
    /// </summary>
    public IBrivoVia Api => this;

    /// <summary>
    /// Trials consumed by an account, counted only when the queried account is the signed-in one.
    /// </summary>
    public HashSet<string> ConsumedByAccount { get; } = [];

    /// <summary>
    /// Trials consumed without an account, checked by the anonymous overload whoever is signed in.
    /// </summary>
    public HashSet<string> ConsumedAnonymously { get; } = [];

    public Exception? Failure { get; set; }

    public Exception? KeyRefusal { get; set; }

    /// <summary>
    /// The same Granted object is returned as the user's features and for every requested key.
    /// </summary>
    public FeaturesResult Granted { get; set; } = new() { StorageSize = 1024, Features = new Dictionary<string, string> { ["ads-free"] = "1" } };

    /// <summary>
    /// Until a test sets it, ValidateKey returns the enum's default value.
    /// </summary>
    public KeyStatus KeyStatus { get; set; }

    /// <summary>
    /// One entry per successful redemption; a refused key adds nothing.
    /// </summary>
    public List<string> Redeemed { get; } = [];

    /// <summary>
    /// Invoked from HandlePurchaseData, letting a test change state at the moment purchase data is
    /// handled.
    /// </summary>
    public Action? PurchaseHandled { get; set; }

    public event EventHandler<UserInfoArgs>? UserInfoChanged;

    /// <summary>
    /// Keeps the previous user for the event; a null account also gets a null token.
    /// </summary>
    public void SignIn(string? account)
    {
        User oldUser = User;
        User = new(account, account is null ? null : "token");
        UserInfoChanged?.Invoke(this, new(oldUser, User));
    }

    /// <summary>
    /// Reports consumed only for the signed-in account and only while Failure is unset; the token
    /// is not checked.
    /// </summary>
    public Task<bool> IsTrialConsumed(string account, string inApp, string token, CancellationToken cancellationToken) =>
        Answer(() => account == User.Account && ConsumedByAccount.Contains(inApp));

    public Task<bool> IsTrialConsumed(string inApp, CancellationToken cancellationToken) => Answer(() => ConsumedAnonymously.Contains(inApp));

    public Task HandlePurchaseData(ExtendedFeaturesResult features, List<ChannelProductActivation> products)
    {
        PurchaseHandled?.Invoke();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The signed-in overload records the account as the redeemer, and the anonymous overload
    /// records the fixed name anonymous.
    /// </summary>
    public Task<CreateSubscriptionWithKeyResult> CreateSubscriptionWithKeyRequest(string account, string token, SubscriptionWithKeyRequest request, CancellationToken cancellationToken) =>
        Redeem(request, account);

    public Task<CreateSubscriptionWithKeyResult> CreateSubscriptionWithKeyRequest(SubscriptionWithKeyRequest request, CancellationToken cancellationToken) =>
        Redeem(request, "anonymous");

    public Task<ExtendedFeaturesResult> GetExtendedFeatures(string account, string token, IEnumerable<string> features, IEnumerable<string> keys, CancellationToken cancellationToken) =>
        GetExtendedFeatures(features, keys, cancellationToken);

    /// <summary>
    /// Ignores the requested feature names and maps every key to Granted; a duplicate key makes
    /// ToDictionary throw.
    /// </summary>
    public Task<ExtendedFeaturesResult> GetExtendedFeatures(IEnumerable<string> features, IEnumerable<string> keys, CancellationToken cancellationToken) =>
        Task.FromResult(new ExtendedFeaturesResult { UserFeatures = Granted, Keys = keys.ToDictionary(key => key, _ => Granted) });

    /// <summary>
    /// Both overloads always return an empty product list.
    /// </summary>
    public Task<List<ChannelProductActivation>> GetChannelProducts(string account, string token, CancellationToken cancellationToken) => Task.FromResult(new List<ChannelProductActivation>());

    public Task<List<ChannelProductActivation>> GetChannelProducts(CancellationToken cancellationToken) => Task.FromResult(new List<ChannelProductActivation>());

    public Task<KeyValidationResponse> ValidateKey(string key, CancellationToken cancellationToken) => Task.FromResult(new KeyValidationResponse { Status = KeyStatus });

    /// <summary>
    /// A set KeyRefusal comes back as a faulted task, so the caller sees it only when awaiting;
    /// otherwise the redemption is recorded and a fixed plan title is returned.
    /// </summary>
    private Task<CreateSubscriptionWithKeyResult> Redeem(SubscriptionWithKeyRequest request, string redeemedBy)
    {
        if (KeyRefusal is not null)
            return Task.FromException<CreateSubscriptionWithKeyResult>(KeyRefusal);

        // For example, KEY-1 redeemed while signed out for ads-free and storage records "KEY-1 by
        // anonymous for ads-free,storage".
        Redeemed.Add($"{request.SubscriptionKey} by {redeemedBy} for {string.Join(",", request.Features)}");
        return Task.FromResult(new CreateSubscriptionWithKeyResult { PricingPlanTitle = "Premium yearly" });
    }

    /// <summary>
    /// Evaluates answer only when Failure is unset; otherwise the task faults with Failure.
    /// </summary>
    private Task<T> Answer<T>(Func<T> answer) => Failure is null ? Task.FromResult(answer()) : Task.FromException<T>(Failure);
}

/// <summary>
/// What the web paywall is opened with; records what is tracked and opened, in order.
/// </summary>
public sealed class Browser : IWebUrlBuilder, IUriOpener, IGA4Analytics, IDiscountCodeProvider, IABTestGroup, IWebPaywallConfigProvider,
    IMtmSetupProvider, ITagManagerContainerIdProvider, IFourLetterLanguageProvider, IWinbackAdmission, ITrialAvailability
{
    public List<string> Calls { get; } = [];

    /// <summary>
    /// Both admission flags default to false, so winback and trial stay off until a test turns them
    /// on.
    /// </summary>
    public bool IsInWinback { get; set; }

    public bool IsTrialAvailable { get; set; }

    public string? ABTestGroup => "B";

    public string Code => "en-US";

    public string? GetDiscountCode() => "WINTER";

    public WebPaywallConfiguration GetWebPaywallConfig() => new("https://paywall.example.org/");

    /// <summary>
    /// The stored setup and the current container ID hold different values, so a test can tell
    /// which one reached the URL; Query uses the setup's ContainerId.
    /// </summary>
    public MtmSetup GetMtmSetupOrEmpty() => new() { ContainerId = "stored" };

    public string GetContainerId() => "current";

    /// <summary>
    /// The signed-in form puts the account and token right after the base, then the shared query;
    /// the anonymous form below carries only the shared query.
    /// </summary>
    public Task<string> BuildWebPaywallUrl(string account, string token, string baseUrl, string clickedBy, string? discountCode, string? deviceId, string? abTestGroup, bool isTrialAvailable, string? flow, string languageCode, string screenName, MtmSetup mtmSetup) =>
        Task.FromResult($"{baseUrl}?account={account}&token={token}&{Query(clickedBy, discountCode, deviceId, abTestGroup, isTrialAvailable, flow, languageCode, screenName, mtmSetup)}");

    public Task<string> BuildWebPaywallUrl(string baseUrl, string clickedBy, string? discountCode, string? deviceId, string? abTestGroup, bool isTrialAvailable, string? flow, string languageCode, string screenName, MtmSetup mtmSetup) =>
        Task.FromResult($"{baseUrl}?{Query(clickedBy, discountCode, deviceId, abTestGroup, isTrialAvailable, flow, languageCode, screenName, mtmSetup)}");

    /// <summary>
    /// Records the screen shown, the screen the flow came from, and whether a trial was offered.
    /// </summary>
    public void TrackPremiumShownStep1(GA4UserFlowData userFlowData, string screenName, bool isTrialAvailable) =>
        Calls.Add($"tracked {screenName} from {userFlowData.ScreenName}, trial {isTrialAvailable}");

    public void OpenSafe(string url) => Calls.Add($"opened {url}");

    /// <summary>
    /// Null values become empty text, so a null discount produces "discount=" with nothing after
    /// it.
    /// </summary>
    private static string Query(string clickedBy, string? discountCode, string? deviceId, string? abTestGroup, bool isTrialAvailable, string? flow, string languageCode, string screenName, MtmSetup mtmSetup) =>
        $"by={clickedBy}&discount={discountCode}&device={deviceId}&group={abTestGroup}&trial={isTrialAvailable}&flow={flow}&lang={languageCode}&screen={screenName}&container={mtmSetup.ContainerId}";
}

/// <summary>
/// What key redemption is handed: the product's features, the one-off check, the local key store and analytics.
/// </summary>
public sealed class KeyRedemption : IProductRelevantFeatures, IPurchaseVerifier, IActivationKeyWriter, IActivateWithKeyAnalytics
{
    /// <summary>
    /// Legacy is listed as a feature but also excluded from redemption, so a redemption request is
    /// expected to carry only ads-free and storage.
    /// </summary>
    public IEnumerable<string> Features => ["ads-free", "storage", "legacy"];

    public IEnumerable<string> FeaturesExcludedFromKeyRedemption => ["legacy"];

    /// <summary>
    /// When null, no purchase counts as a previous one-off.
    /// </summary>
    public string? PreviousOneOffEdition { get; set; }

    public List<string> WrittenKeys { get; } = [];

    public List<string> Tracked { get; } = [];

    /// <summary>
    /// A purchase is a previous one-off only if its Available map holds ads-free and an edition is
    /// set; the return value is true exactly when oneOff is non-null.
    /// </summary>
    public bool IsPreviousOneOff(PurchaseInfoModel purchase, out string? oneOff)
    {
        oneOff = purchase.Available.ContainsKey("ads-free") ? PreviousOneOffEdition : null;
        return oneOff is not null;
    }

    public void WriteActivationKey(string activationKey) => WrittenKeys.Add(activationKey);

    /// <summary>
    /// Entries read "success trigger" or "fail trigger code"; an empty code leaves a trailing
    /// space, as in "fail menu ".
    /// </summary>
    public void TrackActivateWithKeySuccess(string triggeredBy) => Tracked.Add($"success {triggeredBy}");

    public void TrackActivateWithKeyFail(string triggeredBy, string errorCode) => Tracked.Add($"fail {triggeredBy} {errorCode}");
}
