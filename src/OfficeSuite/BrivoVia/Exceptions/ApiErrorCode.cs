/*
 * Error codes of the account server; three of the four concern subscription keys.
 */
namespace OfficeSuite.BrivoVia.Exceptions;

public enum ApiErrorCode
{
    Unknown,
    InvalidSubscriptionKey,
    SubscriptionKeyAlreadyActivated,
    SubscriptionKeyNotValidForThisProduct,
}
