/*
 * Binds ITrialAvailabilitiesSettings to local-storage settings. Each read and write extension
 * passes one shared factory to the repository, the factory creates the private settings class, and
 * that class maps its three properties to storage keys in a category named after the interface.
 * Change notifications arrive as key names, which are filtered to the keys declared here and
 * turned into property names before the caller's action runs.
 */
using QuareFen.Configuration.LocalStorageSettings;
using QuareFen.LocalStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MiraLor.Settings;

public static class ITrialAvailabilitiesSettingsExtensions
{
    #region Methods
    public static T Read<T>(this ISettingsRepository repository) where T : class, ITrialAvailabilitiesSettings
    {
        // The loaded object is cast with as, so the result is null rather than an exception when
        // it is not a T.
        return repository.Load(settingsFactory) as T;
    }

    public static T Read<T>(this ISettingsRepository repository, DataLoadingMode dataLoadingMode) where T : class, ITrialAvailabilitiesSettings
    {
        return repository.Load(settingsFactory, dataLoadingMode) as T;
    }

    public static IDisposable SubscribeForNotifications<T>(this ISettingsRepository repository, Action<IEnumerable<string>> action, SynchronizationContext observeOnSynchronizationContext = null) where T : class, ITrialAvailabilitiesSettings
    {
        return repository.SubscribeForValueChanges(ITrialAvailabilitiesSettingsImpl.CategoryName, changedKeyNames =>
        {
            // Example: if the changed keys are Id and a key not declared here, the action receives
            // just [Id]; if no declared key changed, the action is not called at all.
            var changedPropertyNames = changedKeyNames.Where(ITrialAvailabilitiesSettingsImpl.DeclaresKey).Select(ITrialAvailabilitiesSettingsImpl.GetPropertyName).ToList();
            if (changedPropertyNames.Count > 0)
            {
                action(changedPropertyNames);
            }
        }, observeOnSynchronizationContext);
    }

    public static void Write(this ISettingsRepository repository, ITrialAvailabilitiesSettings settings)
    {
        repository.Store(settings, settingsFactory);
    }

    public static void Write(this ISettingsRepository repository, Action<ITrialAvailabilitiesSettings> action, DataLoadingMode dataLoadingMode)
    {
        repository.LoadAndStore(action, settingsFactory, dataLoadingMode);
    }

    public static void Write(this ISettingsRepository repository, Action<ITrialAvailabilitiesSettings> action)
    {
        repository.LoadAndStore(action, settingsFactory);
    }

    public static void ReadWriteAtomic(this ISettingsRepository repository, Action<ITrialAvailabilitiesSettings> action)
    {
        repository.LoadAndStoreAtomic(action, settingsFactory);
    }
    #endregion

    #region
    /// <summary>
    /// Creates a new, empty settings object each time the repository asks for one.
    /// </summary>
    private class ITrialAvailabilitiesSettingsFactoryImpl : ISettingsFactory<ITrialAvailabilitiesSettings>
    {
        #region ISettingsFactory Implementation
        public ITrialAvailabilitiesSettings CreateSettings()
        {
            return new ITrialAvailabilitiesSettingsImpl();
        }
        #endregion
    }

    private class ITrialAvailabilitiesSettingsImpl : QuareFen.Configuration.LocalStorageSettings.Settings, ITrialAvailabilitiesSettings
    {
        #region Static Fields
        /// <summary>
        /// Derived from the interface's type name, so renaming the interface moves every key and
        /// the notification filter to a new category.
        /// </summary>
        public static string CategoryName = typeof(ITrialAvailabilitiesSettings).Name;

        /// <summary>
        /// Holds no entries, so GetDefaultValue falls through to default(T) for every property.
        /// </summary>
        private static Dictionary<string, object> defaultValues = new Dictionary<string, object>();
        private static Dictionary<string, Key> propertyNameToKey;
        private static Dictionary<string, string> keyNameToPropertyName;
        #endregion

        #region Private Methods
        private static Key CreateNewKey(string name)
        {
            return new Key(name, CategoryName);
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Both maps must list the same properties: propertyNameToKey drives GetKey and GetKeys,
        /// and keyNameToPropertyName drives the notification filter; here key names equal property
        /// names.
        /// </summary>
        static ITrialAvailabilitiesSettingsImpl()
        {
            keyNameToPropertyName = new Dictionary<string, string>();
            keyNameToPropertyName = new Dictionary<string, string>
            {
                { "Id", nameof(Id) },
                { "LastRefreshUtc", nameof(LastRefreshUtc) },
                { "InAppsTrialAvailabilities", nameof(InAppsTrialAvailabilities) }
            };
            propertyNameToKey = new Dictionary<string, Key> {
                { nameof(Id), CreateNewKey("Id") },
                { nameof(LastRefreshUtc), CreateNewKey("LastRefreshUtc") },
                { nameof(InAppsTrialAvailabilities), CreateNewKey("InAppsTrialAvailabilities") }
            };
        }
        #endregion

        #region ITrialAvailabilitiesSettings Implementation
        public string Id
        {
            get => GetProperty<string>(nameof(Id));
            set => SetProperty(value, nameof(Id));
        }
        public System.DateTime LastRefreshUtc
        {
            get => GetProperty<System.DateTime>(nameof(LastRefreshUtc));
            set => SetProperty(value, nameof(LastRefreshUtc));
        }
        public string InAppsTrialAvailabilities
        {
            get => GetProperty<string>(nameof(InAppsTrialAvailabilities));
            set => SetProperty(value, nameof(InAppsTrialAvailabilities));
        }
        #endregion

        #region Overriden methods
        /// <summary>
        /// Example: with no stored default, Id resolves to null and LastRefreshUtc to
        /// DateTime.MinValue.
        /// </summary>
        protected override T GetDefaultValue<T>(string propertyName)
        {
            if (defaultValues.TryGetValue(propertyName, out var value))
            {
                return (T)value;
            }

            return default(T);
        }

        /// <summary>
        /// Returns every declared key of the category, three here.
        /// </summary>
        protected override IReadOnlyCollection<Key> GetKeys()
        {
            return propertyNameToKey.Values;
        }
        #endregion

        #region Public Methods
        public static bool DeclaresKey(string keyName)
        {
            return keyNameToPropertyName.ContainsKey(keyName);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an undeclared key, so callers check DeclaresKey first,
        /// as the notification filter does.
        /// </summary>
        public static string GetPropertyName(string keyName)
        {
            return keyNameToPropertyName[keyName];
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// An unknown property name throws KeyNotFoundException, so each property's nameof argument
        /// needs an entry in propertyNameToKey.
        /// </summary>
        protected override Key GetKey(string propertyName)
        {
            return propertyNameToKey[propertyName];
        }
        #endregion
    }
    #endregion

    #region
    /// <summary>
    /// Provides a settings factory implementation.
    /// </summary>
    private static ISettingsFactory<ITrialAvailabilitiesSettings> settingsFactory = new ITrialAvailabilitiesSettingsFactoryImpl();
    #endregion
}
