/*
 * Result of creating a subscription with a key: an optional plan title.
 */
namespace OfficeSuite.BrivoVia.Contracts;

public sealed class CreateSubscriptionWithKeyResult
{
    public string? PricingPlanTitle { get; set; }
}
