/*
 * Store writes the cart, plus the current process id and name, into the stored cart settings in
 * one atomic update. On the reminder side, each change to the purchase-notification settings is
 * checked against this process's id. On a match, TakeReminder claims the reminder atomically, and
 * Remind rebuilds the cart from the stored settings together with the tracking id.
 * ReadRemindedCart rebuilds the same cart without checking or clearing the activated process id.
 * It returns null when no in-app product is stored.
 */
using QuareFen.Configuration.LocalStorageSettings;
using MiraLor.Settings;
using MiraLor.BrivoVia.Upgrade;
using MiraLor.TagManager.Providers.PurchaseNotification;
using OfficeSuite.Settings;
using System;
using System.Diagnostics;
using System.Threading;


namespace QuareFen.Monetization.Purchases;

// Persists the info needed to restart a purchase the user left unfinished,
// in settings shared between processes, and hands a reminder of it to the
// process that was activated for it.
public sealed class SharedSettingsAbandonedCarts : IAbandonedCarts
{
    private readonly IAbandonedPurchaseConfigProvider config;
    private readonly ISharedSettingsRepository settings;

    public SharedSettingsAbandonedCarts(
        IAbandonedPurchaseConfigProvider config,
        ISharedSettingsRepository settings)
    {
        ArgumentNullException.ThrowIfNull(config);
        ArgumentNullException.ThrowIfNull(settings);

        this.config = config;
        this.settings = settings;
    }

    public void Store(AbandonedCart cart)
    {
        ArgumentNullException.ThrowIfNull(cart);
        // When the config disables abandoned purchases, nothing is written and any earlier cart
        // stays as it was.
        if (!config.GetAbandonedPurchaseConfig().IsEnabled)
            return;

        var (processId, processName) = CurrentProcess();

        settings.ReadWriteAtomic((stored) =>
        {
            // An empty discount code keeps the one stored before instead of clearing it; every
            // other field is overwritten.
            if (!String.IsNullOrEmpty(cart.DiscountCode))
                stored.DiscountCode = cart.DiscountCode;

            stored.Flow = cart.Flow;
            stored.AbTestGroup = cart.AbTestGroup;
            stored.HasTrial = cart.HasTrial;
            stored.InApp = cart.InApp;
            stored.SetAddOns(cart.AddOns);
            stored.SetSelectedAddOns(cart.SelectedAddOns);

            // Records which process stored the cart and when, in UTC.
            stored.ProcessId = processId;
            stored.ProcessName = processName;
            stored.Modified = DateTime.UtcNow;
        });
    }

    public IDisposable SubscribeForReminders(Action<RemindedCart> onReminded)
    {
        ArgumentNullException.ThrowIfNull(onReminded);

        // Taken once at subscription time and compared on every notification.
        int processId = CurrentProcess().Pid;

        // Fires on any change to the notification settings, whatever the property names; the
        // callback runs with the subscriber's SynchronizationContext, and TakeReminder filters by
        // process.
        return settings.SubscribeForNotifications<IPurchaseNotificationSettings>((_) =>
        {
            RemindedCart? reminded = TakeReminder(processId);
            if (reminded is not null)
                onReminded(reminded);
        },
        SynchronizationContext.Current);
    }

    public RemindedCart? ReadRemindedCart()
    {
        string? trackingId = settings.Read<IPurchaseNotificationSettings>().GA4TrackingId;
        RemindedCart reminded = Remind(trackingId);

        // A cart with no in-app product counts as no reminder.
        return String.IsNullOrEmpty(reminded.Cart.InApp)
            ? null
            : reminded;
    }

    /// <summary>
    /// Disposes the Process object once its id and name are read.
    /// </summary>
    private static (int Pid, string Name) CurrentProcess()
    {
        using Process process = Process.GetCurrentProcess();
        return (process.Id, process.ProcessName);
    }

    private RemindedCart? TakeReminder(int processId)
    {
        // check first to reduce rwatomic calls
        if (settings.Read<IPurchaseNotificationSettings>().ActivatedProcessId != processId)
            return null;

        // only the first matching process can get it
        bool isTaken = false;
        string? trackingId = null;
        settings.ReadWriteAtomic((notification) =>
        {
            // Checked again inside the atomic update, since another process may have taken the
            // reminder after the unlocked read; resetting the id to 0 makes later checks fail.
            isTaken = notification.ActivatedProcessId == processId;
            if (isTaken)
            {
                trackingId = notification.GA4TrackingId;
                notification.ActivatedProcessId = 0;
            }
        });

        return isTaken
            ? Remind(trackingId)
            : null;
    }

    private RemindedCart Remind(string? trackingId)
    {
        IAbandonedPurchaseSettings stored = settings.Read<IAbandonedPurchaseSettings>();

        AbandonedCart cart = new(
            stored.InApp,
            stored.Flow,
            stored.DiscountCode,
            stored.HasTrial,
            stored.AbTestGroup)
        {
            AddOns = stored.GetAddOns(),
            SelectedAddOns = stored.GetSelectedAddOns(),
        };

        // A null or malformed tracking id becomes Guid.Empty instead of throwing.
        Guid trackingGuid = Guid.TryParse(trackingId, out var id)
            ? id
            : Guid.Empty;
        return new(cart, trackingGuid);
    }
}
