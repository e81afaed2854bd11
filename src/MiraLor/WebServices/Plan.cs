namespace MiraLor.WebServices;

/// <summary>
/// A plan of the pricing service; a trial period of 0 means no trial.
/// </summary>
public sealed record Plan(int TrialPeriod);
