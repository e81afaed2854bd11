/*
 * Gives ISettingsRepository typed access to three stored values, the ints DisplayCount and
 * WelcomeStepDisplayCount and the DateTime LastDisplayedUtc, grouped under
 * IMsiCleanupDialogSettingsImpl.CategoryName. A single static factory, which only builds the
 * private IMsiCleanupDialogSettingsImpl, is passed with the interface type into each Read, Write
 * and ReadWriteAtomic call on the repository. The Impl's static constructor fills two tables:
 * property name to a Key built from that name and the category, and stored key name back to
 * property name. SubscribeForNotifications uses the second table to filter and rename change lists
 * before the caller sees them. No defaults are registered, so unset values resolve to 0 and
 * DateTime.MinValue through GetDefaultValue.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Threading;

using QuareFen.Configuration.LocalStorageSettings;

using QuareFen.LocalStorage;


namespace MiraLor.Settings
{
    /// <summary>
    /// Provides <see cref="IMsiCleanupDialogSettingsExtensions.Read{T}(ISettingsRepository)"/> and <see cref="IMsiCleanupDialogSettingsExtensions.Write(ISettingsRepository, IMsiCleanupDialogSettings)"/> methods for <see cref="ISettingsRepository"/>.
    /// </summary>
    public static class IMsiCleanupDialogSettingsExtensions
    {
        /// <summary>
        /// Stateless; the same instance is reused by every call in this class.
        /// </summary>
        private static readonly ISettingsFactory<IMsiCleanupDialogSettings> settingsFactory = new IMsiCleanupDialogSettingsFactoryImpl();




        #region Helper Classes


        private class IMsiCleanupDialogSettingsFactoryImpl : ISettingsFactory<IMsiCleanupDialogSettings>
        {
            public IMsiCleanupDialogSettings CreateSettings()
            {
                return new IMsiCleanupDialogSettingsImpl();
            }
        }


        /// <summary>
        /// Each accessor passes its own name to GetProperty or SetProperty, and the overrides turn
        /// that name into a Key or a default.
        /// </summary>
        private class IMsiCleanupDialogSettingsImpl : QuareFen.Configuration.LocalStorageSettings.Settings, IMsiCleanupDialogSettings
        {
            /// <summary>
            /// Initialized before the static constructor runs, so CreateNewKey stamps this category
            /// on all three Keys. The subscription reads it again on each call, so reassigning it
            /// would leave the Keys and the subscription on different categories.
            /// </summary>
            public static string CategoryName = "IMsiCleanupDialogSettings";

            /// <summary>
            /// Empty, so GetDefaultValue always returns default(T) here.
            /// </summary>
            static readonly Dictionary<string, object> defaultValues = new Dictionary<string, object>();

            /// <summary>
            /// Written only in the static constructor; after that both tables are only read.
            /// </summary>
            static Dictionary<string, Key> propertyNameToKey = null;

            static Dictionary<string, string> keyNameToPropertyName = null;


            private static Key CreateNewKey(string name)
            {
                return new Key(name, CategoryName);
            }


            static IMsiCleanupDialogSettingsImpl()
            {
                // Key names and property names are identical, so each entry maps a name to itself.
                // Adding a property means adding its name to both tables, or GetKey or the
                // notification filter will not find it.
                keyNameToPropertyName = new Dictionary<string, string>()
                {
                    { "DisplayCount", "DisplayCount" },
                    { "LastDisplayedUtc", "LastDisplayedUtc" },
                    { "WelcomeStepDisplayCount", "WelcomeStepDisplayCount" },
                };

                propertyNameToKey = new Dictionary<string, Key>() {
					{ "DisplayCount", CreateNewKey("DisplayCount") },
					{ "LastDisplayedUtc", CreateNewKey("LastDisplayedUtc") },
					{ "WelcomeStepDisplayCount", CreateNewKey("WelcomeStepDisplayCount") },
				};
            }


            public int DisplayCount
            {
                get
                {
                    // The string must equal a key of propertyNameToKey exactly, because GetKey
                    // uses the indexer and throws KeyNotFoundException otherwise.
                    return GetProperty<int>("DisplayCount");
                }
                set
                {
                    SetProperty<int>(value, "DisplayCount");
                }
            }

            public System.DateTime LastDisplayedUtc
            {
                get
                {
                    // Unset, this reads DateTime.MinValue, which is default(DateTime).
                    return GetProperty<System.DateTime>("LastDisplayedUtc");
                }
                set
                {
                    SetProperty<System.DateTime>(value, "LastDisplayedUtc");
                }
            }

            public int WelcomeStepDisplayCount
            {
                get
                {
                    // Kept apart from DisplayCount under its own Key, so each count is stored and
                    // read on its own.
                    return GetProperty<int>("WelcomeStepDisplayCount");
                }
                set
                {
                    SetProperty<int>(value, "WelcomeStepDisplayCount");
                }
            }


            protected override T GetDefaultValue<T>(string propertyName)
            {
                object result;
                // The cast unboxes, so any default stored for the int counters would have to be
                // boxed as int, not long, to avoid InvalidCastException.
                if (defaultValues.TryGetValue(propertyName, out result))
                {
                    return (T)result;
                }

                return default(T);
            }


            protected override IReadOnlyCollection<Key> GetKeys()
            {
                // Returns the live value view of propertyNameToKey, which holds three Keys.
                return propertyNameToKey.Values;
            }


            public static bool DeclaresKey(string keyName)
            {
                // Case-sensitive ordinal lookup through the dictionary's default comparer.
                return keyNameToPropertyName.ContainsKey(keyName);
            }


            public static string GetPropertyName(string keyName)
            {
                // Throws KeyNotFoundException for an undeclared key, so callers check DeclaresKey
                // first.
                return keyNameToPropertyName[keyName];
            }


            protected override Key GetKey(string propertyName)
            {
                return propertyNameToKey[propertyName];
            }
        }


        #endregion




        /// <summary>
        /// The as-cast needs the class constraint and turns a result that is not a T into null.
        /// </summary>
        public static T Read<T>(this ISettingsRepository repository)
            where T : class, IMsiCleanupDialogSettings
        {
            return repository.Load<IMsiCleanupDialogSettings>(settingsFactory) as T;
        }


        public static T Read<T>(this ISettingsRepository repository, DataLoadingMode dataLoadingMode)
            where T : class, IMsiCleanupDialogSettings
        {
            return repository.Load<IMsiCleanupDialogSettings>(settingsFactory, dataLoadingMode) as T;
        }


        /// <summary>
        /// Only changes under CategoryName reach the filter, and the action runs on
        /// observeOnSynchronizationContext when one is passed.
        /// </summary>
        public static IDisposable SubscribeForNotifications<T>(this ISettingsRepository repository, Action<IEnumerable<string>> action, SynchronizationContext observeOnSynchronizationContext = null)
            where T : class, IMsiCleanupDialogSettings
        {

            return repository.SubscribeForValueChanges(IMsiCleanupDialogSettingsImpl.CategoryName, (IEnumerable<string> changedKeyNames) =>
            {
                // Unknown names are removed before GetPropertyName can throw, and repeats are
                // kept. Example: ["DisplayCount", "Foo", "DisplayCount"] becomes ["DisplayCount",
                // "DisplayCount"].
                List<string> changedPropertyNames = changedKeyNames.Where(IMsiCleanupDialogSettingsImpl.DeclaresKey).Select(IMsiCleanupDialogSettingsImpl.GetPropertyName).ToList();
                // An input of only foreign names, or an empty one, produces no callback.
                if (changedPropertyNames.Count > 0)
                {
                    action.Invoke(changedPropertyNames);
                }
            }, observeOnSynchronizationContext);
        }


        /// <summary>
        /// Forwards the given instance and the factory to Store.
        /// </summary>
        public static void Write(this ISettingsRepository repository, IMsiCleanupDialogSettings settings)
        {
            repository.Store<IMsiCleanupDialogSettings>(settings, settingsFactory);
        }


        public static void Write(this ISettingsRepository repository, Action<IMsiCleanupDialogSettings> action, DataLoadingMode dataLoadingMode)
        {
            // Same as Write(action), with dataLoadingMode also passed to LoadAndStore.
            repository.LoadAndStore<IMsiCleanupDialogSettings>(action, settingsFactory, dataLoadingMode);
        }


        public static void Write(this ISettingsRepository repository, Action<IMsiCleanupDialogSettings> action)
        {
            repository.LoadAndStore<IMsiCleanupDialogSettings>(action, settingsFactory);
        }


        /// <summary>
        /// Passes the action and the factory to LoadAndStoreAtomic instead of LoadAndStore.
        /// </summary>
        public static void ReadWriteAtomic(this ISettingsRepository repository, Action<IMsiCleanupDialogSettings> action)
        {
            repository.LoadAndStoreAtomic<IMsiCleanupDialogSettings>(action, settingsFactory);
        }
    }
}
