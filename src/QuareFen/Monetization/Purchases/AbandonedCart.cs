namespace QuareFen.Monetization.Purchases
{
    using System.Collections.Generic;

    /// <summary>
    /// Cart the user left without completing the purchase.
    /// </summary>
    /// <param name="InApp">Primary in-app SKU of the cart.</param>
    /// <param name="Flow">Entry flow which triggered offer resolution.</param>
    /// <param name="DiscountCode">Optional cart-level discount code.</param>
    /// <param name="HasTrial">True when the cart contains any trial offer.</param>
    /// <param name="AbTestGroup">A/B test group identifier.</param>
    public sealed record AbandonedCart(
        string InApp,
        string Flow,
        string DiscountCode,
        bool HasTrial,
        string AbTestGroup)
    {
        /// <summary>
        /// Defaults to empty lists, never null, when an initializer does not set them.
        /// </summary>
        public IReadOnlyList<string> AddOns { get; init; } = [];

        /// <summary>
        /// The selected add-ons are kept separately from AddOns; nothing here checks that they are
        /// a subset of AddOns.
        /// </summary>
        public IReadOnlyList<string> SelectedAddOns { get; init; } = [];
    }
}
