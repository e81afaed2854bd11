/*
 * Gives ISettingsRepository typed access to two stored values, the int TipNumber and the DateTime
 * LastTimeDisplayed, grouped under ITipOfTheDayDialogSettingsImpl.CategoryName. One static
 * factory, which only builds the private ITipOfTheDayDialogSettingsImpl, travels with the
 * interface type into each Read, Write and ReadWriteAtomic call on the repository. The Impl's
 * static constructor builds a table from property name to a Key carrying that name and the
 * category, plus a reverse table from key name to property name. SubscribeForNotifications uses
 * the reverse table to report changes by property name. No defaults are registered, so
 * GetDefaultValue yields 0 for TipNumber and DateTime.MinValue for LastTimeDisplayed.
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
    /// Provides <see cref="ITipOfTheDayDialogSettingsExtensions.Read{T}(ISettingsRepository)"/> and <see cref="ITipOfTheDayDialogSettingsExtensions.Write(ISettingsRepository, ITipOfTheDayDialogSettings)"/> methods for <see cref="ISettingsRepository"/>.
    /// </summary>
    public static class ITipOfTheDayDialogSettingsExtensions
    {
        /// <summary>
        /// Stateless, so one instance serves all calls.
        /// </summary>
        private static readonly ISettingsFactory<ITipOfTheDayDialogSettings> settingsFactory = new ITipOfTheDayDialogSettingsFactoryImpl();




        #region Helper Classes


        private class ITipOfTheDayDialogSettingsFactoryImpl : ISettingsFactory<ITipOfTheDayDialogSettings>
        {
            public ITipOfTheDayDialogSettings CreateSettings()
            {
                return new ITipOfTheDayDialogSettingsImpl();
            }
        }


        /// <summary>
        /// Accessors pass their own property name, and the overrides resolve it to a Key or a
        /// default value.
        /// </summary>
        private class ITipOfTheDayDialogSettingsImpl : QuareFen.Configuration.LocalStorageSettings.Settings, ITipOfTheDayDialogSettings
        {
            /// <summary>
            /// Initialized before the static constructor body runs, so both Keys carry it. The
            /// subscription reads the field again each time, so the two agree only while it holds
            /// this value.
            /// </summary>
            public static string CategoryName = "ITipOfTheDayDialogSettings";

            /// <summary>
            /// Empty, so default(T) is returned for every property.
            /// </summary>
            static readonly Dictionary<string, object> defaultValues = new Dictionary<string, object>();

            static Dictionary<string, Key> propertyNameToKey = null;

            static Dictionary<string, string> keyNameToPropertyName = null;


            private static Key CreateNewKey(string name)
            {
                return new Key(name, CategoryName);
            }


            static ITipOfTheDayDialogSettingsImpl()
            {
                // Each name maps to itself because key and property names are the same here. Both
                // tables have to list the same names for GetKey and the notification filter to
                // agree.
                keyNameToPropertyName = new Dictionary<string, string>()
                {
                    { "TipNumber", "TipNumber" },
                    { "LastTimeDisplayed", "LastTimeDisplayed" },
                };

                propertyNameToKey = new Dictionary<string, Key>() {
					{ "TipNumber", CreateNewKey("TipNumber") },
					{ "LastTimeDisplayed", CreateNewKey("LastTimeDisplayed") },
				};
            }


            public int TipNumber
            {
                get
                {
                    // Must match the entry in propertyNameToKey exactly; GetKey's indexer throws
                    // KeyNotFoundException on any other string.
                    return GetProperty<int>("TipNumber");
                }
                set
                {
                    SetProperty<int>(value, "TipNumber");
                }
            }

            public System.DateTime LastTimeDisplayed
            {
                get
                {
                    // Reads DateTime.MinValue when unset, because no default is registered for it.
                    return GetProperty<System.DateTime>("LastTimeDisplayed");
                }
                set
                {
                    SetProperty<System.DateTime>(value, "LastTimeDisplayed");
                }
            }


            protected override T GetDefaultValue<T>(string propertyName)
            {
                object result;
                if (defaultValues.TryGetValue(propertyName, out result))
                {
                    // Unboxing cast: a default added for TipNumber would have to be boxed as int,
                    // or this throws InvalidCastException.
                    return (T)result;
                }

                return default(T);
            }


            protected override IReadOnlyCollection<Key> GetKeys()
            {
                // Returns the dictionary's value view; here it holds the two Keys.
                return propertyNameToKey.Values;
            }


            public static bool DeclaresKey(string keyName)
            {
                // Case-sensitive: "tipnumber" is not declared.
                return keyNameToPropertyName.ContainsKey(keyName);
            }


            public static string GetPropertyName(string keyName)
            {
                // Throws KeyNotFoundException for any name DeclaresKey rejects.
                return keyNameToPropertyName[keyName];
            }


            protected override Key GetKey(string propertyName)
            {
                return propertyNameToKey[propertyName];
            }
        }


        #endregion




        /// <summary>
        /// The class constraint allows the as-cast, which returns null if the loaded object is not
        /// a T.
        /// </summary>
        public static T Read<T>(this ISettingsRepository repository)
            where T : class, ITipOfTheDayDialogSettings
        {
            return repository.Load<ITipOfTheDayDialogSettings>(settingsFactory) as T;
        }


        public static T Read<T>(this ISettingsRepository repository, DataLoadingMode dataLoadingMode)
            where T : class, ITipOfTheDayDialogSettings
        {
            return repository.Load<ITipOfTheDayDialogSettings>(settingsFactory, dataLoadingMode) as T;
        }


        /// <summary>
        /// Only changes reported for CategoryName reach the filter below.
        /// </summary>
        public static IDisposable SubscribeForNotifications<T>(this ISettingsRepository repository, Action<IEnumerable<string>> action, SynchronizationContext observeOnSynchronizationContext = null)
            where T : class, ITipOfTheDayDialogSettings
        {

            return repository.SubscribeForValueChanges(ITipOfTheDayDialogSettingsImpl.CategoryName, (IEnumerable<string> changedKeyNames) =>
            {
                // Unknown names are dropped before mapping, since GetPropertyName would throw on
                // them. Example: ["LastTimeDisplayed", "X", "TipNumber"] becomes
                // ["LastTimeDisplayed", "TipNumber"].
                List<string> changedPropertyNames = changedKeyNames.Where(ITipOfTheDayDialogSettingsImpl.DeclaresKey).Select(ITipOfTheDayDialogSettingsImpl.GetPropertyName).ToList();
                // For ["X"] alone, or an empty list, the action is not invoked.
                if (changedPropertyNames.Count > 0)
                {
                    action.Invoke(changedPropertyNames);
                }
            }, observeOnSynchronizationContext);
        }


        /// <summary>
        /// Passes the given instance together with the factory to Store.
        /// </summary>
        public static void Write(this ISettingsRepository repository, ITipOfTheDayDialogSettings settings)
        {
            repository.Store<ITipOfTheDayDialogSettings>(settings, settingsFactory);
        }


        public static void Write(this ISettingsRepository repository, Action<ITipOfTheDayDialogSettings> action, DataLoadingMode dataLoadingMode)
        {
            // Same as Write(action), with dataLoadingMode also forwarded to LoadAndStore.
            repository.LoadAndStore<ITipOfTheDayDialogSettings>(action, settingsFactory, dataLoadingMode);
        }


        public static void Write(this ISettingsRepository repository, Action<ITipOfTheDayDialogSettings> action)
        {
            repository.LoadAndStore<ITipOfTheDayDialogSettings>(action, settingsFactory);
        }


        /// <summary>
        /// Sends the action and the factory to LoadAndStoreAtomic rather than LoadAndStore.
        /// </summary>
        public static void ReadWriteAtomic(this ISettingsRepository repository, Action<ITipOfTheDayDialogSettings> action)
        {
            repository.LoadAndStoreAtomic<ITipOfTheDayDialogSettings>(action, settingsFactory);
        }
    }
}
