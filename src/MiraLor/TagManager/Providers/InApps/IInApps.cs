namespace MiraLor.TagManager.Providers.InApps;

/// <summary>
/// The in-apps that the plans offer, and the featured one.
/// </summary>
public interface IInApps
{
    IEnumerable<string> InApps();

    string GetFeaturedInApp();

    event EventHandler Changed;
}
