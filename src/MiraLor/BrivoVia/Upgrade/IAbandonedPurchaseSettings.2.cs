using QuareFen.Configuration.LocalStorageSettings;
using System;


namespace MiraLor.BrivoVia.Upgrade;

/// <summary>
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
    /// </summary>
    string AddOns { get; set; }
    string SelectedAddOns { get; set; }

    string ProcessName { get; set; }
    int ProcessId { get; set; }
    DateTime Modified { get; set; }
}
