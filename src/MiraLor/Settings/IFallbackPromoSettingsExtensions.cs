/*
 * Gives ISettingsRepository typed access to one stored DateTime, FallbackLastDisplayedUtc, kept
 * under the category name held in IFallbackPromoSettingsImpl.CategoryName. Each Read, Write and
 * ReadWriteAtomic overload passes the interface type and one shared factory to the repository, and
 * that factory's only job is to construct the private IFallbackPromoSettingsImpl. The Impl's
 * static tables link the property name to a Key built from that name and the category, and link
 * stored key names back to property names for change notifications. Since defaultValues is empty,
 * GetDefaultValue answers DateTime.MinValue for the property.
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
    /// Provides <see cref="IFallbackPromoSettingsExtensions.Read{T}(ISettingsRepository)"/> and <see cref="IFallbackPromoSettingsExtensions.Write(ISettingsRepository, IFallbackPromoSettings)"/> methods for <see cref="ISettingsRepository"/>.
    /// </summary>
    public static class IFallbackPromoSettingsExtensions
    {
        /// <summary>
        /// Holds no state, so this one instance serves every call in the class.
        /// </summary>
        private static readonly ISettingsFactory<IFallbackPromoSettings> settingsFactory = new IFallbackPromoSettingsFactoryImpl();




        #region Helper Classes


        private class IFallbackPromoSettingsFactoryImpl : ISettingsFactory<IFallbackPromoSettings>
        {
            public IFallbackPromoSettings CreateSettings()
            {
                return new IFallbackPromoSettingsImpl();
            }
        }


        /// <summary>
        /// The property accessors hand a property name to the base GetProperty/SetProperty, and the
        /// overrides below supply the Key and default that belong to that name.
        /// </summary>
        private class IFallbackPromoSettingsImpl : QuareFen.Configuration.LocalStorageSettings.Settings, IFallbackPromoSettings
        {
            /// <summary>
            /// Static field initializers run before the static constructor body, so this value is
            /// already set when CreateNewKey builds the Keys. SubscribeForNotifications reads it
            /// again on each call, so a later assignment would make the subscription category
            /// differ from the one the Keys carry.
            /// </summary>
            public static string CategoryName = "IFallbackPromoSettings";

            /// <summary>
            /// Empty, so GetDefaultValue falls through to default(T) for every name.
            /// </summary>
            static readonly Dictionary<string, object> defaultValues = new Dictionary<string, object>();

            /// <summary>
            /// Filled once in the static constructor and only read afterwards.
            /// </summary>
            static Dictionary<string, Key> propertyNameToKey = null;

            static Dictionary<string, string> keyNameToPropertyName = null;


            private static Key CreateNewKey(string name)
            {
                return new Key(name, CategoryName);
            }


            static IFallbackPromoSettingsImpl()
            {
                // Key names equal property names here, so each entry maps a name to itself. A new
                // property needs the same name added to both tables.
                keyNameToPropertyName = new Dictionary<string, string>()
                {
                    { "FallbackLastDisplayedUtc", "FallbackLastDisplayedUtc" },
                };

                propertyNameToKey = new Dictionary<string, Key>() {
					{ "FallbackLastDisplayedUtc", CreateNewKey("FallbackLastDisplayedUtc") },
				};
            }


            public System.DateTime FallbackLastDisplayedUtc
            {
                get
                {
                    // This literal must match the entry in propertyNameToKey, because GetKey looks
                    // names up by indexer and throws KeyNotFoundException for any other string.
                    return GetProperty<System.DateTime>("FallbackLastDisplayedUtc");
                }
                set
                {
                    SetProperty<System.DateTime>(value, "FallbackLastDisplayedUtc");
                }
            }


            protected override T GetDefaultValue<T>(string propertyName)
            {
                object result;
                if (defaultValues.TryGetValue(propertyName, out result))
                {
                    // This cast unboxes, so a registered default must be boxed as exactly T or it
                    // throws InvalidCastException.
                    return (T)result;
                }

                return default(T);
            }


            /// <summary>
            /// Dictionary's ValueCollection implements IReadOnlyCollection&lt;Key&gt;, so the
            /// table's values are returned directly; here they hold one Key.
            /// </summary>
            protected override IReadOnlyCollection<Key> GetKeys()
            {
                return propertyNameToKey.Values;
            }


            /// <summary>
            /// Uses the dictionary's default comparer, which is ordinal and case-sensitive.
            /// </summary>
            public static bool DeclaresKey(string keyName)
            {
                return keyNameToPropertyName.ContainsKey(keyName);
            }


            /// <summary>
            /// Throws KeyNotFoundException for an undeclared key name, which is why the
            /// notification filter calls DeclaresKey first.
            /// </summary>
            public static string GetPropertyName(string keyName)
            {
                return keyNameToPropertyName[keyName];
            }


            protected override Key GetKey(string propertyName)
            {
                return propertyNameToKey[propertyName];
            }
        }


        #endregion




        /// <summary>
        /// The class constraint is what allows the as-cast; if the loaded object is not a T, the
        /// result is null instead of an exception.
        /// </summary>
        public static T Read<T>(this ISettingsRepository repository)
            where T : class, IFallbackPromoSettings
        {
            return repository.Load<IFallbackPromoSettings>(settingsFactory) as T;
        }


        public static T Read<T>(this ISettingsRepository repository, DataLoadingMode dataLoadingMode)
            where T : class, IFallbackPromoSettings
        {
            return repository.Load<IFallbackPromoSettings>(settingsFactory, dataLoadingMode) as T;
        }


        /// <summary>
        /// The callback receives property names rather than raw key names, and only names this
        /// class declares.
        /// </summary>
        public static IDisposable SubscribeForNotifications<T>(this ISettingsRepository repository, Action<IEnumerable<string>> action, SynchronizationContext observeOnSynchronizationContext = null)
            where T : class, IFallbackPromoSettings
        {

            return repository.SubscribeForValueChanges(IFallbackPromoSettingsImpl.CategoryName, (IEnumerable<string> changedKeyNames) =>
            {
                // Where has to run before Select because GetPropertyName throws on unknown names;
                // duplicates are kept. Example: ["FallbackLastDisplayedUtc", "Other"] becomes
                // ["FallbackLastDisplayedUtc"].
                List<string> changedPropertyNames = changedKeyNames.Where(IFallbackPromoSettingsImpl.DeclaresKey).Select(IFallbackPromoSettingsImpl.GetPropertyName).ToList();
                // With ["Other"] alone, or an empty list, the callback is not invoked.
                if (changedPropertyNames.Count > 0)
                {
                    action.Invoke(changedPropertyNames);
                }
            }, observeOnSynchronizationContext);
        }


        public static void Write(this ISettingsRepository repository, IFallbackPromoSettings settings)
        {
            repository.Store<IFallbackPromoSettings>(settings, settingsFactory);
        }


        /// <summary>
        /// Passes the edit action and the factory to LoadAndStore along with dataLoadingMode; the
        /// action only sees the interface.
        /// </summary>
        public static void Write(this ISettingsRepository repository, Action<IFallbackPromoSettings> action, DataLoadingMode dataLoadingMode)
        {
            repository.LoadAndStore<IFallbackPromoSettings>(action, settingsFactory, dataLoadingMode);
        }


        public static void Write(this ISettingsRepository repository, Action<IFallbackPromoSettings> action)
        {
            repository.LoadAndStore<IFallbackPromoSettings>(action, settingsFactory);
        }


        /// <summary>
        /// Takes the same inputs as Write(action) but passes them to LoadAndStoreAtomic instead.
        /// </summary>
        public static void ReadWriteAtomic(this ISettingsRepository repository, Action<IFallbackPromoSettings> action)
        {
            repository.LoadAndStoreAtomic<IFallbackPromoSettings>(action, settingsFactory);
        }
    }
}
