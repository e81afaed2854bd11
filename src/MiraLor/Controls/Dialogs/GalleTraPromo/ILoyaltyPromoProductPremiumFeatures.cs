/*
 * Exposes the premium feature names for the loyalty promo product as a sequence.
 */
using QuareFen.BrivoVia;
using QuareFen.BrivoVia.Features;
using System.Collections.Generic;


namespace MiraLor.Controls.Dialogs.GalleTraPromo;

public interface ILoyaltyPromoProductPremiumFeatures
{
    IEnumerable<string> PremiumFeatures { get; }
}
