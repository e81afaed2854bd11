/*
 * Supplies the web paywall configuration, which holds the paywall's address.
 */
namespace MiraLor.TagManager.Providers.AppLinks;

public interface IWebPaywallConfigProvider
{
    WebPaywallConfiguration GetWebPaywallConfig();
}
