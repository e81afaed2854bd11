namespace MiraLor.WebServices;

public interface ICheckoutService
{
    /// <summary>
    /// Whether the store has the trial of each in-app consumed on this device, by in-app.
    /// </summary>
    Task<Dictionary<string, bool>> IsTrialConsumed(string deviceId, IEnumerable<string> inApps);
}
