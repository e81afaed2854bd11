/*
 * Supplies the loyalty promo configuration: enablement, subscription age and dialog frequency.
 */
using OfficeSuite.TagManager.LoyaltyPromo;

namespace MiraLor.TagManager.Providers.LoyaltyPromo;

public interface ILoyaltyPromoConfigProvider
{
    LoyaltyPromoConfiguration GetLoyaltyPromoConfig();
}
