namespace QuareFen.Monetization.Activation;

/// <summary>
/// Keeps an activation key locally for a signed-out user.
/// </summary>
public interface IActivationKeyWriter
{
    void WriteActivationKey(string activationKey);
}
