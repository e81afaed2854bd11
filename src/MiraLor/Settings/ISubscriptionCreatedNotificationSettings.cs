/*
 * Local-storage settings carrying one subscription id; SharedSettingsCreatedSubscriptions stores
 * -1 here to mean no subscription is waiting.
 */
using QuareFen.Configuration.LocalStorageSettings;


namespace MiraLor.Settings
{
    [GenerateSettingsRepositoryExtensionMethods("ISubscriptionCreatedNotificationSettings")]
    public interface ISubscriptionCreatedNotificationSettings : ISettings
    {
        long SubscriptionId { get; set; }
    }
}
