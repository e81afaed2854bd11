/*
 * Checks how purchase state is handed between processes through one shared settings folder. One
 * repository stores an abandoned cart, and another reads it back as a reminder together with the
 * tracking id that Notify wrote. Subscriptions are expected to fire when a different repository
 * writes a notification. Each helper opens a fresh repository on the same folder, so every call
 * stands for a separate process and sees only what is on disk.
 */
using MiraLor.BrivoVia.Upgrade;
using MiraLor.Settings;
using MiraLor.TagManager.Providers.PurchaseNotification;
using QuareFen.Monetization.Purchases;

namespace MiraLor.Tests;

public class PurchaseHandOverTests : IDisposable
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);
    private readonly SettingsFolder folder = new();
    private readonly Configuration configuration = new();
    /// <summary>
    /// The cart has two add-ons with one of them selected, so the tests can check that both lists
    /// survive a round trip and can be cleared apart from the scalar fields.
    /// </summary>
    private readonly AbandonedCart cart = new("yearly", "upgrade", "WINTER", HasTrial: true, "B") { AddOns = ["storage", "support"], SelectedAddOns = ["storage"] };

    public void Dispose() => folder.Dispose();

    private SharedSettingsAbandonedCarts Carts() => new(configuration, folder.Open());

    /// <summary>
    /// Writes the tracking id and the id of the process that should act on the reminder. The
    /// reading tests pass 0, which is also the value the hand-over test expects to find once the
    /// reminder has been delivered.
    /// </summary>
    private void Notify(int activatedProcessId, string trackingId = "4f1c2a9e-8b7d-4e55-9a3c-1d2e3f405162") =>
        folder.Open().Write((IPurchaseNotificationSettings settings) =>
        {
            settings.GA4TrackingId = trackingId;
            settings.ActivatedProcessId = activatedProcessId;
        });

    [Fact]
    public void AStoredCartIsReadBackByAnotherProcess()
    {
        Carts().Store(cart);
        Notify(0);

        RemindedCart? reminded = Carts().ReadRemindedCart();

        // The lists are swapped into the expected cart before the records are compared, because a
        // record's Equals compares collection properties by reference. The list contents are
        // checked separately below.
        Assert.Equal(cart with { AddOns = reminded!.Cart.AddOns, SelectedAddOns = reminded.Cart.SelectedAddOns }, reminded.Cart);
        Assert.Equal(["storage", "support"], reminded.Cart.AddOns);
        Assert.Equal(["storage"], reminded.Cart.SelectedAddOns);
        Assert.Equal(Guid.Parse("4f1c2a9e-8b7d-4e55-9a3c-1d2e3f405162"), reminded.TrackingId);
    }

    [Fact]
    public void ADisabledConfigurationStoresNothing()
    {
        configuration.AbandonedPurchase = new AbandonedPurchaseConfiguration(IsEnabled: false);

        Carts().Store(cart);

        Assert.Null(Carts().ReadRemindedCart());
    }

    [Fact]
    public void AnEmptyDiscountKeepsTheStoredOneAndAddOnsCanBeCleared()
    {
        Carts().Store(cart);

        // An empty discount code must not overwrite the stored WINTER code. The empty add-on list
        // must replace the stored one, and the in-app must change to monthly.
        Carts().Store(cart with { DiscountCode = "", InApp = "monthly", AddOns = [] });

        Assert.Equal(("monthly", "WINTER"), (Carts().ReadRemindedCart()!.Cart.InApp, Carts().ReadRemindedCart()!.Cart.DiscountCode));
        Assert.Empty(Carts().ReadRemindedCart()!.Cart.AddOns);
    }

    [Fact]
    public void AMalformedTrackingIdGivesAnEmptyGuid()
    {
        Carts().Store(cart);
        // A tracking id that Guid cannot parse is read back as Guid.Empty, and the read does not
        // fail.
        Notify(0, "not-a-guid");

        Assert.Equal(Guid.Empty, Carts().ReadRemindedCart()!.TrackingId);
    }

    [Fact]
    public async Task TheReminderReachesTheActivatedProcessOnce()
    {
        Carts().Store(cart);
        var reminders = new List<RemindedCart>();
        var reminded = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        using var subscription = Carts().SubscribeForReminders(remindedCart =>
        {
            lock (reminders)
                reminders.Add(remindedCart);
            reminded.TrySetResult();
        });

        // Naming a different process id must not reach the subscriber. The half-second wait gives
        // a wrong delivery time to arrive before the list is checked.
        Notify(Environment.ProcessId + 1);
        await Task.Delay(500);
        Assert.Empty(reminders);
        Notify(Environment.ProcessId);
        await reminded.Task.WaitAsync(Patience);
        // The extra wait lets any duplicate delivery arrive before Assert.Single requires exactly
        // one reminder. The activated process id is then expected to be back at 0.
        await Task.Delay(500);

        Assert.Equal("yearly", Assert.Single(reminders).Cart.InApp);
        Assert.Equal(0, folder.Open().Read<IPurchaseNotificationSettings>()!.ActivatedProcessId);
    }

    [Fact]
    public async Task ACreatedSubscriptionIsHandedOverOnce()
    {
        var created = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var subscriptions = new SharedSettingsCreatedSubscriptions(folder.Open());
        // Take returns -1 while no subscription id is stored. After 77 has been taken once, a
        // fresh reader also gets -1, so taking consumes the value.
        Assert.Equal(-1, subscriptions.Take());
        using var subscription = subscriptions.Subscribe(() => created.TrySetResult());

        folder.Open().Write((ISubscriptionCreatedNotificationSettings settings) => settings.SubscriptionId = 77);
        await created.Task.WaitAsync(Patience);

        Assert.Equal(77, subscriptions.Take());
        Assert.Equal(-1, new SharedSettingsCreatedSubscriptions(folder.Open()).Take());
    }
}
