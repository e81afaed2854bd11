/*
 * Converts the comma-joined AddOns and SelectedAddOns strings of abandoned-purchase settings to
 * and from lists, with both getters sharing Split and both setters sharing Join so reading and
 * writing use the same format.
 */
namespace MiraLor.BrivoVia.Upgrade;

public static class AbandonedPurchaseSettingsExtensions
{
    const char AddOnSeparator = ',';

    public static IReadOnlyList<string> GetAddOns(this IAbandonedPurchaseSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return Split(settings.AddOns);
    }

    public static void SetAddOns(this IAbandonedPurchaseSettings settings, IReadOnlyList<string> addOns)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(addOns);

        settings.AddOns = Join(addOns);
    }

    public static IReadOnlyList<string> GetSelectedAddOns(this IAbandonedPurchaseSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return Split(settings.SelectedAddOns);
    }

    public static void SetSelectedAddOns(this IAbandonedPurchaseSettings settings, IReadOnlyList<string> selectedAddOns)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(selectedAddOns);

        settings.SelectedAddOns = Join(selectedAddOns);
    }

    /// <summary>
    /// Null or empty reads as an empty list, and empty entries are dropped, so "a,,b" gives
    /// ["a","b"]; an entry that itself contains a comma comes back as two entries.
    /// </summary>
    static IReadOnlyList<string> Split(string? addOns)
    {
        return string.IsNullOrEmpty(addOns)
            ? []
            : addOns.Split(AddOnSeparator, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// An empty list stores null rather than an empty string, and Split reads that back as an empty
    /// list; ["a","b"] stores "a,b".
    /// </summary>
    static string? Join(IReadOnlyList<string> addOns)
    {
        return addOns.Count == 0
            ? null
            : string.Join(AddOnSeparator, addOns);
    }
}
