/*
 * Lists the reasons a key activation can be refused or fail.
 */
namespace QuareFen.Monetization.Activation;

public enum ActivationError
{
    Unknown,
    Timeout,
    NotAvailable,
    AlreadyUsed,
    NotInstalledProduct,
}
