using QuareFen.Core.Contracts.Interfaces;

namespace MiraLor.Controls.Dialogs.Trial.TrialAvailability;

/// <summary>
/// Keeps the trial availability of each in-app; subclasses fill it through SetTrialProperties.
/// </summary>
public abstract class TrialAvailabilityBase
{
    protected readonly ILogger logger;

    /// <summary>
    /// In-app to whether its trial is available; null until the first answer is set.
    /// </summary>
    protected Dictionary<string, bool>? trialAvailabilitiesCache;

    protected TrialAvailabilityBase(ILogger logger)
    {
        this.logger = logger;
    }

    /// <summary>
    /// Raised once the first answer is known.
    /// </summary>
    public event EventHandler? Initialized;

    public bool IsInitialized { get; protected set; }

    public bool IsTrialAvailable => IsTrialAvailableCore();

    public abstract Task Init();

    public abstract Task Refresh();

    protected abstract bool IsTrialAvailableCore();

    protected void OnInitialized()
    {
        Initialized?.Invoke(this, EventArgs.Empty);
    }

    protected void SetTrialProperties(Dictionary<string, bool> trialAvailabilities)
    {
        trialAvailabilitiesCache = trialAvailabilities;
    }
}
