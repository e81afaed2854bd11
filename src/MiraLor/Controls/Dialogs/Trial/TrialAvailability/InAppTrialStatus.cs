namespace MiraLor.Controls.Dialogs.Trial.TrialAvailability;

/// <summary>
/// Represents the availability status of a trial in a in-app.
/// </summary>
/// <param name="IsAvailable">Indicates whether the trial is available.</param>
/// <param name="IsConsumed">Indicates whether the trial has been consumed.</param>
public record InAppTrialStatus(bool IsAvailable, bool IsConsumed);
