/*
 * Declares the stored fields of an abandoned purchase and gives a settings repository typed read,
 * write and change-notification calls for them. Every repository call receives one shared factory,
 * which creates the private implementation. That implementation maps each property to a key in its
 * category and reads and writes values through the settings base class by property name. Change
 * notifications arrive as key names and are translated back to property names before the caller
 * sees them.
 */
using QuareFen.Configuration.LocalStorageSettings;
using QuareFen.LocalStorage;

namespace MiraLor.BrivoVia.Upgrade;

/// <summary>
/// Local state of a purchase started but not finished, kept so it can be resumed with the same
/// discount, test group, flow and add-ons.
/// Shared between processes; ProcessId and ProcessName identify the process that stored the cart.
/// </summary>
[GenerateSettingsRepositoryExtensionMethods("IAbandonedPurchaseSettings")]
public interface IAbandonedPurchaseSettings : ISettings
{
    string? DiscountCode { get; set; }
    string? AbTestGroup { get; set; }
    string? Flow { get; set; }
    string? InApp { get; set; }
    bool HasTrial { get; set; }
    /// <summary>
    /// Add-ons are kept as strings and read back through GetAddOns and GetSelectedAddOns.
    /// Comma-joined add-on lists; read and write them through the GetAddOns and SetAddOns helpers
    /// so the separator and the empty-list handling stay consistent.
    /// </summary>
    string? AddOns { get; set; }
    string? SelectedAddOns { get; set; }
    string? ProcessName { get; set; }
    int ProcessId { get; set; }
    DateTime Modified { get; set; }
}

public static class IAbandonedPurchaseSettingsExtensions
{
    /// <summary>
    /// One factory instance serves every Read, Write and ReadWriteAtomic call here, and its
    /// CreateSettings is where the private implementation is instantiated.
    /// </summary>
    static readonly ISettingsFactory<IAbandonedPurchaseSettings> settingsFactory = new IAbandonedPurchaseSettingsFactoryImpl();
    /// <summary>
    /// The loaded settings are cast with as, so a T that the loaded object does not implement
    /// yields null instead of throwing.
    /// </summary>
    public static T? Read<T>(this ISettingsRepository repository) where T : class, IAbandonedPurchaseSettings => repository.Load<IAbandonedPurchaseSettings>(settingsFactory) as T;
    public static T? Read<T>(this ISettingsRepository repository, DataLoadingMode dataLoadingMode) where T : class, IAbandonedPurchaseSettings => repository.Load<IAbandonedPurchaseSettings>(settingsFactory, dataLoadingMode) as T;
    public static IDisposable SubscribeForNotifications<T>(this ISettingsRepository repository, Action<IEnumerable<string>> action, SynchronizationContext? observeOnSynchronizationContext = null) where T : class, IAbandonedPurchaseSettings =>
        repository.SubscribeForValueChanges(IAbandonedPurchaseSettingsImpl.CategoryName, changedKeyNames =>
        {
           // Changed keys this type does not declare are filtered out by DeclaresKey first,
           // because GetPropertyName is a plain dictionary lookup and would throw
           // KeyNotFoundException on them.
           var changedPropertyNames = changedKeyNames.Where(IAbandonedPurchaseSettingsImpl.DeclaresKey).Select(IAbandonedPurchaseSettingsImpl.GetPropertyName).ToList();
           // An empty list means none of this type's keys changed, so the caller is not invoked
           // for changes that touch nothing it reads.
           if(changedPropertyNames.Count > 0)
           {
              action(changedPropertyNames);
           };
        }, observeOnSynchronizationContext);
    public static void Write(this ISettingsRepository repository, IAbandonedPurchaseSettings settings) => repository.Store(settings, settingsFactory);
    /// <summary>
    /// These overloads hand the repository an action rather than a settings instance, through
    /// LoadAndStore; ReadWriteAtomic passes the same kind of action to LoadAndStoreAtomic instead.
    /// </summary>
    public static void Write(this ISettingsRepository repository, Action<IAbandonedPurchaseSettings> action, DataLoadingMode dataLoadingMode) => repository.LoadAndStore(action, settingsFactory, dataLoadingMode);
    public static void Write(this ISettingsRepository repository, Action<IAbandonedPurchaseSettings> action) => repository.LoadAndStore(action, settingsFactory);
    public static void ReadWriteAtomic(this ISettingsRepository repository, Action<IAbandonedPurchaseSettings> action) => repository.LoadAndStoreAtomic(action, settingsFactory);

// Auto-generated implementation for IAbandonedPurchaseSettingsFactoryImpl
     private class IAbandonedPurchaseSettingsFactoryImpl : ISettingsFactory<IAbandonedPurchaseSettings> {
       public IAbandonedPurchaseSettings CreateSettings() {
         return new IAbandonedPurchaseSettingsImpl();
       }
     }

// Auto-generated implementation for IAbandonedPurchaseSettingsImpl
     private class IAbandonedPurchaseSettingsImpl : QuareFen.Configuration.LocalStorageSettings.Settings, IAbandonedPurchaseSettings
     {
         /// <summary>
         /// Assigned the interface name in the static constructor; every key and the change
         /// subscription use it, so changing it moves all values to a different category.
         /// </summary>
         public static string CategoryName;
         /// <summary>
         /// Left empty, so GetDefaultValue falls back to default(T) for every property: null
         /// strings, false, 0 and DateTime.MinValue.
         /// </summary>
         static Dictionary<string, object?> defaultValues;

         static Dictionary<string, Key> propertyNameToKey;
         /// <summary>
         /// Maps stored key names back to property names for notifications; here each key name
         /// equals its property name.
         /// </summary>
         static Dictionary<string, string> keyNameToPropertyName;
         static Key CreateNewKey(string name) => new(name, CategoryName);

      static IAbandonedPurchaseSettingsImpl() {

        // CategoryName must be assigned before the propertyNameToKey initializer below, because
        // CreateNewKey copies it into each Key; in the opposite order every key would carry a null
        // category.
        CategoryName = nameof(IAbandonedPurchaseSettings);
            defaultValues = new();

            keyNameToPropertyName = new();
            keyNameToPropertyName = new Dictionary<string, string>
{
  {"DiscountCode", "DiscountCode"},
  {"AbTestGroup", "AbTestGroup"},
  {"Flow", "Flow"},
  {"InApp", "InApp"},
  {"HasTrial", "HasTrial"},
  {"AddOns", "AddOns"},
  {"SelectedAddOns", "SelectedAddOns"},
  {"ProcessName", "ProcessName"},
  {"ProcessId", "ProcessId"},
  {"Modified", "Modified"},
};

  // Every property needs an entry here and in keyNameToPropertyName: GetKey throws
  // KeyNotFoundException for a missing property, and a missing key name is silently dropped from
  // notifications.
  propertyNameToKey = new Dictionary<string, Key>
             {
                 { "DiscountCode", CreateNewKey("DiscountCode") },
                 { "AbTestGroup", CreateNewKey("AbTestGroup") },
                 { "Flow", CreateNewKey("Flow") },
                 { "InApp", CreateNewKey("InApp") },
                 { "HasTrial", CreateNewKey("HasTrial") },
                 { "AddOns", CreateNewKey("AddOns") },
                 { "SelectedAddOns", CreateNewKey("SelectedAddOns") },
                 { "ProcessName", CreateNewKey("ProcessName") },
                 { "ProcessId", CreateNewKey("ProcessId") },
                 { "Modified", CreateNewKey("Modified") },
             };
    }

     /// <summary>
     /// Each accessor passes its own name through nameof to GetKey, so renaming a property without
     /// renaming its dictionary entries makes that property throw when it is read or written.
     /// </summary>
     public string? DiscountCode
     {
         get => GetProperty<string?>(nameof(DiscountCode));
         set => SetProperty(value, nameof(DiscountCode));
     }
 public string? AbTestGroup
     {
         get => GetProperty<string?>(nameof(AbTestGroup));
         set => SetProperty(value, nameof(AbTestGroup));
     }
 public string? Flow
     {
         get => GetProperty<string?>(nameof(Flow));
         set => SetProperty(value, nameof(Flow));
     }
 public string? InApp
     {
         get => GetProperty<string?>(nameof(InApp));
         set => SetProperty(value, nameof(InApp));
     }
 public bool HasTrial
     {
         get => GetProperty<bool>(nameof(HasTrial));
         set => SetProperty(value, nameof(HasTrial));
     }
 public string? AddOns
     {
         get => GetProperty<string?>(nameof(AddOns));
         set => SetProperty(value, nameof(AddOns));
     }
 public string? SelectedAddOns
     {
         get => GetProperty<string?>(nameof(SelectedAddOns));
         set => SetProperty(value, nameof(SelectedAddOns));
     }
 public string? ProcessName
     {
         get => GetProperty<string?>(nameof(ProcessName));
         set => SetProperty(value, nameof(ProcessName));
     }
 public int ProcessId
     {
         get => GetProperty<int>(nameof(ProcessId));
         set => SetProperty(value, nameof(ProcessId));
     }
 public DateTime Modified
     {
         get => GetProperty<DateTime>(nameof(Modified));
         set => SetProperty(value, nameof(Modified));
     }

     /// <summary>
     /// The unboxing cast requires a stored default to have exactly the property's type: an int
     /// default for ProcessId works, while a boxed long would throw InvalidCastException.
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
