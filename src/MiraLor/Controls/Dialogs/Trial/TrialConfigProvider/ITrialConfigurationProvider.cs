/*
 * Supplies the trial configuration and reports changes through its Changed event.
 */
using OfficeSuite.TagManager.Trial;

namespace MiraLor.Controls.Dialogs.Trial.TrialConfigProvider;

public interface ITrialConfigurationProvider
{
    TrialConfiguration GetTrialConfig();

    event EventHandler Changed;
}
