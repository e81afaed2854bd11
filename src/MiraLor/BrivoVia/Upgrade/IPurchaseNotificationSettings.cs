/*
 * Holds the notification-related purchase state, made up of a tracking id, a process id and a
 * modification time, and exposes it to a settings repository through typed read, write and
 * subscribe extensions. A single static factory creates the private implementation. The
 * implementation binds each property to a key in its category, and the subscription turns changed
 * key names back into property names.
 */
using QuareFen.Configuration.LocalStorageSettings;
using QuareFen.LocalStorage;

namespace MiraLor.BrivoVia.Upgrade;

[GenerateSettingsRepositoryExtensionMethods(nameof(IPurchaseNotificationSettings))]
public interface IPurchaseNotificationSettings : ISettings
{
    string GA4TrackingId { get; set; }
    int ActivatedProcessId { get; set; }
    DateTime Modified { get; set; }
}

public static class IPurchaseNotificationSettingsExtensions
{
    /// <summary>
    /// The shared factory is the only path by which these extensions obtain a new implementation
    /// instance.
    /// </summary>
    static readonly ISettingsFactory<IPurchaseNotificationSettings> settingsFactory = new IPurchaseNotificationSettingsFactoryImpl();
    /// <summary>
    /// The as cast returns null, not an exception, when the loaded object is not a T.
    /// </summary>
    public static T? Read<T>(this ISettingsRepository repository) where T : class, IPurchaseNotificationSettings => repository.Load<IPurchaseNotificationSettings>(settingsFactory) as T;
    public static T? Read<T>(this ISettingsRepository repository, DataLoadingMode dataLoadingMode) where T : class, IPurchaseNotificationSettings => repository.Load<IPurchaseNotificationSettings>(settingsFactory, dataLoadingMode) as T;
    public static IDisposable SubscribeForNotifications<T>(this ISettingsRepository repository, Action<IEnumerable<string>> action, SynchronizationContext? observeOnSynchronizationContext = null) where T : class, IPurchaseNotificationSettings =>
        repository.SubscribeForValueChanges(IPurchaseNotificationSettingsImpl.CategoryName, changedKeyNames =>
        {
           // Key names outside the three declared ones are discarded before lookup, since
           // GetPropertyName indexes the dictionary directly and would throw for them.
           var changedPropertyNames = changedKeyNames.Where(IPurchaseNotificationSettingsImpl.DeclaresKey).Select(IPurchaseNotificationSettingsImpl.GetPropertyName).ToList();
           // The callback is skipped when the filtered list is empty, for example when only a key
           // from another type in the same category changed.
           if(changedPropertyNames.Count > 0)
           {
              action(changedPropertyNames);
           };
        }, observeOnSynchronizationContext);
    public static void Write(this ISettingsRepository repository, IPurchaseNotificationSettings settings) => repository.Store(settings, settingsFactory);
    public static void Write(this ISettingsRepository repository, Action<IPurchaseNotificationSettings> action, DataLoadingMode dataLoadingMode) => repository.LoadAndStore(action, settingsFactory, dataLoadingMode);
    public static void Write(this ISettingsRepository repository, Action<IPurchaseNotificationSettings> action) => repository.LoadAndStore(action, settingsFactory);
    public static void ReadWriteAtomic(this ISettingsRepository repository, Action<IPurchaseNotificationSettings> action) => repository.LoadAndStoreAtomic(action, settingsFactory);

// Auto-generated implementation for IPurchaseNotificationSettingsFactoryImpl
     private class IPurchaseNotificationSettingsFactoryImpl : ISettingsFactory<IPurchaseNotificationSettings> {
       public IPurchaseNotificationSettings CreateSettings() {
         return new IPurchaseNotificationSettingsImpl();
       }
     }

// Auto-generated implementation for IPurchaseNotificationSettingsImpl
     private class IPurchaseNotificationSettingsImpl : QuareFen.Configuration.LocalStorageSettings.Settings, IPurchaseNotificationSettings
     {
         /// <summary>
         /// Keys are built from this category name, so changing it changes every key these settings
         /// read and write.
         /// </summary>
         public static string CategoryName;
         /// <summary>
         /// Never filled, so GetDefaultValue yields default(T): null for GA4TrackingId, 0 for
         /// ActivatedProcessId and DateTime.MinValue for Modified.
         /// </summary>
         static Dictionary<string, object?> defaultValues;

         static Dictionary<string, Key> propertyNameToKey;
         static Dictionary<string, string> keyNameToPropertyName;
         static Key CreateNewKey(string name) => new(name, CategoryName);

      static IPurchaseNotificationSettingsImpl() {

        // Set first because the CreateNewKey calls in the propertyNameToKey initializer read
        // CategoryName.
        CategoryName = nameof(IPurchaseNotificationSettings);
            defaultValues = new();

            keyNameToPropertyName = new();
            keyNameToPropertyName = new Dictionary<string, string>
{
  {"GA4TrackingId", "GA4TrackingId"},
  {"ActivatedProcessId", "ActivatedProcessId"},
  {"Modified", "Modified"},
};

  // Any property added to the interface needs a matching entry here, or its accessors hit
  // KeyNotFoundException in GetKey, plus one in keyNameToPropertyName to appear in notifications.
  propertyNameToKey = new Dictionary<string, Key>
             {
                 { "GA4TrackingId", CreateNewKey("GA4TrackingId") },
                 { "ActivatedProcessId", CreateNewKey("ActivatedProcessId") },
                 { "Modified", CreateNewKey("Modified") },
             };
    }

     /// <summary>
     /// Accessors go through GetProperty and SetProperty with nameof, which GetKey resolves through
     /// propertyNameToKey.
     /// </summary>
     public string GA4TrackingId
     {
         get => GetProperty<string>(nameof(GA4TrackingId));
         set => SetProperty(value, nameof(GA4TrackingId));
     }
 public int ActivatedProcessId
     {
         get => GetProperty<int>(nameof(ActivatedProcessId));
         set => SetProperty(value, nameof(ActivatedProcessId));
     }
 public DateTime Modified
     {
         get => GetProperty<DateTime>(nameof(Modified));
         set => SetProperty(value, nameof(Modified));
     }

     /// <summary>
     /// A default stored under a property name must be boxed as that property's exact type, or the
     /// unboxing cast throws InvalidCastException.
     /// </summary>
     protected override T? GetDefaultValue<T>(string propertyName) where T : default {
          if (defaultValues.TryGetValue(propertyName, out var val)) {
            return (T?)val;
         }
            return default(T?);
     }

     protected override IReadOnlyCollection<Key> GetKeys() => propertyNameToKey.Values;

     public static bool DeclaresKey(string keyName) => keyNameToPropertyName.ContainsKey(keyName);
     public static string GetPropertyName(string keyName) => keyNameToPropertyName[keyName];
     protected override Key GetKey(string propertyName) => propertyNameToKey[propertyName];
     }
}
