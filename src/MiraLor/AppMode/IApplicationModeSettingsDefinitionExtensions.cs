/*
 * Gives typed access to three application-mode values kept under one settings category, and wraps
 * them for callers in ApplicationModeSettings. The extension methods on ISettingsRepository pass
 * one shared factory to the repository's Load, Store, LoadAndStore and LoadAndStoreAtomic calls.
 * The private settings class maps each property to a Key in the category and reads or writes it
 * through the base class's GetProperty and SetProperty. ApplicationModeSettings calls Read again
 * on every getter, and writes back only through the IsPremiumExpired setter and
 * UpdateOneOffSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using QuareFen.Configuration.LocalStorageSettings;
using QuareFen.LocalStorage;

using OfficeSuite.Settings;

namespace MiraLor.AppMode
{
    public static class IApplicationModeSettingsDefinitionExtensions
    {
        public static T Read<T>(this ISettingsRepository repository)
            where T : class, IApplicationModeSettingsDefinition
        {
            // The `as` cast gives null instead of throwing when the loaded object is not a T.
            return repository.Load(settingsFactory) as T;
        }

        public static T Read<T>(this ISettingsRepository repository, DataLoadingMode dataLoadingMode)
            where T : class, IApplicationModeSettingsDefinition
        {
            return repository.Load(settingsFactory, dataLoadingMode) as T;
        }

        public static IDisposable SubscribeForNotifications<T>(this ISettingsRepository repository, Action<IEnumerable<string>> action, SynchronizationContext observeOnSynchronizationContext = null)
            where T : class, IApplicationModeSettingsDefinition
        {
            // The subscription covers the whole category. Key names are filtered to the three
            // declared keys and turned into property names. The action runs only if any remain:
            // changed {"IsOneOff", "Foo"} calls it with ["IsOneOff"], while {"Foo"} alone calls
            // nothing.
            return repository.SubscribeForValueChanges(IApplicationModeSettingsDefinitionImpl.CategoryName, (IEnumerable<string> changedKeyNames) =>
            {
                var propertyNamesChanged = changedKeyNames
                    .Where(IApplicationModeSettingsDefinitionImpl.DeclaresKey)
                    .Select(IApplicationModeSettingsDefinitionImpl.GetPropertyName)
                    .ToList();
                if (propertyNamesChanged.Count > 0)
                {
                    action(propertyNamesChanged);
                }
            }, observeOnSynchronizationContext);
        }

        public static void Write(this ISettingsRepository repository, IApplicationModeSettingsDefinition settings)
        {
            repository.Store(settings, settingsFactory);
        }

        public static void Write(this ISettingsRepository repository, Action<IApplicationModeSettingsDefinition> action, DataLoadingMode dataLoadingMode)
        {
            // The action changes a loaded instance, which is then stored. The dataLoadingMode is
            // passed through to the repository.
            repository.LoadAndStore(action, settingsFactory, dataLoadingMode);
        }

        public static void Write(this ISettingsRepository repository, Action<IApplicationModeSettingsDefinition> action)
        {
            repository.LoadAndStore(action, settingsFactory);
        }

        public static void ReadWriteAtomic(this ISettingsRepository repository, Action<IApplicationModeSettingsDefinition> action)
        {
            // Same load-change-store sequence as Write, but through the repository's atomic call.
            repository.LoadAndStoreAtomic(action, settingsFactory);
        }

        /// <summary>
        /// This one factory instance serves every read, write and atomic call above.
        /// </summary>
        private static ISettingsFactory<IApplicationModeSettingsDefinition> settingsFactory = new IApplicationModeSettingsDefinitionFactoryImpl();

        private class IApplicationModeSettingsDefinitionFactoryImpl : ISettingsFactory<IApplicationModeSettingsDefinition>
        {
            public IApplicationModeSettingsDefinition CreateSettings()
            {
                return new IApplicationModeSettingsDefinitionImpl();
            }
        }

        private class IApplicationModeSettingsDefinitionImpl : QuareFen.Configuration.LocalStorageSettings.Settings, IApplicationModeSettingsDefinition
        {
            /// <summary>
            /// Static fields are initialized in textual order, so this value is set before
            /// propertyNameToKey calls CreateNewKey. Moving it below those dictionaries would build
            /// keys with a null category.
            /// </summary>
            public static string CategoryName = "IApplicationModeSettings";

            /// <summary>
            /// This dictionary is empty, so GetDefaultValue always falls back to default(T): false
            /// for the two bools and null for OneOffEdition.
            /// </summary>
            private static Dictionary<string, object> defaultValues = new Dictionary<string, object>();

            private static Dictionary<string, Key> propertyNameToKey = new Dictionary<string, Key>()
            {
                { "IsOneOff", CreateNewKey("IsOneOff") },
                { "OneOffEdition", CreateNewKey("OneOffEdition") },
                { "IsPremiumExpired", CreateNewKey("IsPremiumExpired") },
            };

            /// <summary>
            /// Key names match property names one to one. This map is used only to translate change
            /// notifications back to property names.
            /// </summary>
            private static Dictionary<string, string> keyNameToPropertyName = new Dictionary<string, string>()
            {
                { "IsOneOff", "IsOneOff" },
                { "OneOffEdition", "OneOffEdition" },
                { "IsPremiumExpired", "IsPremiumExpired" },
            };

            private static Key CreateNewKey(string name)
            {
                return new Key(name, CategoryName);
            }

            public bool IsOneOff
            {
                get
                {
                    return GetProperty<bool>("IsOneOff");
                }

                set
                {
                    SetProperty(value, "IsOneOff");
                }
            }

            public string OneOffEdition
            {
                get
                {
                    return GetProperty<string>("OneOffEdition");
                }

                set
                {
                    SetProperty(value, "OneOffEdition");
                }
            }

            public bool IsPremiumExpired
            {
                get
                {
                    return GetProperty<bool>("IsPremiumExpired");
                }

                set
                {
                    SetProperty(value, "IsPremiumExpired");
                }
            }

            protected override T GetDefaultValue<T>(string propertyName)
            {
                if (defaultValues.TryGetValue(propertyName, out object result))
                {
                    return (T)result;
                }

                return default;
            }

            protected override IReadOnlyCollection<Key> GetKeys()
            {
                return propertyNameToKey.Values;
            }

            public static bool DeclaresKey(string keyName)
            {
                return keyNameToPropertyName.ContainsKey(keyName);
            }

            public static string GetPropertyName(string keyName)
            {
                // The indexer throws for an undeclared key, so callers filter with DeclaresKey
                // first, as SubscribeForNotifications does.
                return keyNameToPropertyName[keyName];
            }

            protected override Key GetKey(string propertyName)
            {
                // This throws for a property name with no key, so each property's string literal
                // must match an entry in propertyNameToKey.
                return propertyNameToKey[propertyName];
            }
        }
    }

    public class ApplicationModeSettings : IApplicationModeSettings
    {
        private readonly ISharedSettingsRepository officeSuiteSettingsRepository;

        public ApplicationModeSettings(ISharedSettingsRepository officeSuiteSettingsRepository)
        {
            this.officeSuiteSettingsRepository = officeSuiteSettingsRepository;
        }

        public bool IsOneOff => ReadApplicationModeSettings().IsOneOff;

        public string OneOffEdition => ReadApplicationModeSettings().OneOffEdition;

        public bool IsPremiumExpired
        {
            get => officeSuiteSettingsRepository.Read<IApplicationModeSettingsDefinition>().IsPremiumExpired;
            set
            {
                // This uses the non-atomic load-and-store Write, so only IsPremiumExpired is
                // changed on the loaded settings.
                officeSuiteSettingsRepository.Write(settings =>
                {
                    settings.IsPremiumExpired = value;
                });
            }
        }

        public void UpdateOneOffSettings(bool isOneOff, string oneOffEdition)
        {
            // Both one-off fields are set on one loaded instance and saved in a single Store, so
            // they are written together.
            IApplicationModeSettingsDefinition settings = officeSuiteSettingsRepository.Read<IApplicationModeSettingsDefinition>();            
            settings.IsOneOff = isOneOff;
            settings.OneOffEdition = oneOffEdition;
            officeSuiteSettingsRepository.Write(settings);
        }

        private IApplicationModeSettingsDefinition ReadApplicationModeSettings()
        {
            return officeSuiteSettingsRepository.Read<IApplicationModeSettingsDefinition>();
        }
    }
}
