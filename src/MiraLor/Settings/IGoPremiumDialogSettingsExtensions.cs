/*
 * Gives ISettingsRepository typed access to two stored values, the DateTime LastTimeDisplay and
 * the int CountOfViews, grouped under IGoPremiumDialogSettingsImpl.CategoryName. One static
 * factory, which only constructs the private IGoPremiumDialogSettingsImpl, goes with the interface
 * type into each Read, Write and ReadWriteAtomic call on the repository. The Impl keeps two static
 * tables: one from property name to a Key made of that name and the category, and one from stored
 * key name back to property name. SubscribeForNotifications uses the second table to turn raw
 * change lists into property names. No defaults are registered, so GetDefaultValue answers
 * DateTime.MinValue and 0.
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
    /// Provides <see cref="IGoPremiumDialogSettingsExtensions.Read{T}(ISettingsRepository)"/> and <see cref="IGoPremiumDialogSettingsExtensions.Write(ISettingsRepository, IGoPremiumDialogSettings)"/> methods for <see cref="ISettingsRepository"/>.
    /// </summary>
    public static class IGoPremiumDialogSettingsExtensions
    {
        /// <summary>
        /// Holds no state, so one shared instance serves every overload below.
        /// </summary>
        private static readonly ISettingsFactory<IGoPremiumDialogSettings> settingsFactory = new IGoPremiumDialogSettingsFactoryImpl();




        #region Helper Classes


        private class IGoPremiumDialogSettingsFactoryImpl : ISettingsFactory<IGoPremiumDialogSettings>
        {
            public IGoPremiumDialogSettings CreateSettings()
            {
                return new IGoPremiumDialogSettingsImpl();
            }
        }


        /// <summary>
        /// Connects the interface's two properties to the base Settings class. Accessors pass a
        /// property name, and GetKey, GetKeys and GetDefaultValue resolve that name.
        /// </summary>
        private class IGoPremiumDialogSettingsImpl : QuareFen.Configuration.LocalStorageSettings.Settings, IGoPremiumDialogSettings
        {
            /// <summary>
            /// Set by its initializer before the static constructor calls CreateNewKey, so both
            /// Keys carry this category. The subscription reads it at call time, so the Keys and
            /// the subscription agree only while it keeps this value.
            /// </summary>
            public static string CategoryName = "IGoPremiumDialogSettings";

            /// <summary>
            /// Empty, so every lookup falls through to default(T).
            /// </summary>
            static readonly Dictionary<string, object> defaultValues = new Dictionary<string, object>();

            static Dictionary<string, Key> propertyNameToKey = null;

            static Dictionary<string, string> keyNameToPropertyName = null;


            private static Key CreateNewKey(string name)
            {
                return new Key(name, CategoryName);
            }


            static IGoPremiumDialogSettingsImpl()
            {
                // Both tables must list the same names; a name missing from propertyNameToKey
                // makes GetKey throw, and one missing here is dropped from notifications.
                keyNameToPropertyName = new Dictionary<string, string>()
                {
                    { "LastTimeDisplay", "LastTimeDisplay" },
                    { "CountOfViews", "CountOfViews" },
                };

                propertyNameToKey = new Dictionary<string, Key>() {
					{ "LastTimeDisplay", CreateNewKey("LastTimeDisplay") },
					{ "CountOfViews", CreateNewKey("CountOfViews") },
				};
            }


            public System.DateTime LastTimeDisplay
            {
                get
                {
                    // The literal must be a key of propertyNameToKey, since GetKey resolves names
                    // by indexer.
                    return GetProperty<System.DateTime>("LastTimeDisplay");
                }
                set
                {
                    SetProperty<System.DateTime>(value, "LastTimeDisplay");
                }
            }

            public int CountOfViews
            {
                get
                {
                    // Unset, this reads 0, the default(int) that GetDefaultValue returns.
                    return GetProperty<int>("CountOfViews");
                }
                set
                {
                    SetProperty<int>(value, "CountOfViews");
                }
            }


            protected override T GetDefaultValue<T>(string propertyName)
            {
                object result;
                if (defaultValues.TryGetValue(propertyName, out result))
                {
                    // This cast unboxes, so a default stored here would have to be boxed as the
                    // exact property type, for example an int for CountOfViews.
                    return (T)result;
                }

                return default(T);
            }


            protected override IReadOnlyCollection<Key> GetKeys()
            {
                // Returns the dictionary's value view, which implements IReadOnlyCollection<Key>;
                // it holds the two Keys in this class.
                return propertyNameToKey.Values;
            }


            public static bool DeclaresKey(string keyName)
            {
                // Exact, case-sensitive match: "countofviews" is not declared.
                return keyNameToPropertyName.ContainsKey(keyName);
            }


            public static string GetPropertyName(string keyName)
            {
                // Throws KeyNotFoundException for a name DeclaresKey would reject.
                return keyNameToPropertyName[keyName];
            }


            protected override Key GetKey(string propertyName)
            {
                return propertyNameToKey[propertyName];
            }
        }


        #endregion




        /// <summary>
        /// If the object Load returns is not a T, the as-cast yields null rather than throwing; the
        /// class constraint is needed for that cast.
        /// </summary>
        public static T Read<T>(this ISettingsRepository repository)
            where T : class, IGoPremiumDialogSettings
        {
            return repository.Load<IGoPremiumDialogSettings>(settingsFactory) as T;
        }


        public static T Read<T>(this ISettingsRepository repository, DataLoadingMode dataLoadingMode)
            where T : class, IGoPremiumDialogSettings
        {
            return repository.Load<IGoPremiumDialogSettings>(settingsFactory, dataLoadingMode) as T;
        }


        /// <summary>
        /// Subscribes by CategoryName and passes observeOnSynchronizationContext straight through,
        /// null by default.
        /// </summary>
        public static IDisposable SubscribeForNotifications<T>(this ISettingsRepository repository, Action<IEnumerable<string>> action, SynchronizationContext observeOnSynchronizationContext = null)
            where T : class, IGoPremiumDialogSettings
        {

            return repository.SubscribeForValueChanges(IGoPremiumDialogSettingsImpl.CategoryName, (IEnumerable<string> changedKeyNames) =>
            {
                // Filtering before mapping keeps GetPropertyName away from foreign names. Example:
                // ["CountOfViews", "Other", "LastTimeDisplay"] yields ["CountOfViews",
                // "LastTimeDisplay"], in the original order.
                List<string> changedPropertyNames = changedKeyNames.Where(IGoPremiumDialogSettingsImpl.DeclaresKey).Select(IGoPremiumDialogSettingsImpl.GetPropertyName).ToList();
                // When nothing declared changed, for example ["Other"], the action is never
                // called.
                if (changedPropertyNames.Count > 0)
                {
                    action.Invoke(changedPropertyNames);
                }
            }, observeOnSynchronizationContext);
        }


        /// <summary>
        /// Passes the caller's instance together with the factory to Store.
        /// </summary>
        public static void Write(this ISettingsRepository repository, IGoPremiumDialogSettings settings)
        {
            repository.Store<IGoPremiumDialogSettings>(settings, settingsFactory);
        }


        /// <summary>
        /// Same as Write(action), with dataLoadingMode also forwarded to LoadAndStore.
        /// </summary>
        public static void Write(this ISettingsRepository repository, Action<IGoPremiumDialogSettings> action, DataLoadingMode dataLoadingMode)
        {
            repository.LoadAndStore<IGoPremiumDialogSettings>(action, settingsFactory, dataLoadingMode);
        }


        public static void Write(this ISettingsRepository repository, Action<IGoPremiumDialogSettings> action)
        {
            repository.LoadAndStore<IGoPremiumDialogSettings>(action, settingsFactory);
        }


        /// <summary>
        /// Routes the action and the factory to LoadAndStoreAtomic rather than LoadAndStore.
        /// </summary>
        public static void ReadWriteAtomic(this ISettingsRepository repository, Action<IGoPremiumDialogSettings> action)
        {
            repository.LoadAndStoreAtomic<IGoPremiumDialogSettings>(action, settingsFactory);
        }
    }
}
