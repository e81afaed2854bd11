/*
 * Declares a per-account cache of in-app trial statuses: save by account id, read stored
 * availabilities, decide on a refresh for the current account, clear.
 */
using MiraLor.Settings;
using System.Collections.Generic;


namespace MiraLor.Controls.Dialogs.Trial.TrialAvailability
{
    public interface ITrialAvailabilityCache
    {
        bool HasData { get; }
        IReadOnlyList<InAppTrialAvailabilitySettings> GetTrialAvailabilities();
        void Save(string accountId, Dictionary<string, InAppTrialStatus> inAppTrialStatuses);
        bool ShouldRefresh(string currentAccountId);
        void Clear();
        string GetUser();
    }
}
