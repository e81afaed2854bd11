/*
 * Checks that the one-off state and the expiry flag written through one ApplicationModeSettings
 * are read back by instances built over freshly opened settings from the same folder, and that
 * changing expiry there leaves the one-off state alone.
 */
using MiraLor.AppMode;

namespace MiraLor.Tests;

public class ApplicationModeSettingsTests : IDisposable
{
    private readonly SettingsFolder folder = new();

    public void Dispose() => folder.Dispose();

    [Fact]
    public void OneOffAndExpiryAreKeptTogether()
    {
        var settings = new ApplicationModeSettings(folder.Open());
        settings.IsPremiumExpired = true;

        settings.UpdateOneOffSettings(true, "Home 2021");

        var otherProcess = new ApplicationModeSettings(folder.Open());
        Assert.Equal((true, "Home 2021", true), (otherProcess.IsOneOff, otherProcess.OneOffEdition, otherProcess.IsPremiumExpired));
        // Clearing expiry from the second instance must not reset the one-off flag it shares
        // storage with.
        otherProcess.IsPremiumExpired = false;
        Assert.Equal((true, false), (otherProcess.IsOneOff, new ApplicationModeSettings(folder.Open()).IsPremiumExpired));
    }
}
