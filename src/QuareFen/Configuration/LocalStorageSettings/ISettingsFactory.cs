/*
 * Creates a new settings object, which the repository's Load then fills.
 */
namespace QuareFen.Configuration.LocalStorageSettings;

public interface ISettingsFactory<T>
{
    T CreateSettings();
}
