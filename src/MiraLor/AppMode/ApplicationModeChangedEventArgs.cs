/*
 * Carries the mode before and after a change to handlers of a mode-change event.
 */
namespace MiraLor.AppMode;

public sealed class ApplicationModeChangedEventArgs : EventArgs
{
    public ApplicationModeChangedEventArgs(ApplicationModeState oldMode, ApplicationModeState newMode)
    {
        OldMode = oldMode;
        NewMode = newMode;
    }

    public ApplicationModeState OldMode { get; }

    public ApplicationModeState NewMode { get; }
}
