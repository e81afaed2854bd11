/*
 * Binds IWelcomeDialogSettings to local-storage settings. Each read and write extension hands the
 * repository one shared factory, the factory creates the private settings class, and that class
 * maps its single property, IsWelcomeDialogDisplayed, to one key in a category named after the
 * interface. Change notifications arrive as key names and reach the caller only after being
 * filtered to that key and translated to the property name.
 */
namespace MiraLor.Settings;

using QuareFen.Configuration.LocalStorageSettings;
using QuareFen.LocalStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

public static class IWelcomeDialogSettingsExtensions
{
#region Methods
public static T Read<T>(this ISettingsRepository repository)
    where T : class, IWelcomeDialogSettings
{
    // Returns null instead of throwing when the loaded object is not a T.
    return repository.Load(settingsFactory) as T;
}

public static T Read<T>(this ISettingsRepository repository, DataLoadingMode dataLoadingMode)
    where T : class, IWelcomeDialogSettings
{
    return repository.Load(settingsFactory, dataLoadingMode) as T;
}

public static IDisposable SubscribeForNotifications<T>(this ISettingsRepository repository, Action<IEnumerable<string>> action, SynchronizationContext observeOnSynchronizationContext = null)
    where T : class, IWelcomeDialogSettings
{
    return repository.SubscribeForValueChanges(IWelcomeDialogSettingsImpl.CategoryName, changedKeyNames =>
    {
        // Example: a change batch holding IsWelcomeDialogDisplayed and an unrelated key yields
        // [IsWelcomeDialogDisplayed]; a batch without that key skips the action.
        var changedPropertyNames = changedKeyNames.Where(IWelcomeDialogSettingsImpl.DeclaresKey).Select(IWelcomeDialogSettingsImpl.GetPropertyName).ToList();
        if (changedPropertyNames.Count > 0)
        {
            action(changedPropertyNames);
        }
    }, observeOnSynchronizationContext);
}

public static void Write(this ISettingsRepository repository, IWelcomeDialogSettings settings)
{
    repository.Store(settings, settingsFactory);
}

public static void Write(this ISettingsRepository repository, Action<IWelcomeDialogSettings> action, DataLoadingMode dataLoadingMode)
{
    repository.LoadAndStore(action, settingsFactory, dataLoadingMode);
}

public static void Write(this ISettingsRepository repository, Action<IWelcomeDialogSettings> action)
{
    repository.LoadAndStore(action, settingsFactory);
}

public static void ReadWriteAtomic(this ISettingsRepository repository, Action<IWelcomeDialogSettings> action)
{
    repository.LoadAndStoreAtomic(action, settingsFactory);
}
#endregion

#region Fields
/// <summary>
/// Holds no state and is shared by the read and write methods, so each of them builds the same
/// settings type.
/// </summary>
private static ISettingsFactory<IWelcomeDialogSettings> settingsFactory = new IWelcomeDialogSettingsFactoryImpl();
#endregion

#region Nested Types
private class IWelcomeDialogSettingsFactoryImpl : ISettingsFactory<IWelcomeDialogSettings>
{
    #region ISettingsFactory Implementation
    public IWelcomeDialogSettings CreateSettings()
    {
        return new IWelcomeDialogSettingsImpl();
    }
    #endregion
}

private class IWelcomeDialogSettingsImpl : Settings, IWelcomeDialogSettings
{
    #region Static Fields
    /// <summary>
    /// Derived from the interface type name; renaming the interface changes the category of the
    /// stored key and of the notification filter.
    /// </summary>
    public static string CategoryName = typeof(IWelcomeDialogSettings).Name;

    /// <summary>
    /// Empty, so GetDefaultValue yields default(T); IsWelcomeDialogDisplayed therefore defaults to
    /// false whenever this override supplies its value.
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
    /// A new property needs an entry in both maps, or GetKey throws for it and its changes are
    /// dropped from notifications.
    /// </summary>
    static IWelcomeDialogSettingsImpl()
    {
        keyNameToPropertyName = new Dictionary<string, string>();
        keyNameToPropertyName = new Dictionary<string, string>
        {
            { "IsWelcomeDialogDisplayed", nameof(IsWelcomeDialogDisplayed) }
        };
        propertyNameToKey = new Dictionary<string, Key> {
            { nameof(IsWelcomeDialogDisplayed), CreateNewKey("IsWelcomeDialogDisplayed") }
        };
    }
    #endregion

    #region IWelcomeDialogSettings Implementation
    public bool IsWelcomeDialogDisplayed
    {
        get => GetProperty<bool>(nameof(IsWelcomeDialogDisplayed));
        set => SetProperty(value, nameof(IsWelcomeDialogDisplayed));
    }
    #endregion

    #region Overriden methods
    protected override T GetDefaultValue<T>(string propertyName)
    {
        if (defaultValues.TryGetValue(propertyName, out var value))
        {
            return (T)value;
        }

        return default(T);
    }

    /// <summary>
    /// Returns the one declared key.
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
    /// Throws KeyNotFoundException for an undeclared key; the notification path calls DeclaresKey
    /// first.
    /// </summary>
    public static string GetPropertyName(string keyName)
    {
        return keyNameToPropertyName[keyName];
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// Looks up by property name, so an unmapped nameof argument throws KeyNotFoundException.
    /// </summary>
    protected override Key GetKey(string propertyName)
    {
        return propertyNameToKey[propertyName];
    }
    #endregion
}
#endregion
}
