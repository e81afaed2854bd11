namespace MiraLor.Controls.Dialogs.Trial.TrialAvailability
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::MiraLor.Settings.InAppTrialAvailabilitySettings>))]
    internal partial class TrialAvailabilitySettingsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
