/*
 * Converts server features into PurchaseInfo, then into PurchaseInfoModel, passing the same
 * feature dictionary along each step.
 */
using OfficeSuite.BrivoVia.Data;
using QuareFen.BrivoVia.Data.Model;

namespace QuareFen.BrivoVia.Data.Extensions;

public static class PurchaseInfoExtensions
{
    public static PurchaseInfo ToPurchaseInfo(this FeaturesResult featuresResult)
    {
        return new PurchaseInfo(featuresResult.Features);
    }

    /// <summary>
    /// The model's Available is the purchase's Features dictionary.
    /// </summary>
    public static PurchaseInfoModel ToPurchaseInfoModel(this PurchaseInfo purchaseInfo)
    {
        return new PurchaseInfoModel(purchaseInfo.Features);
    }
}
