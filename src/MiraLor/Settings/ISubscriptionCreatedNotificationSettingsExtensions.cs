/*
 * Gives ISettingsRepository typed access to one stored long, SubscriptionId, grouped under
 * ISubscriptionCreatedNotificationSettingsImpl.CategoryName. Each Read, Write and ReadWriteAtomic
 * call passes the interface type and a shared factory to the repository, and that factory only
 * builds the private ISubscriptionCreatedNotificationSettingsImpl. The Impl's static tables map
 * the property name to a Key made from the name and the category, and map stored key names back
 * for change notifications. It registers one default, -1L, which GetDefaultValue returns in place
 * of default(long).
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
    /// Provides <see cref="ISubscriptionCreatedNotificationSettingsExtensions.Read{T}(ISettingsRepository)"/> and <see cref="ISubscriptionCreatedNotificationSettingsExtensions.Write(ISettingsRepository, ISubscriptionCreatedNotificationSettings)"/> methods for <see cref="ISettingsRepository"/>.
    /// </summary>
    public static class ISubscriptionCreatedNotificationSettingsExtensions
    {
        /// <summary>
        /// Holds no state; one instance is shared by every overload.
        /// </summary>
        private static readonly ISettingsFactory<ISubscriptionCreatedNotificationSettings> settingsFactory = new ISubscriptionCreatedNotificationSettingsFactoryImpl();




        #region Helper Classes


        private class ISubscriptionCreatedNotificationSettingsFactoryImpl : ISettingsFactory<ISubscriptionCreatedNotificationSettings>
        {
            public ISubscriptionCreatedNotificationSettings CreateSettings()
            {
                return new ISubscriptionCreatedNotificationSettingsImpl();
            }
        }


        /// <summary>
        /// The SubscriptionId accessors pass their name to the base GetProperty and SetProperty,
        /// and GetKey, GetKeys and GetDefaultValue answer for that name.
        /// </summary>
        private class ISubscriptionCreatedNotificationSettingsImpl : QuareFen.Configuration.LocalStorageSettings.Settings, ISubscriptionCreatedNotificationSettings
        {
            /// <summary>
            /// Set by its initializer before the static constructor builds the Key, so the Key
            /// carries this category. SubscribeForNotifications reads it at call time, so a later
            /// assignment would split the two.
            /// </summary>
            public static string CategoryName = "ISubscriptionCreatedNotificationSettings";

            /// <summary>
            /// -1L is boxed as long, so the unboxing cast in GetDefaultValue succeeds for T = long,
            /// the type the accessors use. A plain -1 would box as int, and casting it to long
            /// would throw InvalidCastException.
            /// </summary>
            static readonly Dictionary<string, object> defaultValues = new Dictionary<string, object>()
            {
                { "SubscriptionId", -1L },
            };

            /// <summary>
            /// Filled in the static constructor and only read afterwards.
            /// </summary>
            static Dictionary<string, Key> propertyNameToKey = null;

            static Dictionary<string, string> keyNameToPropertyName = null;


            private static Key CreateNewKey(string name)
            {
                return new Key(name, CategoryName);
            }


            static ISubscriptionCreatedNotificationSettingsImpl()
            {
                // The key name equals the property name, so the entry maps the name to itself; a
                // renamed property needs both tables changed together.
                keyNameToPropertyName = new Dictionary<string, string>()
                {
                    { "SubscriptionId", "SubscriptionId" },
                };

                propertyNameToKey = new Dictionary<string, Key>() {
					{ "SubscriptionId", CreateNewKey("SubscriptionId") },
				};
            }


            /// <summary>
            /// Reads -1, the default in defaultValues, when nothing was stored: no subscription is
            /// waiting.
            /// </summary>
            public long SubscriptionId
            {
                get
                {
                    // This literal must match the entries in propertyNameToKey and defaultValues;
                    // with another spelling, GetKey throws and the -1 default is not found.
                    return GetProperty<long>("SubscriptionId");
                }
                set
                {
                    SetProperty<long>(value, "SubscriptionId");
                }
            }


            protected override T GetDefaultValue<T>(string propertyName)
            {
                object result;
                // Finds "SubscriptionId" and returns -1L unboxed; any other name falls through.
                if (defaultValues.TryGetValue(propertyName, out result))
                {
                    return (T)result;
                }

                // Only reached for names without a registered default, and then yields default(T).
                return default(T);
            }


            protected override IReadOnlyCollection<Key> GetKeys()
            {
                // Returns the dictionary's value view, which implements IReadOnlyCollection<Key>;
                // it holds one Key.
                return propertyNameToKey.Values;
            }


            public static bool DeclaresKey(string keyName)
            {
                // Exact, case-sensitive match against the single declared name.
                return keyNameToPropertyName.ContainsKey(keyName);
            }


            public static string GetPropertyName(string keyName)
            {
                // Throws KeyNotFoundException for an undeclared key name, so the filter calls
                // DeclaresKey first.
                return keyNameToPropertyName[keyName];
            }


            protected override Key GetKey(string propertyName)
            {
                return propertyNameToKey[propertyName];
            }
        }


        #endregion




        /// <summary>
        /// A loaded object that is not a T becomes null through the as-cast; the class constraint
        /// is needed for that cast.
        /// </summary>
        public static T Read<T>(this ISettingsRepository repository)
            where T : class, ISubscriptionCreatedNotificationSettings
        {
            return repository.Load<ISubscriptionCreatedNotificationSettings>(settingsFactory) as T;
        }


        public static T Read<T>(this ISettingsRepository repository, DataLoadingMode dataLoadingMode)
            where T : class, ISubscriptionCreatedNotificationSettings
        {
            return repository.Load<ISubscriptionCreatedNotificationSettings>(settingsFactory, dataLoadingMode) as T;
        }


        /// <summary>
        /// Subscribes by CategoryName and passes observeOnSynchronizationContext straight to the
        /// repository, null unless given.
        /// </summary>
        public static IDisposable SubscribeForNotifications<T>(this ISettingsRepository repository, Action<IEnumerable<string>> action, SynchronizationContext observeOnSynchronizationContext = null)
            where T : class, ISubscriptionCreatedNotificationSettings
        {

            return repository.SubscribeForValueChanges(ISubscriptionCreatedNotificationSettingsImpl.CategoryName, (IEnumerable<string> changedKeyNames) =>
            {
                // Where runs before Select so that GetPropertyName never sees a foreign name.
                // Example: ["SubscriptionId", "Other"] gives ["SubscriptionId"].
                List<string> changedPropertyNames = changedKeyNames.Where(ISubscriptionCreatedNotificationSettingsImpl.DeclaresKey).Select(ISubscriptionCreatedNotificationSettingsImpl.GetPropertyName).ToList();
                // For ["Other"] alone, or an empty list, the action is skipped.
                if (changedPropertyNames.Count > 0)
                {
                    action.Invoke(changedPropertyNames);
                }
            }, observeOnSynchronizationContext);
        }


        /// <summary>
        /// Passes the caller's instance and the factory to Store.
        /// </summary>
        public static void Write(this ISettingsRepository repository, ISubscriptionCreatedNotificationSettings settings)
        {
            repository.Store<ISubscriptionCreatedNotificationSettings>(settings, settingsFactory);
        }


        public static void Write(this ISettingsRepository repository, Action<ISubscriptionCreatedNotificationSettings> action, DataLoadingMode dataLoadingMode)
        {
            // Same as Write(action), with dataLoadingMode also passed to LoadAndStore.
            repository.LoadAndStore<ISubscriptionCreatedNotificationSettings>(action, settingsFactory, dataLoadingMode);
        }


        public static void Write(this ISettingsRepository repository, Action<ISubscriptionCreatedNotificationSettings> action)
        {
            repository.LoadAndStore<ISubscriptionCreatedNotificationSettings>(action, settingsFactory);
        }


        /// <summary>
        /// Sends the same action and factory to LoadAndStoreAtomic instead.
        /// </summary>
        public static void ReadWriteAtomic(this ISettingsRepository repository, Action<ISubscriptionCreatedNotificationSettings> action)
        {
            repository.LoadAndStoreAtomic<ISubscriptionCreatedNotificationSettings>(action, settingsFactory);
        }
    }
}
