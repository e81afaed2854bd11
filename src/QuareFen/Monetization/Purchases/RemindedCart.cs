using System;

namespace QuareFen.Monetization.Purchases
{
    /// <summary>
    /// Abandoned cart for which a reminder was sent.
    /// </summary>
    /// <param name="Cart">Cart the reminder refers to.</param>
    /// <param name="TrackingId">Tracking id of the reminder.</param>
    public sealed record RemindedCart(
        AbandonedCart Cart,
        Guid TrackingId);
}
