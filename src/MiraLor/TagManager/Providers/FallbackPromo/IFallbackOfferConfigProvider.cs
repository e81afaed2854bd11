/*
 * Supplies the fallback offer configuration: enablement, in-app and day thresholds.
 */
using OfficeSuite.TagManager.FallbackPromo;

namespace MiraLor.TagManager.Providers.FallbackPromo;

public interface IFallbackOfferConfigProvider
{
    FallbackOfferConfiguration GetFallbackOfferConfiguration();
}
