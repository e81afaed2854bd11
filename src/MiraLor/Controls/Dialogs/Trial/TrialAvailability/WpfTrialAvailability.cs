using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuareFen.Core.Contracts.Interfaces;
using QuareFen.BrivoVia;
using QuareFen.BrivoVia.DeviceIdentification;
using QuareFen.BrivoVia.Login;
using QuareFen.Threading.Tasks;
using MiraLor.AppMode;
using MiraLor.Controls.Dialogs.PersonalPromo;
using MiraLor.Controls.Dialogs.Trial.TrialConfigProvider;
using MiraLor.Settings;
using MiraLor.TagManager.Providers.InApps;
using MiraLor.WebServices;
using OfficeSuite.BrivoVia.Exceptions;
using OfficeSuite.TagManager.Trial;

namespace MiraLor.Controls.Dialogs.Trial.TrialAvailability
{
    public class WpfTrialAvailability : TrialAvailabilityBase, ITrialAvailability
    {
        private readonly ITrialConfigurationProvider trialConfigProvider;
        private readonly IBrivoViaService brivoViaService;
        private readonly ICheckoutService checkoutService;
        private readonly IApplicationMode applicationMode;
        private readonly ITrialAvailabilityCache trialAvailabilityCache;
        private readonly IDispatcher dispatcher;
        private readonly IInApps inAppsProvider;
        private readonly IPersonalPromoAdmission personalPromoAdmission;
        private readonly IPersonalPromoMonitoring personalPromoMonitoring;
        private readonly IDeviceIdService deviceIdService;
        private readonly IQuarefenRegistries registries;

        private bool isInitializing;
        private readonly CancelAndRestartOperation cancelAndRestartOperation;
        private bool hasConsumedAnyTrial;

        public WpfTrialAvailability(ITrialConfigurationProvider trialConfigProvider,
            IBrivoViaService brivoViaService,
            ICheckoutService checkoutService,
            IApplicationMode applicationMode,
            ITrialAvailabilityCache trialAvailabilityCache,
            IDispatcher dispatcher,
            ILogger logger,
            IInApps inAppsProvider,
            IPersonalPromoAdmission personalPromoAdmission,
            IPersonalPromoMonitoring personalPromoMonitoring,
            IDeviceIdService deviceIdService,
            IQuarefenRegistries registries)
            : base(logger)
        {
            this.trialConfigProvider = trialConfigProvider;
            this.brivoViaService = brivoViaService;
            this.checkoutService = checkoutService;
            this.applicationMode = applicationMode;
            this.trialAvailabilityCache = trialAvailabilityCache;
            this.dispatcher = dispatcher;
            this.inAppsProvider = inAppsProvider;
            this.personalPromoAdmission = personalPromoAdmission;
            this.personalPromoMonitoring = personalPromoMonitoring;
            this.deviceIdService = deviceIdService;
            this.registries = registries;
            cancelAndRestartOperation = new CancelAndRestartOperation();
        }

        public override async Task Init()
        {
            // Init may run only once. A second call, even while the first is still awaiting,
            // throws.
            if (IsInitialized || isInitializing) throw new System.InvalidOperationException("Init method must be called once.");

            isInitializing = true;

            brivoViaService.UserInfoChanged += InstanceUserInfoChanged;
            inAppsProvider.Changed += InAppsChanged;
            trialConfigProvider.Changed += TrialConfigurationProviderChanged;
            applicationMode.ModeChanged += ApplicationMode_ModeChanged;
            personalPromoMonitoring.PromoAvailabilityChanged += PersonalPromoMonitoring_PromoAvailabilityChanged;

            try
            {
                await UpdateTrialAvailabilities();

                // Promo monitoring starts only in free mode here, but its changes are handled in
                // any mode. Later premium changes start or stop it in ApplicationMode_ModeChanged.
                if (applicationMode.IsFree)
                {
                    registries.TryReadStartupDate(out DateTime installationDateUtc);
                    personalPromoMonitoring.Start(installationDateUtc);
                }
            }
            finally
            {
                isInitializing = false;
                // Marked initialized even when the update throws. Refresh then works, and the
                // exception still propagates to the caller.
                IsInitialized = true;
                OnInitialized();
            }
        }

        public override async Task Refresh()
        {
            if (!IsInitialized)
            {
                return;
            }

            // It is very important that this is done using the dispatcher and have UpdateTrialAvailabilities called on the ui thread
            // because it reads quarefen registries and next time the user is logged the app modes recalculates from the sow app
            // which refreshes gold mode from system (also ui) thread
            await await dispatcher.InvokeFuncAsync(async () =>
            {
                await UpdateTrialAvailabilities(forceRefresh: true);
            });
        }

        protected virtual async Task<List<string>> GetInAppsWithTrial(IEnumerable<string> inApps)
        {
            var inAppsWithTrial = new List<string>();

            if (inApps.Any())
            {
                var pricingInfoService = (IPricingInfoService)checkoutService;
                var plans = await pricingInfoService.GetPlansInfo(inApps);

                // Keeps only in-apps the pricing service returned with a non-zero trial period.
                // Unknown plans are dropped, and the input order is preserved.
                inAppsWithTrial.AddRange(inApps.Where(inApp => plans.Plans.TryGetValue(inApp, out Plan plan) && plan.TrialPeriod != 0));
            }

            return inAppsWithTrial;
        }

        /// <summary>
        /// A single consumed in-app blocks every trial, even if others report available. A null
        /// cache or an empty one gives false.
        /// </summary>
        protected override bool IsTrialAvailableCore()
        {
            if (hasConsumedAnyTrial)
            {
                return false;
            }

            return trialAvailabilitiesCache?.Any(trial => trial.Value) == true;
        }

        private async Task<Dictionary<string, bool>> GetTrialConsumptionsFromBrivoVia(User user, IEnumerable<string> inApps)
        {
            // User is not logged, we can't check if trial offer is consumed
            // We must set every trial offer as with available offer and when user logs in force refresh from server
            if (!user.IsLogged)
            {
                // Not logged in: everything counts as unconsumed on the account side. Only the
                // store result can then mark a trial consumed. A sign-in with a different account
                // triggers a new update through InstanceUserInfoChanged.
                return inApps.ToDictionary(inApp => inApp, inApp => false);
            }

            return await GetTrialConsumptionsFromBrivoVia(user.Account, user.Token, inApps);
        }

        private async void InAppsChanged(object sender, System.EventArgs e)
        {
            await dispatcher.InvokeAsync(async () =>
            {
                await UpdateTrialAvailabilities();
            });
        }

        private async void TrialConfigurationProviderChanged(object sender, System.EventArgs e)
        {
            await dispatcher.InvokeAsync(async () =>
            {
                await UpdateTrialAvailabilities();
            });
        }

        private async void InstanceUserInfoChanged(object sender, QuareFen.BrivoVia.EventArguments.UserInfoArgs e)
        {
            await dispatcher.InvokeAsync(async () =>
            {
                // Only a change of account triggers an update. Token or other profile changes are
                // ignored.
                if (e.OldUser.Account != e.NewUser.Account)
                {
                    await UpdateTrialAvailabilities();
                }
            });
        }

        private async void ApplicationMode_ModeChanged(object sender, ApplicationModeChangedEventArgs e)
        {
            // We need to check also if any Premium Feature is active like SubscriptionDiscount feature
            if (e.OldMode.IsPremium != e.NewMode.IsPremium || e.OldMode.HasAnyProductPremiumFeature != e.NewMode.HasAnyProductPremiumFeature)
            {
                await UpdateTrialAvailabilities();

                // We can not listen to applicationMode.IsFree because is only true if all premium features are off.
                if (e.OldMode.IsPremium != e.NewMode.IsPremium)
                {
                    if (e.NewMode.IsPremium)
                    {
                        personalPromoMonitoring.Stop();
                    }
                    else
                    {
                        registries.TryReadStartupDate(out DateTime installationDateUtc);
                        personalPromoMonitoring.Start(installationDateUtc);
                    }
                }
            }
        }

        private async void PersonalPromoMonitoring_PromoAvailabilityChanged(object sender, System.EventArgs e)
        {
            await dispatcher.InvokeAsync(async () =>
            {
                await UpdateTrialAvailabilities();
            });
        }

        private IEnumerable<string> GetInAppsFromCache()
        {
            return trialAvailabilityCache.GetTrialAvailabilities().Select(availability => availability.InApp);
        }

        private Dictionary<string, InAppTrialStatus> GetTrialStatusesFromCache(IEnumerable<string> inApps)
        {
            return trialAvailabilityCache.GetTrialAvailabilities()
                .Where(status => inApps.Contains(status.InApp))
                .ToDictionary(
                    status => status.InApp,
                    status => new InAppTrialStatus(status.IsTrialAvailable, status.IsTrialConsumed));
        }

        private async Task<Dictionary<string, bool>> GetTrialConsumptionsFromBrivoVia(string account, string token, IEnumerable<string> inApps)
        {
            var trialTasks = new Dictionary<string, Task<bool>>();
            // All account requests start before any is awaited, so they run concurrently. A
            // duplicate in-app in inApps makes Add throw ArgumentException.
            foreach (var inApp in inApps)
            {
                var trialTask = IsTrialConsumedForAccount(account, token, inApp);
                trialTasks.Add(inApp, trialTask);
            }

            await Task.WhenAll(trialTasks.Values);

            // Result is safe to read without blocking because WhenAll has completed. If any
            // request faults, WhenAll rethrows and no dictionary is built.
            return trialTasks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Result);
        }

        private async Task<bool> IsTrialConsumedForAccount(string account, string token, string inAppId)
        {
            return await brivoViaService.Api.IsTrialConsumed(account, inAppId, token, CancellationToken.None);
        }

        /// <summary>
        /// Get trial status from cache or from server depending if cache must be refreshed or not.
        /// In case that cache should be refreshed
        ///     In case of success result of <see cref="GetTrialStatuses"/> is saved in cache.
        ///     In case of exception we should check if we have a previous successful result saved in the cache. If so, it is used.
        ///     If we have no previous result we use the default one.
        /// In case that cache should not be refreshed than we use the previous result from cache.
        /// </summary>
        /// <param name="forceRefresh">Status is refreshed from server regardless of the time that has passed from the last refresh.</param>
        private async Task UpdateTrialAvailabilities(bool forceRefresh = false)
        {
            // Starting a new operation through CancelAndRestartOperation; the token is checked
            // after each network call in GetSubscriptionTrialAvailabilities and passed to the
            // standalone check. On cancellation no properties are set and the cache is not saved.
            // EndOperation runs in finally on every path.
            var tokenSource = BeginOperation();

            try
            {
                TrialConfiguration trialConfig = trialConfigProvider.GetTrialConfig();
                // A product premium feature disables trials just as the configuration flag does.
                // Clearing the cache here means the next enabled run fetches from the server.
                if (!trialConfig.IsTrialEnabled || applicationMode.HasAnyProductPremiumFeature)
                {
                    // If trial is disabled we exit early to prevent unnecessary calls to backend to get if trial is consumed
                    // This must be also checked after getting data from backend because config can be updated if we await for network calls
                    trialAvailabilityCache.Clear();
                    SetTrialProperties(GetEmptyTrialStatuses());
                    return;
                }

                User user = brivoViaService.User;

                string accountCache = trialAvailabilityCache.GetUser();
                if (user.Account != accountCache)
                {
                    // User from settings does not match the current one, we clear the cache
                    trialAvailabilityCache.Clear();
                }

                IEnumerable<string> inApps = SelectInAppsForTrialCheck(trialConfig);
                Dictionary<string, InAppTrialStatus> trialStatuses;

                if (trialAvailabilityCache.HasData)
                {
                    IEnumerable<string> cachedInApps = GetInAppsFromCache();
                    // Compares the two sets both ways, so a cache holding {A,B} is dropped when
                    // the configuration asks for {A} or for {A,B,C}. Duplicates and order are
                    // ignored.
                    if (cachedInApps.Except(inApps).Any() || inApps.Except(cachedInApps).Any())
                    {
                        // Inapps from the configuration do not match the cached ones, we clear the cache to force refreshing.
                        trialAvailabilityCache.Clear();
                    }
                }

                // ShouldRefresh also returns true when the cached account differs from the current
                // one. A refresh then happens even inside the one-day window.
                if (!forceRefresh && !trialAvailabilityCache.ShouldRefresh(user.Account))
                {
                    // We load the cached result since time that have passed is less than 1 day
                    trialStatuses = GetTrialStatusesFromCache(inApps);
                    SetTrialProperties(trialStatuses);
                    return;
                }

                try
                {
                    trialStatuses = await GetTrialStatuses(inApps, user, trialConfig, tokenSource.Token);
                    trialAvailabilityCache.Save(user.Account, trialStatuses);
                }
                catch (ServerUnavailableException se)
                {
                    logger.LogInfo("Failed getting is trial consumed with Exception:", se);

                    // Server unavailable falls back to the last saved result, even if it is older
                    // than a day. Any other exception goes straight to the default, where nothing
                    // is available and nothing is consumed.
                    if (trialAvailabilityCache.HasData)
                    {
                        trialStatuses = GetTrialStatusesFromCache(inApps);
                    }
                    else
                    {
                        // no network
                        trialStatuses = GetDefaultAvailability(inApps);
                    }
                }
                catch (OperationCanceledException oce)
                {
                    logger.LogWarn("Getting trial availability canceled:", oce);
                    return;
                }
                catch (System.Exception ex)
                {
                    logger.LogWarn("Failed getting is trial consumed with Exception:", ex);
                    trialStatuses = GetDefaultAvailability(inApps);
                }

                SetTrialProperties(trialStatuses);
            }
            finally
            {
                EndOperation(tokenSource);
            }
        }

        private async Task<Dictionary<string, InAppTrialStatus>> GetTrialStatuses(IEnumerable<string> inApps, User user, TrialConfiguration trialConfig, CancellationToken token)
        {
            if (trialConfig.StandaloneTrial.IsEnabled)
            {
                return await GetStandaloneTrialAvailability(trialConfig.StandaloneTrial.InApp, user, token);
            }
            else
            {
                return await GetSubscriptionTrialAvailabilities(inApps, user, token);
            }
        }

        private async Task<Dictionary<string, InAppTrialStatus>> GetSubscriptionTrialAvailabilities(IEnumerable<string> inApps, User user, CancellationToken token)
        {
            List<string> inAppsWithTrial = await GetInAppsWithTrial(inApps);
            // Computed before the early return, so in-apps without a trial are still reported as
            // unavailable and unconsumed.
            var inAppsWithoutTrial = inApps.Except(inAppsWithTrial).ToList();

            // If any of trial config InApps has a trial period
            if (!inAppsWithTrial.Any())
            {
                return GetDefaultAvailability(inApps);
            }

            Dictionary<string, bool> trialConsumptionsFromStore = await checkoutService.IsTrialConsumed(deviceIdService.GetDeviceId(), inAppsWithTrial);

            token.ThrowIfCancellationRequested();

            Dictionary<string, bool> trialConsumptionsFromBrivoVia = await GetTrialConsumptionsFromBrivoVia(user, inAppsWithTrial);

            token.ThrowIfCancellationRequested();

            // A trial is available if we did not consume the trial on the card, nor has the user consumed
            var inAppTrialsStatuses = new Dictionary<string, InAppTrialStatus>();
            foreach (string inApp in inAppsWithTrial)
            {
                // Consumed if either the store, keyed by device id, or the account reports it. So
                // a trial used on this device stays consumed for a different account. Both
                // dictionaries are indexed directly, so each must hold every in-app in
                // inAppsWithTrial, or a KeyNotFoundException is thrown.
                bool isTrialConsumed = trialConsumptionsFromStore[inApp] || trialConsumptionsFromBrivoVia[inApp];
                bool isTrialAvailable = !isTrialConsumed;
                inAppTrialsStatuses.Add(inApp, new InAppTrialStatus(isTrialAvailable, isTrialConsumed));
            }

            // InApps that do not have a trial are added all as unconsumed to prevent switching between them and have the trial consumed
            foreach (string inApp in inAppsWithoutTrial)
            {
                inAppTrialsStatuses.Add(inApp, new InAppTrialStatus(IsAvailable: false, IsConsumed: false));
            }

            return inAppTrialsStatuses;
        }

        private Dictionary<string, InAppTrialStatus> GetDefaultAvailability(IEnumerable<string> inApps)
        {
            // Distinct avoids a duplicate key exception when the configured in-app list repeats an
            // entry.
            return inApps.Distinct().ToDictionary(inApp => inApp, inApp => new InAppTrialStatus(IsAvailable: false, IsConsumed: false));
        }

        private void SetTrialProperties(Dictionary<string, InAppTrialStatus> trialAvailabilities)
        {
            // Consumption is tracked apart from availability, because the base class only receives
            // the IsAvailable flags.
            hasConsumedAnyTrial = trialAvailabilities.Values.Any(trialStatus => trialStatus.IsConsumed);

            base.SetTrialProperties(trialAvailabilities.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.IsAvailable));
        }

        private IEnumerable<string> SelectInAppsForTrialCheck(TrialConfiguration trialConfig)
        {
            if (trialConfig.StandaloneTrial.IsEnabled)
            {
                return new[] { trialConfig.StandaloneTrial.InApp };
            }
            else
            {
                var inApps = inAppsProvider.InApps();
                string featuredInApp = inAppsProvider.GetFeaturedInApp();

                return SelectPlanInAppsForTrialCheck(personalPromoAdmission.HasPersonalPromo, inApps, featuredInApp);
            }
        }

        private IEnumerable<string> SelectPlanInAppsForTrialCheck(bool hasPersonalPromo, IEnumerable<string> inApps, string featuredInApp)
        {
            // With a personal promo only the featured in-app is checked. The in-app set then
            // differs from a non-promo run, and the cache is cleared by the set comparison.
            if (hasPersonalPromo)
            {
                // Get trial info only for featured InApp
                return new[] { featuredInApp };
            }
            else
            {
                return inApps;
            }
        }

        private CancellationTokenSource BeginOperation()
        {
            return cancelAndRestartOperation.BeginOperation();
        }

        private void EndOperation(CancellationTokenSource cancellationTokenSource)
        {
            cancelAndRestartOperation.EndOperation(cancellationTokenSource);
        }

        private async Task<Dictionary<string, InAppTrialStatus>> GetStandaloneTrialAvailability(string trialInApp, User user, CancellationToken token)
        {
            bool isConsumed;

            if (user.IsLogged)
            {
                isConsumed = await brivoViaService.Api.IsTrialConsumed(user.Account, trialInApp, user.Token, token);
            }
            else
            {
                // Without a signed-in account the anonymous overload is used. Unlike the
                // subscription path, it does not assume the trial is unconsumed.
                isConsumed = await brivoViaService.Api.IsTrialConsumed(trialInApp, token);
            }

            bool isAvailable = !isConsumed;

            return new Dictionary<string, InAppTrialStatus> { { trialInApp, new InAppTrialStatus(isAvailable, isConsumed) } };
        }

        // Prevents returning null dictionary in case of errors or cancellations
        private Dictionary<string, InAppTrialStatus> GetEmptyTrialStatuses()
        {
            return new Dictionary<string, InAppTrialStatus>();
        }
    }
}
