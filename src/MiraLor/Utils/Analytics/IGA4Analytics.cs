/*
 * Reports the first step of showing premium, with flow data and trial availability.
 */
namespace MiraLor.Utils.Analytics;

public interface IGA4Analytics
{
    void TrackPremiumShownStep1(GA4UserFlowData userFlowData, string screenName, bool isTrialAvailable);
}
