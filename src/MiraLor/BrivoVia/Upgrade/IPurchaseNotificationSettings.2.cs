using QuareFen.Configuration.LocalStorageSettings;
using System;


namespace MiraLor.BrivoVia.Upgrade;

[GenerateSettingsRepositoryExtensionMethods(nameof(IPurchaseNotificationSettings))]
public interface IPurchaseNotificationSettings : ISettings
{
    string GA4TrackingId { get; set; }
    /// <summary>
    /// Zero means the reminder was already taken or no process was activated.
    /// </summary>
    int ActivatedProcessId { get; set; }
    DateTime Modified { get; set; }
}
