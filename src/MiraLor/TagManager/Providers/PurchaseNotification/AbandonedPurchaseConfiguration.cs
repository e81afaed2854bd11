/*
 * Holds one flag telling whether abandoned-purchase handling is enabled.
 */
namespace MiraLor.TagManager.Providers.PurchaseNotification;

public sealed record AbandonedPurchaseConfiguration(bool IsEnabled);
