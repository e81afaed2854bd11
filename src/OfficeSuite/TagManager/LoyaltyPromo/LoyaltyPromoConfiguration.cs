namespace OfficeSuite.TagManager.LoyaltyPromo;

public sealed record LoyaltyPromoConfiguration
{
    public bool IsEnabled { get; init; }

    /// <summary>
    /// Days a subscription must have lasted to be eligible.
    /// </summary>
    public int OldSubscriptionThresholdDays { get; init; }

    /// <summary>
    /// Calendar days between two showings of the dialog.
    /// </summary>
    public int DialogFrequencyDays { get; init; }
}
