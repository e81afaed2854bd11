/*
 * Checks that opening the web paywall first tracks the view and then opens an address built from
 * the account, discount, group, trial, flow, language, screen and container. The browser fake
 * stands in for most dependencies and records both calls in order.
 */
using MiraLor.BrivoVia.Upgrade;
using MiraLor.Utils.Analytics;

namespace MiraLor.Tests;

public class WebPaywallTests
{
    private readonly Browser browser = new() { IsTrialAvailable = true };
    private readonly AccountServer server = new();

    private WebPaywallService Service() =>
        new(browser, server, new Store(), browser, browser, browser, browser, browser, browser, () => browser, browser, browser, () => browser, new Logger());

    [Fact]
    public async Task TheViewIsTrackedThenTheSignedInAddressOpened()
    {
        await Service().Open("menu", new GA4UserFlowData { ScreenName = "Home" });

        Assert.Equal(
            [
                "tracked WebPaywall from Home, trial True",
                "opened https://paywall.example.org/?account=ada@example.org&token=token&by=menu&discount=WINTER&device=device&group=B&trial=True&flow=regular&lang=en-US&screen=Home&container=current",
            ],
            browser.Calls);
    }

    [Fact]
    public async Task ASignedOutUserGetsTheAnonymousAddress()
    {
        // Without a signed-in account, the caller parameter comes first in the address, with no
        // account or token.
        server.SignIn(null);

        await Service().Open("menu", new GA4UserFlowData { ScreenName = "Home" });

        Assert.StartsWith("opened https://paywall.example.org/?by=menu&", browser.Calls.Last());
    }

    /// <summary>
    /// A non-empty flow from the caller wins. Otherwise winback gives extend, an available trial
    /// gives regular, and neither gives upgrade. An empty string is treated like null.
    /// </summary>
    [Theory]
    [InlineData("promo", true, true, "promo")]
    [InlineData(null, true, true, "extend")]
    [InlineData(null, false, true, "regular")]
    [InlineData("", false, false, "upgrade")]
    public async Task TheFlowComesFromTheCallerWinbackOrTrial(string? flow, bool isInWinback, bool isTrialAvailable, string expected)
    {
        browser.IsInWinback = isInWinback;
        browser.IsTrialAvailable = isTrialAvailable;

        await Service().Open("menu", new GA4UserFlowData { Flow = flow, ScreenName = "Home" });

        Assert.Contains($"&flow={expected}&", browser.Calls.Last());
    }
}
