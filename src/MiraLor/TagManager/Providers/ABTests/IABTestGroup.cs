/*
 * Exposes the A/B test group name, which may be null.
 */
namespace MiraLor.TagManager.Providers.ABTests;

public interface IABTestGroup
{
    string? ABTestGroup { get; }
}
