namespace QuareFen.Configuration.LocalStorageSettings;

/// <summary>
/// Keeps settings in local storage by category and key.
/// </summary>
public interface ISettingsRepository
{
    /// <summary>
    /// Fills new settings from the repository's copy of their category, read from storage on first use.
    /// </summary>
    T Load<T>(ISettingsFactory<T> settingsFactory) where T : ISettings;

    T Load<T>(ISettingsFactory<T> settingsFactory, DataLoadingMode dataLoadingMode) where T : ISettings;

    /// <summary>
    /// Writes only the values set on the settings onto their category as storage holds it now, so every
    /// other key keeps what any repository or process stored last.
    /// </summary>
    void Store<T>(T settings, ISettingsFactory<T> settingsFactory) where T : ISettings;

    void LoadAndStore<T>(Action<T> action, ISettingsFactory<T> settingsFactory) where T : ISettings;

    void LoadAndStore<T>(Action<T> action, ISettingsFactory<T> settingsFactory, DataLoadingMode dataLoadingMode) where T : ISettings;

    /// <summary>
    /// Loads fresh from storage, runs the action and stores, under a lock that also holds between processes.
    /// </summary>
    void LoadAndStoreAtomic<T>(Action<T> action, ISettingsFactory<T> settingsFactory) where T : ISettings;

    /// <summary>
    /// Calls the action with the names of the category's keys whose stored values changed, on the given
    /// context or on a thread-pool thread. Dispose the returned handle to stop.
    /// </summary>
    IDisposable SubscribeForValueChanges(string category, Action<IEnumerable<string>> changedKeyNames, SynchronizationContext? observeOnSynchronizationContext);
}
