/*
 * Supplies the abandoned-purchase configuration, which carries its enabled flag.
 */
namespace MiraLor.TagManager.Providers.PurchaseNotification;

public interface IAbandonedPurchaseConfigProvider
{
    AbandonedPurchaseConfiguration GetAbandonedPurchaseConfig();
}
