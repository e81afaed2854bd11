/*
 * Declares asynchronous key activation that takes the key and a trigger label and returns an
 * ActivationResult.
 */
namespace QuareFen.Monetization.Activation;

public interface IKeyActivator
{
    Task<ActivationResult> ActivateWithKeyAsync(string activationKey, string triggeredBy, CancellationToken cancellationToken);
}
