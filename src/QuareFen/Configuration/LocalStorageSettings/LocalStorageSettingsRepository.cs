/*
 * Loads and stores typed settings objects by reading and writing per-category JSON files. Load
 * asks the factory for a new object, takes its category from its first declared key, reads that
 * category from the cache or the file (depending on the mode), and fills each declared key found
 * there. Store rereads the file, overlays only the values the caller set, and writes the result
 * through a temporary file, updating the cache. LoadAndStoreAtomic holds an exclusive lock file
 * around load, action and store. SubscribeForValueChanges compares the file on each watcher event
 * with the values it last saw.
 */
using System.Text.Json;
using OfficeSuite.Settings;

namespace QuareFen.Configuration.LocalStorageSettings;

/// <summary>
/// Keeps each category in a JSON file of its own (key name to value) in one folder, which every
/// repository and process on that folder shares. A category is read from storage on first use and
/// cached; DataLoadingMode rereads it.
/// </summary>
public sealed class LocalStorageSettingsRepository : ISharedSettingsRepository
{
    /// <summary>
    /// LockFolder holds this file open exclusively; its contents are never read or written.
    /// </summary>
    private const string LockFileName = "settings.lock";
    /// <summary>
    /// Category "Welcome" lives in Welcome.json; the watcher also matches event file names against
    /// category plus this suffix.
    /// </summary>
    private const string FileExtension = ".json";

    private readonly string folder;
    /// <summary>
    /// Guards the cache and each read-merge-write in Store within this instance only; other
    /// instances and processes are held off only by LockFolder.
    /// </summary>
    private readonly object sync = new();
    /// <summary>
    /// Category name to the values last read or written and the file stamp they came with.
    /// </summary>
    private readonly Dictionary<string, StoredCategory> categories = new();

    public LocalStorageSettingsRepository(string folder)
    {
        // Null or empty throws here, before any folder is touched.
        ArgumentException.ThrowIfNullOrEmpty(folder);

        // Does nothing when the folder exists; later temporary and category files are written
        // straight into it.
        Directory.CreateDirectory(folder);
        this.folder = folder;
    }

    public T Load<T>(ISettingsFactory<T> settingsFactory) where T : ISettings
    {
        // A null mode means any cached copy is used as is.
        return Load(settingsFactory, dataLoadingMode: null);
    }

    public T Load<T>(ISettingsFactory<T> settingsFactory, DataLoadingMode dataLoadingMode) where T : ISettings
    {
        // The cast to nullable selects the private overload; without it this call would bind to
        // this same method and recurse.
        return Load(settingsFactory, (DataLoadingMode?)dataLoadingMode);
    }

    public void Store<T>(T settings, ISettingsFactory<T> settingsFactory) where T : ISettings
    {
        // The double cast compiles for any T, but a T not derived from Settings throws
        // InvalidCastException here.
        Settings stored = (Settings)(object)settings;
        string category = CategoryOf(stored);

        lock (sync)
        {
            // ForceReload merges onto the file as it is now, not the cache: if another process
            // stored B=2 and A=1 was set here, the file ends with both.
            Dictionary<string, JsonElement> values = new(Read(category, DataLoadingMode.ForceReload).Values);
            // Only values set through SetProperty are written, so keys that were merely filled
            // from storage are never written back over newer ones.
            foreach ((var key, object? value) in stored.SetValues)
            {
                // Each value is serialized by its runtime type and kept under the key's name.
                values[key.Name] = JsonSerializer.SerializeToElement(value);
            }

            // Write also replaces the cached copy, so a later Load in this instance sees these
            // values.
            Write(category, values);
        }
    }

    public void LoadAndStore<T>(Action<T> action, ISettingsFactory<T> settingsFactory) where T : ISettings
    {
        // Null mode again: the action may see a cached copy.
        LoadAndStore(action, settingsFactory, dataLoadingMode: null);
    }

    public void LoadAndStore<T>(Action<T> action, ISettingsFactory<T> settingsFactory, DataLoadingMode dataLoadingMode) where T : ISettings
    {
        LoadAndStore(action, settingsFactory, (DataLoadingMode?)dataLoadingMode);
    }

    public void LoadAndStoreAtomic<T>(Action<T> action, ISettingsFactory<T> settingsFactory) where T : ISettings
    {
        using FileStream folderLock = LockFolder();
        // The lock file stays held through load, action and store; ForceReload makes the action
        // see storage rather than the cache.
        LoadAndStore(action, settingsFactory, DataLoadingMode.ForceReload);
    }

    public IDisposable SubscribeForValueChanges(string category, Action<IEnumerable<string>> changedKeyNames, SynchronizationContext? observeOnSynchronizationContext)
    {
        // Watching starts inside the constructor; disposing the handle stops it.
        return new ValueChangesSubscription(this, category, changedKeyNames, observeOnSynchronizationContext);
    }

    private T Load<T>(ISettingsFactory<T> settingsFactory, DataLoadingMode? dataLoadingMode) where T : ISettings
    {
        T settings = settingsFactory.CreateSettings();
        Settings loaded = (Settings)(object)settings;
        // Values stay raw JSON elements until GetProperty deserializes them to the property's
        // type.
        IReadOnlyDictionary<string, JsonElement> values = Read(CategoryOf(loaded), dataLoadingMode).Values;
        // Keys in the file that the settings do not declare are skipped; declared keys missing
        // from the file stay unset and read as their defaults.
        foreach (var key in loaded.DeclaredKeys)
        {
            if (values.TryGetValue(key.Name, out JsonElement value))
                loaded.Fill(key, value);
        }

        return settings;
    }

    private void LoadAndStore<T>(Action<T> action, ISettingsFactory<T> settingsFactory, DataLoadingMode? dataLoadingMode) where T : ISettings
    {
        // Between this load and the store another writer may change the file; Store rereads it and
        // writes only the keys the action set.
        T settings = Load(settingsFactory, dataLoadingMode);
        action(settings);
        Store(settings, settingsFactory);
    }

    private static string CategoryOf(Settings settings)
    {
        // An object with no declared keys throws here; every key is taken to share the first key's
        // category.
        return settings.DeclaredKeys.First().Category;
    }

    /// <summary>
    /// The cached copy when there is one and no reload is asked for; FetchOnlyNew rereads only a file
    /// that changed since it was last read.
    /// </summary>
    private StoredCategory Read(string category, DataLoadingMode? dataLoadingMode)
    {
        string path = PathOf(category);
        lock (sync)
        {
            // Null uses any cached copy, FetchOnlyNew reuses one only while the file's time and
            // length are unchanged, and ForceReload always rereads.
            if (categories.TryGetValue(category, out StoredCategory? cached) &&
                (dataLoadingMode is null || (dataLoadingMode == DataLoadingMode.FetchOnlyNew && cached.Stamp == StampOf(path))))
            {
                return cached;
            }

            // The stamp is taken before the read, so a write landing between the two makes the
            // next FetchOnlyNew see a new stamp and reread.
            FileStamp stamp = StampOf(path);
            return categories[category] = new StoredCategory(ReadFile(path), stamp);
        }
    }

    private static Dictionary<string, JsonElement> ReadFile(string path)
    {
        try
        {
            // A file holding the JSON literal null becomes an empty category; malformed JSON
            // throws to the caller.
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllBytes(path)) ?? new();
        }
        catch (FileNotFoundException)
        {
            // A missing file is an empty category, not an error.
            return new();
        }
    }

    /// <summary>
    /// Writes a temporary file and moves it over the category's file, so a reader never sees half of it.
    /// </summary>
    private void Write(string category, Dictionary<string, JsonElement> values)
    {
        string path = PathOf(category);
        // A new GUID per write keeps concurrent writers' temporary files apart, and the .tmp
        // suffix keeps the watcher from matching them.
        string temporaryPath = $"{path}.{Guid.NewGuid():N}.tmp";
        File.WriteAllBytes(temporaryPath, JsonSerializer.SerializeToUtf8Bytes(values));
        // Overwrite replaces an existing category file; without it the second store of a category
        // would throw.
        File.Move(temporaryPath, path, overwrite: true);
        // Caching with the post-move stamp keeps this instance's own write from counting as new
        // for FetchOnlyNew.
        categories[category] = new StoredCategory(values, StampOf(path));
    }

    /// <summary>
    /// An exclusive lock file, which holds between threads, repository instances and processes alike.
    /// </summary>
    private FileStream LockFolder()
    {
        string path = Path.Combine(folder, LockFileName);
        // Retries every 5 ms with no limit until the file can be opened.
        while (true)
        {
            try
            {
                // FileShare.None makes any other open of the file fail with IOException until this
                // stream is disposed.
                return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                Thread.Sleep(5);
            }
        }
    }

    private string PathOf(string category)
    {
        return Path.Combine(folder, category + FileExtension);
    }

    private static FileStamp StampOf(string path)
    {
        FileInfo file = new(path);
        // A missing file gets length -1, which no existing file has, so the file's creation always
        // changes the stamp.
        return file.Exists ? new FileStamp(file.LastWriteTimeUtc, file.Length) : new FileStamp(DateTime.MinValue, -1);
    }

    /// <summary>
    /// Record equality compares both fields, which the FetchOnlyNew check relies on.
    /// </summary>
    private sealed record FileStamp(DateTime LastWriteTimeUtc, long Length);

    private sealed record StoredCategory(IReadOnlyDictionary<string, JsonElement> Values, FileStamp Stamp);

    /// <summary>
    /// Watches the category's file and reports the keys whose values differ from the ones last seen,
    /// whichever repository or process stored them.
    /// </summary>
    private sealed class ValueChangesSubscription : IDisposable
    {
        private readonly LocalStorageSettingsRepository repository;
        private readonly string category;
        private readonly Action<IEnumerable<string>> changedKeyNames;
        private readonly SynchronizationContext? context;
        private readonly FileSystemWatcher watcher;
        /// <summary>
        /// The category's values as of the last event, the base for the next comparison.
        /// </summary>
        private IReadOnlyDictionary<string, JsonElement> lastSeen;
        /// <summary>
        /// Volatile because Notify reads it on pool or context threads after Dispose sets it.
        /// </summary>
        private volatile bool isDisposed;

        public ValueChangesSubscription(LocalStorageSettingsRepository repository, string category, Action<IEnumerable<string>> changedKeyNames, SynchronizationContext? context)
        {
            this.repository = repository;
            this.category = category;
            this.changedKeyNames = changedKeyNames;
            this.context = context;

            // The watcher covers the whole folder; OnFileEvent filters by file name, and deletions
            // are not subscribed.
            watcher = new FileSystemWatcher(repository.folder);
            watcher.Changed += OnFileEvent;
            watcher.Created += OnFileEvent;
            // Write moves a temporary file onto the category file, which can surface as a rename
            // whose new name is the category file.
            watcher.Renamed += OnFileEvent;
            // Enabling events before the first read means no change is lost in between, and the
            // lock makes an early event wait until lastSeen is set.
            lock (watcher)
            {
                watcher.EnableRaisingEvents = true;
                lastSeen = repository.Read(category, DataLoadingMode.ForceReload).Values;
            }
        }

        public void Dispose()
        {
            // Set before the watcher is disposed so callbacks already queued are dropped in
            // Notify.
            isDisposed = true;
            watcher.Dispose();
        }

        private void OnFileEvent(object sender, FileSystemEventArgs e)
        {
            if (e.Name != category + FileExtension)
                return;

            List<string> changed;
            lock (watcher)
            {
                // This ForceReload also refreshes the repository's cache for other callers.
                IReadOnlyDictionary<string, JsonElement> current = repository.Read(category, DataLoadingMode.ForceReload).Values;
                // A key present on one side only counts as changed, and DeepEquals compares JSON
                // structurally: before {A:1,B:2}, now {A:1,B:3,C:4} gives B and C.
                changed = current.Keys.Union(lastSeen.Keys)
                    .Where(name => !(current.TryGetValue(name, out JsonElement now) && lastSeen.TryGetValue(name, out JsonElement before) && JsonElement.DeepEquals(now, before)))
                    .ToList();
                lastSeen = current;
            }

            // One write can raise several events; the later ones find no difference and report
            // nothing.
            if (changed.Count == 0)
                return;

            // The callback is queued outside the lock so a slow handler never delays the next
            // comparison.
            if (context is null)
                ThreadPool.QueueUserWorkItem(_ => Notify(changed));
            else
                context.Post(_ => Notify(changed), null);
        }

        private void Notify(List<string> changed)
        {
            // Drops notifications that run after Dispose.
            if (!isDisposed)
                changedKeyNames(changed);
        }
    }
}
