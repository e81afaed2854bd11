/*
 * Opens the web paywall in a browser. Open gathers the paywall base URL, discount code, device id,
 * test group, language, trial availability, flow and tag-manager setup from injected providers. It
 * builds the URL with the account and token when the user is logged in, or without them otherwise.
 * It then logs, records the first premium-shown analytics step and hands the URL to the URI
 * opener. GetFlow picks the flow value and GetMtmSetup fills in the container id.
 */
using QuareFen.Core.Contracts.Interfaces;
using QuareFen.BrivoVia;
using QuareFen.BrivoVia.DeviceIdentification;
using QuareFen.BrivoVia.Login;
using MiraLor.Cloud;
using MiraLor.Controls.Dialogs.Trial.TrialAvailability;
using MiraLor.Controls.Dialogs.Winback;
using MiraLor.Utils;
using MiraLor.Utils.Analytics;
using MiraLor.TagManager.Providers;
using MiraLor.TagManager.Providers.ABTests;
using MiraLor.TagManager.Providers.AppLinks;
using OfficeSuite.TagManager.MsTagManager.Containers;

namespace MiraLor.BrivoVia.Upgrade;

public sealed class WebPaywallService : IWebPaywallService
{
    /// <summary>
    /// Screen name reported to analytics for this paywall, distinct from the caller's screen passed
    /// in userFlowData.
    /// </summary>
    const string ScreenName = "WebPaywall";

    readonly IDiscountCodeProvider discountCodeProvider;
    readonly IUserProvider userProvider;
    readonly IDeviceIdService deviceIdService;
    readonly IABTestGroup abTestGroup;
    readonly IWebUrlBuilder webUrlBuilder;
    readonly IWebPaywallConfigProvider webPaywallConfigProvider;
    readonly IMtmSetupProvider mtmSetupProvider;
    readonly ITagManagerContainerIdProvider containerIdProvider;
    readonly IUriOpener uriOpener;
    /// <summary>
    /// Resolved on each Open call, so trial availability is read at the moment the paywall opens
    /// rather than when the service is built.
    /// </summary>
    readonly Func<ITrialAvailability> trialAvailability;
    readonly IFourLetterLanguageProvider languageProvider;
    readonly IWinbackAdmission winbackAdmission;
    /// <summary>
    /// Like trialAvailability, invoked per Open so the analytics instance is obtained only when
    /// tracking happens.
    /// </summary>
    readonly Func<IGA4Analytics> analytics;
    readonly ILogger logger;

    public WebPaywallService(
        IDiscountCodeProvider discountCodeProvider,
        IUserProvider userProvider,
        IDeviceIdService deviceIdService,
        IABTestGroup abTestGroup,
        IWebUrlBuilder webUrlBuilder,
        IWebPaywallConfigProvider webPaywallConfigProvider,
        IMtmSetupProvider mtmSetupProvider,
        ITagManagerContainerIdProvider containerIdProvider,
        IUriOpener uriOpener,
        Func<ITrialAvailability> trialAvailability,
        IFourLetterLanguageProvider languageProvider,
        IWinbackAdmission winbackAdmission,
        Func<IGA4Analytics> analytics,
        ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(discountCodeProvider);
        ArgumentNullException.ThrowIfNull(userProvider);
        ArgumentNullException.ThrowIfNull(deviceIdService);
        ArgumentNullException.ThrowIfNull(abTestGroup);
        ArgumentNullException.ThrowIfNull(webUrlBuilder);
        ArgumentNullException.ThrowIfNull(webPaywallConfigProvider);
        ArgumentNullException.ThrowIfNull(mtmSetupProvider);
        ArgumentNullException.ThrowIfNull(containerIdProvider);
        ArgumentNullException.ThrowIfNull(uriOpener);
        ArgumentNullException.ThrowIfNull(trialAvailability);
        ArgumentNullException.ThrowIfNull(languageProvider);
        ArgumentNullException.ThrowIfNull(winbackAdmission);
        ArgumentNullException.ThrowIfNull(analytics);
        ArgumentNullException.ThrowIfNull(logger);

        this.discountCodeProvider = discountCodeProvider;
        this.userProvider = userProvider;
        this.deviceIdService = deviceIdService;
        this.abTestGroup = abTestGroup;
        this.webUrlBuilder = webUrlBuilder;
        this.webPaywallConfigProvider = webPaywallConfigProvider;
        this.mtmSetupProvider = mtmSetupProvider;
        this.containerIdProvider = containerIdProvider;
        this.uriOpener = uriOpener;
        this.trialAvailability = trialAvailability;
        this.languageProvider = languageProvider;
        this.winbackAdmission = winbackAdmission;
        this.analytics = analytics;
        this.logger = logger;
    }

    public async Task Open(string clickedBy, GA4UserFlowData userFlowData)
    {
        ArgumentNullException.ThrowIfNull(userFlowData);

        string baseUrl = webPaywallConfigProvider.GetWebPaywallConfig().PaywallUrl;
        string? discount = discountCodeProvider.GetDiscountCode();
        User user = userProvider.User;
        string? deviceId = deviceIdService.GetDeviceId();
        string? abTest = abTestGroup.ABTestGroup;
        // Read once and reused for the flow choice, the URL and the analytics event, so all three
        // see the same value even if availability changes during the await.
        bool isTrialAvailable = trialAvailability().IsTrialAvailable;
        string? flow = GetFlow(userFlowData, isTrialAvailable, winbackAdmission.IsInWinback);
        MtmSetup mtmSetup = GetMtmSetup();

        string url;
        // A logged-in user gets the overload that also receives account and token; the remaining
        // arguments are identical in both branches.
        if (user.IsLogged)
        {
            url = await webUrlBuilder.BuildWebPaywallUrl(
                user.Account,
                user.Token,
                baseUrl,
                clickedBy,
                discount,
                deviceId,
                abTest,
                isTrialAvailable,
                flow,
                languageProvider.Code,
                userFlowData.ScreenName,
                mtmSetup);
        }
        else
        {
            url = await webUrlBuilder.BuildWebPaywallUrl(
                baseUrl,
                clickedBy,
                discount,
                deviceId,
                abTest,
                isTrialAvailable,
                flow,
                languageProvider.Code,
                userFlowData.ScreenName,
                mtmSetup);
        }

        // Logging, tracking and opening happen only after the URL is built, so if
        // BuildWebPaywallUrl throws, none of them run.
        logger.LogInfo($"Opening the web paywall for {clickedBy}.");

        analytics().TrackPremiumShownStep1(userFlowData, ScreenName, isTrialAvailable);

        uriOpener.OpenSafe(url);
    }

    /// <summary>
    /// The with expression yields a copy of the provider's setup with only ContainerId replaced,
    /// leaving the provider's own value untouched.
    /// </summary>
    MtmSetup GetMtmSetup() =>
        mtmSetupProvider.GetMtmSetupOrEmpty() with
        {
            ContainerId = containerIdProvider.GetContainerId()
        };

    /// <summary>
    /// An explicit non-empty flow from the caller wins; otherwise winback gives "extend", an
    /// available trial gives "regular", and anything else gives "upgrade". For example, an empty
    /// Flow with isInWinback false and isTrialAvailable true returns "regular".
    /// </summary>
    static string GetFlow(GA4UserFlowData userFlowData, bool isTrialAvailable, bool isInWinback)
    {
        if (!string.IsNullOrEmpty(userFlowData.Flow))
        {
            return userFlowData.Flow;
        }

        // Winback is checked before trial availability, so a user in winback gets "extend" even
        // when a trial is available.
        if (isInWinback)
        {
            return "extend";
        }

        return isTrialAvailable ? "regular" : "upgrade";
    }
}
