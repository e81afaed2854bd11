using QuareFen.Configuration.LocalStorageSettings;

namespace OfficeSuite.Settings;

/// <summary>
/// The settings repository shared between the program's processes.
/// </summary>
public interface ISharedSettingsRepository : ISettingsRepository
{
}
