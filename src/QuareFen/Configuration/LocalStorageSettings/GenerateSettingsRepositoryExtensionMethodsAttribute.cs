namespace QuareFen.Configuration.LocalStorageSettings;

/// <summary>
/// Names the category under which a settings interface is stored; its repository extension methods
/// are checked in beside it.
/// </summary>
[AttributeUsage(AttributeTargets.Interface, Inherited = false)]
public sealed class GenerateSettingsRepositoryExtensionMethodsAttribute : Attribute
{
    public GenerateSettingsRepositoryExtensionMethodsAttribute(string categoryName)
    {
        CategoryName = categoryName;
    }

    public string CategoryName { get; }
}
