/*
 * Stores when the loyalty promotion dialog and notification were last shown and gives a settings
 * repository typed read, write and change-subscription calls for them. A static factory creates
 * the private implementation, which keys both properties under a category name that differs from
 * the interface name. Subscriptions translate changed key names into the two property names before
 * calling back.
 */
using QuareFen.Configuration.LocalStorageSettings;
using QuareFen.LocalStorage;

namespace MiraLor.Settings;

/// <summary>
/// Times the loyalty promotion dialog and notification were last shown; both read as
/// DateTime.MinValue until first written.
/// The dialog and the notification keep separate timestamps, so each is throttled on its own.
/// </summary>
[GenerateSettingsRepositoryExtensionMethods("IMobiOfficePromoSettings")]
public interface ILoyaltyPromoSettings : ISettings
{
    DateTime DialogLastDisplayed { get; set; }

    DateTime NotificationLastDisplayed { get; set; }
}

public static class ILoyaltyPromoSettingsExtensions
{
    /// <summary>
    /// The single factory instance used by every read and write extension below.
    /// </summary>
    static readonly ISettingsFactory<ILoyaltyPromoSettings> settingsFactory = new ILoyaltyPromoSettingsFactoryImpl();
    /// <summary>
    /// Casting with as means a T the loaded object does not implement produces null.
    /// </summary>
    public static T? Read<T>(this ISettingsRepository repository) where T : class, ILoyaltyPromoSettings => repository.Load<ILoyaltyPromoSettings>(settingsFactory) as T;
    public static T? Read<T>(this ISettingsRepository repository, DataLoadingMode dataLoadingMode) where T : class, ILoyaltyPromoSettings => repository.Load<ILoyaltyPromoSettings>(settingsFactory, dataLoadingMode) as T;
    public static IDisposable SubscribeForNotifications<T>(this ISettingsRepository repository, Action<IEnumerable<string>> action, SynchronizationContext? observeOnSynchronizationContext = null) where T : class, ILoyaltyPromoSettings =>
        repository.SubscribeForValueChanges(ILoyaltyPromoSettingsImpl.CategoryName, changedKeyNames =>
        {
           // Only DialogLastDisplayed and NotificationLastDisplayed pass DeclaresKey; other key
           // names in the category are dropped before the throwing GetPropertyName lookup.
           var changedPropertyNames = changedKeyNames.Where(ILoyaltyPromoSettingsImpl.DeclaresKey).Select(ILoyaltyPromoSettingsImpl.GetPropertyName).ToList();
           // No callback is made when neither of the two declared keys changed.
           if(changedPropertyNames.Count > 0)
           {
              action(changedPropertyNames);
           };
        }, observeOnSynchronizationContext);
    public static void Write(this ISettingsRepository repository, ILoyaltyPromoSettings settings) => repository.Store(settings, settingsFactory);
    public static void Write(this ISettingsRepository repository, Action<ILoyaltyPromoSettings> action, DataLoadingMode dataLoadingMode) => repository.LoadAndStore(action, settingsFactory, dataLoadingMode);
    public static void Write(this ISettingsRepository repository, Action<ILoyaltyPromoSettings> action) => repository.LoadAndStore(action, settingsFactory);
    public static void ReadWriteAtomic(this ISettingsRepository repository, Action<ILoyaltyPromoSettings> action) => repository.LoadAndStoreAtomic(action, settingsFactory);

// Auto-generated implementation for ILoyaltyPromoSettingsFactoryImpl
     private class ILoyaltyPromoSettingsFactoryImpl : ISettingsFactory<ILoyaltyPromoSettings> {
       public ILoyaltyPromoSettings CreateSettings() {
         return new ILoyaltyPromoSettingsImpl();
       }
     }

// Auto-generated implementation for ILoyaltyPromoSettingsImpl
     private class ILoyaltyPromoSettingsImpl : QuareFen.Configuration.LocalStorageSettings.Settings, ILoyaltyPromoSettings
     {
         /// <summary>
         /// Set in the static constructor to a string that is not this interface's name; it is
         /// copied into both keys, so existing stored values are found only while it stays the
         /// same.
         /// </summary>
         public static string CategoryName;
         /// <summary>
         /// No defaults are registered, so both timestamps fall back to default(DateTime) through
         /// GetDefaultValue.
         /// </summary>
         static Dictionary<string, object?> defaultValues;

         static Dictionary<string, Key> propertyNameToKey;
         static Dictionary<string, string> keyNameToPropertyName;
         static Key CreateNewKey(string name) => new(name, CategoryName);

      static ILoyaltyPromoSettingsImpl() {

        // Must stay ahead of the propertyNameToKey initializer, whose CreateNewKey calls copy
        // CategoryName into each key.
        CategoryName = "IMobiOfficePromoSettings";
            defaultValues = new();

            keyNameToPropertyName = new();
            keyNameToPropertyName = new Dictionary<string, string>
{
  {"DialogLastDisplayed", "DialogLastDisplayed"},
  {"NotificationLastDisplayed", "NotificationLastDisplayed"},
};

  // Both properties need entries here and in keyNameToPropertyName; a missing property makes
  // GetKey throw, and a missing key name hides its changes from subscribers.
  propertyNameToKey = new Dictionary<string, Key>
             {
                 { "DialogLastDisplayed", CreateNewKey("DialogLastDisplayed") },
                 { "NotificationLastDisplayed", CreateNewKey("NotificationLastDisplayed") },
             };
    }

     /// <summary>
     /// The dialog and notification timestamps use separate keys, so writing one leaves the other's
     /// stored value unchanged.
     /// </summary>
     public DateTime DialogLastDisplayed
     {
         get => GetProperty<DateTime>(nameof(DialogLastDisplayed));
         set => SetProperty(value, nameof(DialogLastDisplayed));
     }
 public DateTime NotificationLastDisplayed
     {
         get => GetProperty<DateTime>(nameof(NotificationLastDisplayed));
         set => SetProperty(value, nameof(NotificationLastDisplayed));
     }

     /// <summary>
     /// A registered default would need to be a boxed DateTime, since the unboxing cast throws
     /// InvalidCastException for any other type.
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
