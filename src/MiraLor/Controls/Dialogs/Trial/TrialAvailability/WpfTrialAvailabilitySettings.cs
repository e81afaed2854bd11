/*
 * Caches trial availability per in-app in shared settings as one record: an account id, the last
 * refresh time and a JSON list of in-app entries. Save writes all three together and Clear resets
 * all three. The other members read the record afresh on every call and keep no state in memory.
 * ShouldRefresh compares the stored account and timestamp to decide when the cache is stale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuareFen.Core.Contracts.Interfaces;
using QuareFen.Serialization;
using MiraLor.Settings;
using OfficeSuite.Settings;

namespace MiraLor.Controls.Dialogs.Trial.TrialAvailability
{
    public class WpfTrialAvailabilitySettings : ITrialAvailabilityCache
    {
        private readonly ILogger logger;
        private readonly ISharedSettingsRepository sharedSettingsRepository;

        public WpfTrialAvailabilitySettings(ILogger logger, ISharedSettingsRepository sharedSettingsRepository)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.sharedSettingsRepository = sharedSettingsRepository;
        }

        /// <summary>
        /// Deserializes the whole stored list on each call; a null or empty JSON string counts as
        /// no data.
        /// </summary>
        public bool HasData => GetTrialAvailabilities().Any();

        public void Clear()
        {
            sharedSettingsRepository.Write((ITrialAvailabilitiesSettings settings) =>
            {
                // MinValue makes the elapsed time in ShouldRefresh far above one day, so the next
                // check asks for a refresh even when the account matches.
                settings.LastRefreshUtc = DateTime.MinValue;
                settings.Id = null;
                settings.InAppsTrialAvailabilities = null;
            });
        }

        public IReadOnlyList<InAppTrialAvailabilitySettings> GetTrialAvailabilities()
        {
            var settings = sharedSettingsRepository.Read<ITrialAvailabilitiesSettings>();
            // Covers both a record that was never saved and one that Clear has reset to null.
            if (string.IsNullOrEmpty(settings.InAppsTrialAvailabilities))
            {
                return new List<InAppTrialAvailabilitySettings>();
            }

            return ObjectSerializer.DeserializeFromJson<List<InAppTrialAvailabilitySettings>>(settings.InAppsTrialAvailabilities, TrialAvailabilitySettingsJsonContext.Default.ListInAppTrialAvailabilitySettings);
        }

        public void Save(string accountId, Dictionary<string, InAppTrialStatus> inAppTrialStatuses)
        {
            // Any exception from the write is logged as a warning and not rethrown.
            try
            {
                sharedSettingsRepository.Write((ITrialAvailabilitiesSettings settings) =>
                {
                    settings.LastRefreshUtc = DateTime.UtcNow;
                    settings.Id = accountId;

                    var trialSettings = new List<InAppTrialAvailabilitySettings>();
                    foreach (var availability in inAppTrialStatuses)
                    {
                        var trialSetting = new InAppTrialAvailabilitySettings
                        {
                            InApp = availability.Key,
                            IsTrialAvailable = availability.Value.IsAvailable,
                            IsTrialConsumed = availability.Value.IsConsumed
                        };
                        trialSettings.Add(trialSetting);
                    }

                    settings.InAppsTrialAvailabilities = ObjectSerializer.SerializeToJson(trialSettings, TrialAvailabilitySettingsJsonContext.Default.ListInAppTrialAvailabilitySettings);
                });
            }
            catch (Exception e)
            {
                logger.LogWarn($"Failed saving to Trial json settings: {e}");
            }
        }

        public bool ShouldRefresh(string currentAccountId)
        {
            // We wait for 1 day to refresh the trial availabilities of in apps or when user account changes
            var settings = sharedSettingsRepository.Read<ITrialAvailabilitiesSettings>();
            // Example: a record saved at 10:00 for the same account and checked at 09:00 the next
            // day is 23 hours old, which is not over one day, so the result is false; a different
            // account id gives true at once.
            return currentAccountId != settings.Id || DateTime.UtcNow - settings.LastRefreshUtc > TimeSpan.FromDays(1);
        }

        public string GetUser()
        {
            var settings = sharedSettingsRepository.Read<ITrialAvailabilitiesSettings>();
            // Null after Clear.
            return settings.Id;
        }
    }
}
