using QuareFen.BrivoVia.Data.Model;

namespace QuareFen.Monetization.Premium;

public interface IPurchaseVerifier
{
    /// <summary>
    /// Tells whether the purchase is a previous one-off edition, and which.
    /// </summary>
    bool IsPreviousOneOff(PurchaseInfoModel purchase, out string? oneOff);
}
