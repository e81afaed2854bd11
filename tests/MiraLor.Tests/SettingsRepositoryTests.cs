/*
 * Exercises the local-storage settings repository through several repositories opened on one
 * temporary folder, each standing for a process. The tests fix round-tripping of values and the
 * defaults read when nothing is stored. They also fix when one repository sees another's writes,
 * and that a write from an out-of-date copy keeps values stored elsewhere. Further tests check
 * that unknown keys in a category file survive a write and that notifications carry declared
 * property names only. The last test checks that ReadWriteAtomic loses no increments across
 * repositories.
 */
using MiraLor.BrivoVia.Upgrade;
using MiraLor.Settings;
using QuareFen.Configuration.LocalStorageSettings;

namespace MiraLor.Tests;

public class SettingsRepositoryTests : IDisposable
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);
    private readonly SettingsFolder folder = new();

    public void Dispose() => folder.Dispose();

    [Fact]
    public void ValuesComeBackExactlyInANewRepository()
    {
        // Milliseconds and UTC kind are set so the read-back shows that neither the precision nor
        // the DateTimeKind is lost.
        DateTime modified = new(2026, 12, 13, 21, 15, 0, 123, DateTimeKind.Utc);
        var repository = folder.Open();
        repository.Write((IAbandonedPurchaseSettings settings) =>
        {
            settings.InApp = "yearly";
            settings.DiscountCode = null;
            settings.HasTrial = true;
            settings.ProcessId = 42;
            settings.Modified = modified;
        });
        // A value above Int32.MaxValue checks that the long is stored without narrowing.
        repository.Write((ISubscriptionCreatedNotificationSettings settings) => settings.SubscriptionId = 9_000_000_000L);

        var restarted = folder.Open();
        var stored = restarted.Read<IAbandonedPurchaseSettings>()!;
        Assert.Equal(("yearly", (string?)null, true, 42), (stored.InApp, stored.DiscountCode, stored.HasTrial, stored.ProcessId));
        Assert.Equal(modified, stored.Modified);
        Assert.Equal(DateTimeKind.Utc, stored.Modified.Kind);
        Assert.Equal(9_000_000_000L, restarted.Read<ISubscriptionCreatedNotificationSettings>().SubscriptionId);
    }

    [Fact]
    public void NothingStoredReadsAsDefaults()
    {
        var settings = folder.Open().Read<IAbandonedPurchaseSettings>()!;

        // Unstored strings read as null, bools as false, numbers as 0 and dates as
        // DateTime.MinValue.
        Assert.Equal((null, false, 0, DateTime.MinValue), (settings.InApp, settings.HasTrial, settings.ProcessId, settings.Modified));
    }

    [Fact]
    public void AnotherRepositoryIsSeenOnReloadOnly()
    {
        var first = folder.Open();
        var second = folder.Open();
        // This first read happens before the write, which is why the plain read after the write
        // still returns 0 in the second repository.
        Assert.Equal(0, second.Read<ITipOfTheDayDialogSettings>().TipNumber);

        first.Write((ITipOfTheDayDialogSettings settings) => settings.TipNumber = 5);

        Assert.Equal(0, second.Read<ITipOfTheDayDialogSettings>().TipNumber);
        // FetchOnlyNew picks up the file the first repository changed. ForceReload is checked next
        // with a second value, 6666.
        Assert.Equal(5, second.Read<ITipOfTheDayDialogSettings>(DataLoadingMode.FetchOnlyNew).TipNumber);
        first.Write((ITipOfTheDayDialogSettings settings) => settings.TipNumber = 6666);
        Assert.Equal(6666, second.Read<ITipOfTheDayDialogSettings>(DataLoadingMode.ForceReload).TipNumber);
    }

    [Fact]
    public void AWriteFromAStaleCopyKeepsWhatAnotherRepositoryStored()
    {
        DateTime displayed = new(2026, 12, 13, 21, 50, 0, DateTimeKind.Utc);
        var stale = folder.Open();
        Assert.Equal(0, stale.Read<IMsiCleanupDialogSettings>().WelcomeStepDisplayCount);

        folder.Open().Write((IMsiCleanupDialogSettings settings) => settings.WelcomeStepDisplayCount = 77);
        // The stale copy last read a count of 0 and sets only the date. The assertion below
        // requires the file to hold both its date and the 77 written by the other repository.
        stale.Write((IMsiCleanupDialogSettings settings) => settings.LastDisplayedUtc = displayed);

        var stored = folder.Open().Read<IMsiCleanupDialogSettings>();
        Assert.Equal((77, displayed), (stored.WelcomeStepDisplayCount, stored.LastDisplayedUtc));
    }

    [Fact]
    public void StoringKeepsTheCategorysOtherKeys()
    {
        var repository = folder.Open();
        repository.Write((IGoPremiumDialogSettings settings) => settings.CountOfViews = 3);
        // The category file is rewritten by hand with an extra key the interface does not declare.
        // ForceReload makes the next write start from this content, and that key must still be in
        // the file afterwards.
        File.WriteAllText(System.IO.Path.Combine(folder.Path, "IGoPremiumDialogSettings.json"), """{"CountOfViews":3,"Retired":"kept"}""");

        repository.Write((IGoPremiumDialogSettings settings) => settings.CountOfViews = 4, DataLoadingMode.ForceReload);

        Assert.Contains("\"Retired\":\"kept\"", File.ReadAllText(System.IO.Path.Combine(folder.Path, "IGoPremiumDialogSettings.json")));
        Assert.Equal(4, folder.Open().Read<IGoPremiumDialogSettings>().CountOfViews);
    }

    [Fact]
    public async Task ASubscriptionHearsAnotherRepositoryWithPropertyNamesOnly()
    {
        var listener = folder.Open();
        var heard = new TaskCompletionSource<IEnumerable<string>>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var subscription = listener.SubscribeForNotifications<IGoPremiumDialogSettings>(names => heard.TrySetResult(names));
        string path = System.IO.Path.Combine(folder.Path, "IGoPremiumDialogSettings.json");

        // The file is replaced through a rename with content holding only an undeclared key. The
        // listener must stay silent, because only declared property names are reported.
        File.WriteAllText(path + ".tmp", """{"Undeclared":1}""");
        File.Move(path + ".tmp", path);
        await Task.Delay(500);
        Assert.False(heard.Task.IsCompleted);
        folder.Open().Write((IGoPremiumDialogSettings settings) => settings.CountOfViews = 1);

        // The callback receives only the changed property name, and a plain Read on the listener
        // already returns the new value.
        Assert.Equal(["CountOfViews"], await heard.Task.WaitAsync(Patience));
        Assert.Equal(1, listener.Read<IGoPremiumDialogSettings>().CountOfViews);
    }

    [Fact]
    public async Task AtomicIncrementsFromTwoRepositoriesLoseNothing()
    {
        var first = folder.Open();
        var second = folder.Open();
        void Increment(ISettingsRepository repository)
        {
            for (int i = 0; i < 100; i++)
                repository.ReadWriteAtomic((IMsiCleanupDialogSettings settings) => settings.DisplayCount++);
        }

        // LongRunning gives each loop its own thread so that the loops overlap. Two loops share
        // the first repository, which covers contention within one repository as well as across
        // two.
        Task IncrementAlongside(ISettingsRepository repository) => Task.Factory.StartNew(() => Increment(repository), TaskCreationOptions.LongRunning);

        await Task.WhenAll(IncrementAlongside(first), IncrementAlongside(second), IncrementAlongside(first));

        // Three loops of 100 increments reach 300 only if no read-modify-write is lost.
        Assert.Equal(300, folder.Open().Read<IMsiCleanupDialogSettings>().DisplayCount);
    }
}
