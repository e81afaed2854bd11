namespace QuareFen.BrivoVia.Data;

public sealed record SubscriptionData
{
    /// <summary>
    /// Start of the subscription in Unix seconds.
    /// </summary>
    public long? ValidFrom { get; init; }
}
