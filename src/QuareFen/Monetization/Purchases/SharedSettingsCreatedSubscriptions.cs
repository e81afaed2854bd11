/*
 * Subscribe fires onCreated whenever a settings change names SubscriptionId. The receiver then
 * calls Take, which reads the id and resets it to -1 in one atomic update. A second Take returns
 * -1 until another id is stored.
 */
using System;
using System.Linq;
using System.Threading;
using QuareFen.Configuration.LocalStorageSettings;
using MiraLor.Settings;
using OfficeSuite.Settings;


namespace QuareFen.Monetization.Purchases;

// Hands over, through shared settings, the id of a subscription created by another process.
public sealed class SharedSettingsCreatedSubscriptions : ICreatedSubscriptions
{
    private const long NoSubscription = -1L;

    private readonly ISharedSettingsRepository settings;

    public SharedSettingsCreatedSubscriptions(ISharedSettingsRepository settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        this.settings = settings;
    }

    public IDisposable Subscribe(Action onCreated)
    {
        ArgumentNullException.ThrowIfNull(onCreated);

        return settings.SubscribeForNotifications<ISubscriptionCreatedNotificationSettings>((propertyNames) =>
        {
            // Changes to other properties of these settings are ignored.
            if (propertyNames.Contains(nameof(ISubscriptionCreatedNotificationSettings.SubscriptionId)))
                onCreated();
        },
        SynchronizationContext.Current);
    }

    public long Take()
    {
        // Overwritten inside the atomic update, so what is returned is the stored id, or -1 when
        // nothing is waiting.
        long subscriptionId = 0L;

        // read and reset atomically, so that only one caller takes it
        settings.ReadWriteAtomic((created) =>
        {
            subscriptionId = created.SubscriptionId;
            if (created.SubscriptionId != NoSubscription)
                created.SubscriptionId = NoSubscription;
        });

        return subscriptionId;
    }
}
