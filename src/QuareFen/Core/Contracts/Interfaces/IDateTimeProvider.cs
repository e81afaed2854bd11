/*
 * Exposes the current UTC time behind an interface, so callers are not tied to the system clock.
 */
namespace QuareFen.Core.Contracts.Interfaces;

public interface IDateTimeProvider
{
    DateTime UtcNow { get; }
}
