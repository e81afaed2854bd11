/*
 * Settings with one read-write flag for whether the welcome dialog has been displayed.
 */
using QuareFen.Configuration.LocalStorageSettings;

namespace MiraLor.Settings
{
    [GenerateSettingsRepositoryExtensionMethods("IWelcomeDialogSettings")]
    public interface IWelcomeDialogSettings : ISettings
    {
        bool IsWelcomeDialogDisplayed { get; set; }
    }
}
