/*
 * Answer to a key validation, carrying the key's status.
 */
namespace OfficeSuite.BrivoVia.Contracts;

public sealed class KeyValidationResponse
{
    public KeyStatus Status { get; set; }
}
