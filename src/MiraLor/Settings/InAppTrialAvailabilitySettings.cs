/*
 * Plain data holder pairing an InApp string with two trial flags, available and consumed.
 */
using QuareFen.Configuration.LocalStorageSettings;
using QuareFen.LocalStorage;

namespace MiraLor.Settings;

public class InAppTrialAvailabilitySettings
{
    public string InApp { get; set; }
    public bool IsTrialAvailable { get; set; }
    public bool IsTrialConsumed { get; set; }
}
