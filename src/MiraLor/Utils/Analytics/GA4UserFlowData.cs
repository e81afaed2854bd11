namespace MiraLor.Utils.Analytics;

/// <summary>
/// The flow and screen that led the user to a premium offer.
/// </summary>
public class GA4UserFlowData
{
    public string? Flow { get; set; }

    public string ScreenName { get; set; } = String.Empty;
}
