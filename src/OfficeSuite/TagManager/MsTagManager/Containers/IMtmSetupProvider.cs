namespace OfficeSuite.TagManager.MsTagManager.Containers;

public interface IMtmSetupProvider
{
    /// <summary>
    /// The stored setup, or an empty one.
    /// </summary>
    MtmSetup GetMtmSetupOrEmpty();
}
