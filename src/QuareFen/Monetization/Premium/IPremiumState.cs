/*
 * Exposes a single flag telling whether the program is in premium mode.
 */
namespace QuareFen.Monetization.Premium;

public interface IPremiumState
{
    bool IsPremium { get; }
}
