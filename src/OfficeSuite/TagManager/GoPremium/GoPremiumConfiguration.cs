namespace OfficeSuite.TagManager.GoPremium;

public sealed record GoPremiumConfiguration
{
    public bool DisplayDialog { get; init; }

    /// <summary>
    /// Minutes that must pass between two showings; 0 for no gap.
    /// </summary>
    public int FrequencyPeriodInMinutes { get; init; }

    /// <summary>
    /// Most showings in all; 0 for no cap.
    /// </summary>
    public int MaxViews { get; init; }
}
