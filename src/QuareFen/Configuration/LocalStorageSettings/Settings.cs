using System.Text.Json;
using QuareFen.LocalStorage;

namespace QuareFen.Configuration.LocalStorageSettings;

/// <summary>
/// Holds a value per key; a key with no value reads as the property's default.
/// </summary>
public abstract class Settings
{
    private readonly Dictionary<Key, object?> values = new();
    private readonly Dictionary<Key, object?> setValues = new();

    /// <summary>
    /// Only the values set through SetProperty, by key; the ones filled from storage are left out.
    /// </summary>
    internal IReadOnlyDictionary<Key, object?> SetValues => setValues;

    internal IReadOnlyCollection<Key> DeclaredKeys => GetKeys();

    internal void Fill(Key key, JsonElement storedValue)
    {
        values[key] = storedValue;
    }

    /// <summary>
    /// A value filled from storage is converted to T; a key with no value gives GetDefaultValue.
    /// </summary>
    protected T? GetProperty<T>(string propertyName)
    {
        if (!values.TryGetValue(GetKey(propertyName), out object? value))
        {
            return GetDefaultValue<T>(propertyName);
        }

        return value is JsonElement storedValue
            ? storedValue.Deserialize<T>()
            : (T?)value;
    }

    protected void SetProperty<T>(T value, string propertyName)
    {
        values[GetKey(propertyName)] = setValues[GetKey(propertyName)] = value;
    }

    protected abstract T? GetDefaultValue<T>(string propertyName);

    protected abstract IReadOnlyCollection<Key> GetKeys();

    protected abstract Key GetKey(string propertyName);
}
