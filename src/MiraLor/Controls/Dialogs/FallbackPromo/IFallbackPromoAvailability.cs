namespace MiraLor.Controls.Dialogs.FallbackPromo
{
    /// <summary>
    /// Decides whether the fallback in-app promo may be displayed and records each display.
    /// </summary>
    public interface IFallbackPromoAvailability
    {
        /// <param name="cartInApp">The in-app product of an abandoned cart, if any;
        /// <c>null</c> otherwise.</param>
        bool IsPromoAvailable(string? cartInApp = null);
        /// <summary>
        /// Call after each display so availability can take it into account.
        /// </summary>
        void RecordShown();
    }
}
