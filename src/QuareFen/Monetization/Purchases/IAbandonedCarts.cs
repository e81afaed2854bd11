/*
 * Stores abandoned carts, subscribes callbacks to cart reminders, and reads a reminded cart back.
 */
using System;

namespace QuareFen.Monetization.Purchases
{
    public interface IAbandonedCarts
    {
        void Store(AbandonedCart cart);

        IDisposable SubscribeForReminders(Action<RemindedCart> onReminded);

        RemindedCart ReadRemindedCart();
    }
}
