/*
 * Reports success or failure of activating with a key, with its trigger.
 */
namespace MiraLor.Utils.Analytics;

public interface IActivateWithKeyAnalytics
{
    void TrackActivateWithKeySuccess(string triggeredBy);

    void TrackActivateWithKeyFail(string triggeredBy, string errorCode);
}
