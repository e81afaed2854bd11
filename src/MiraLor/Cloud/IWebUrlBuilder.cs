/*
 * Builds the web paywall address from offer, device, test group, language, screen and tag-manager
 * details.
 */
using OfficeSuite.TagManager.MsTagManager.Containers;

namespace MiraLor.Cloud;

public interface IWebUrlBuilder
{
    Task<string> BuildWebPaywallUrl(string account, string token, string baseUrl, string clickedBy, string? discountCode, string? deviceId, string? abTestGroup, bool isTrialAvailable, string? flow, string languageCode, string screenName, MtmSetup mtmSetup);

    /// <summary>
    /// Same as above but without account and token.
    /// </summary>
    Task<string> BuildWebPaywallUrl(string baseUrl, string clickedBy, string? discountCode, string? deviceId, string? abTestGroup, bool isTrialAvailable, string? flow, string languageCode, string screenName, MtmSetup mtmSetup);
}
