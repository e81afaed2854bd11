/*
 * Statuses a checked key can have: unknown, valid, consumed or expired.
 */
namespace OfficeSuite.BrivoVia.Contracts;

public enum KeyStatus
{
    Unknown,
    Valid,
    Consumed,
    Expired,
}
