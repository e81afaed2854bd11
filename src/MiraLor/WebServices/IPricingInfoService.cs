/*
 * Fetches the plans of the given in-apps, keyed by in-app.
 */
namespace MiraLor.WebServices;

public interface IPricingInfoService
{
    Task<PlansInfo> GetPlansInfo(IEnumerable<string> inApps);
}
