namespace QuareFen.Configuration.LocalStorageSettings;

/// <summary>
/// How a load treats the repository's cached copy of a category.
/// </summary>
public enum DataLoadingMode
{
    /// <summary>
    /// Always rereads the category from storage.
    /// </summary>
    ForceReload,

    /// <summary>
    /// Rereads the category only when storage changed since the repository last read it.
    /// </summary>
    FetchOnlyNew,
}
