namespace QuareFen.Configuration.LocalStorageSettings;

/// <summary>
/// Marks an interface whose properties are kept in local settings.
/// </summary>
public interface ISettings
{
}
