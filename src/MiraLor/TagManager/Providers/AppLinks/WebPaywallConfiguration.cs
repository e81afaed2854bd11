/*
 * Web paywall configuration: just the address of the paywall.
 */
namespace MiraLor.TagManager.Providers.AppLinks;

public sealed record WebPaywallConfiguration(string PaywallUrl);
