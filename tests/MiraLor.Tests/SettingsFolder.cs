using QuareFen.Configuration.LocalStorageSettings;

namespace MiraLor.Tests;

/// <summary>
/// A temporary settings folder; each repository opened on it stands for one process of the program.
/// </summary>
public sealed class SettingsFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("settings-").FullName;

    public LocalStorageSettingsRepository Open() => new(Path);

    public void Dispose() => Directory.Delete(Path, recursive: true);
}
