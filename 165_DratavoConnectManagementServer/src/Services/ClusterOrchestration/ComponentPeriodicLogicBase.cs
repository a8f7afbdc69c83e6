/*
 * Base for cluster logic that runs in periodic ticks between an activate call and a deactivate
 * call. One SemaphoreSlim guards the isRunning and isActivated flags. ActivateAsync sets isRunning
 * before the subclass activation hook runs and sets isActivated only after the hook finishes;
 * DeactivateAsync clears both flags before the deactivation hook runs. ProcessLogicTickAsync
 * returns null while the logic is not running, and otherwise returns the subclass tick result.
 * Subclasses split their work with RunAsStepAsync, announce mode changes through the events, and
 * use the shared helpers to sync component records from storage and to evaluate maintenance mode.
 */
using Serilog;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Extensions;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
    public abstract class ComponentPeriodicLogicBase
    {
        /// <summary>
        /// isRunning gates ticks and steps, while isActivated turns true only after
        /// ProcessLogicActivatedAsync completes, so IsActivated can be false while the logic is
        /// already running.
        /// </summary>
        private bool isActivated;
        private bool isRunning;
        private bool maintenanceModeLastValue;
        /// <summary>
        /// Held only around flag reads and writes and never across hooks, ticks or steps, so those
        /// may call back into this class without waiting on it.
        /// </summary>
        private readonly SemaphoreSlim syncObj = new SemaphoreSlim(1, 1);
        protected IDateTimeProvider DateTimeProvider { get; }
        protected IClusterOrchestrationStorage ClusterStorage { get; }
        protected ClusterComponentInfo MyInfo { get; }

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public abstract string LogicId { get; }

        protected ComponentPeriodicLogicBase(ClusterComponentInfo myInfo, IClusterOrchestrationStorage clusterStorage, IDateTimeProvider dateTimeProvider)
        {
            DateTimeProvider = dateTimeProvider;
            ClusterStorage = clusterStorage;

            MyInfo = myInfo;
        }

        public bool IsActivated => isActivated;

        public virtual async Task ActivateAsync()
        {
            using (await syncObj.LockAsync().ConfigureAwait(false))
            {
                // A second ActivateAsync returns at once if the logic is already running,
                // including while an earlier activation hook is still in flight, so the hook runs
                // once per activation.
                if (isRunning)
                {
                    return;
                }

                isRunning = true;
            }

            // If this hook throws, isRunning stays true and isActivated stays false, so
            // DeactivateAsync is required before activation can run again.
            await ProcessLogicActivatedAsync().ConfigureAwait(false);

            using (await syncObj.LockAsync().ConfigureAwait(false))
            {
                isActivated = true;
            }
        }

        public async Task<int?> ProcessLogicTickAsync()
        {
            // The running check releases the lock before the tick runs, so DeactivateAsync can
            // complete while a tick is still executing.
            using (await syncObj.LockAsync().ConfigureAwait(false))
            {
                if (!isRunning)
                {
                    return null;
                }
            }

            try
            {
                return await ProcessLogicTickInternalAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during tick processing for {S} logic", LogicId);
                throw;
            }
        }

        public async Task DeactivateAsync()
        {
            using (await syncObj.LockAsync().ConfigureAwait(false))
            {
                if (!isRunning)
                {
                    return;
                }

                // Both flags are cleared before the deactivation hook runs, so any tick or step
                // that starts after this point sees the logic as stopped.
                isRunning = false;
                isActivated = false;
            }

            await ProcessLogicDeactivatedAsync().ConfigureAwait(false);
        }

        protected abstract Task<int?> ProcessLogicTickInternalAsync();

        protected virtual Task ProcessLogicActivatedAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task ProcessLogicDeactivatedAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true only if the logic was running before the step and is still running after
        /// it. A false result tells the caller that the logic stopped or that the step threw;
        /// exceptions are logged and turned into false.
        /// </summary>
        protected async Task<bool> RunAsStepAsync(string stepName, Func<Task> step)
        {
            try
            {
                using (await syncObj.LockAsync().ConfigureAwait(false))
                {
                    if (!isRunning)
                    {
                        return false;
                    }
                }

                await step().ConfigureAwait(false);

                using (await syncObj.LockAsync().ConfigureAwait(false))
                {
                    // Re-checking after the step catches a DeactivateAsync that completed while
                    // the step was executing.
                    return isRunning;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to run a logic step, step id = '{StepName}'", stepName);
                return false;
            }
        }

        public event Action OnChangeLogicToBossFight;

        protected void FireChangeLogicToBossFight()
        {
            OnChangeLogicToBossFight?.Invoke();
        }

        public event Action<IBossDbLock> OnChangeLogicToBossMode;

        protected void FireChangeLogicToBossMode(IBossDbLock dbLock)
        {
            OnChangeLogicToBossMode?.Invoke(dbLock);
        }

        public event Action OnChangeLogicToStandbyMode;

        protected void FireChangeLogicToStandbyMode()
        {
            OnChangeLogicToStandbyMode?.Invoke();
        }

        public event Action<IBossDbLock> OnChangeLogicToStandaloneMode;

        protected void FireChangeLogicToStandaloneMode(IBossDbLock dbLock)
        {
            OnChangeLogicToStandaloneMode?.Invoke(dbLock);
        }

        public event Func<List<ClusterComponentInfo>, Task> OnComponentListUpdatedAsync;

        /// <summary>
        /// Handlers are awaited. With several subscribers, the multicast invocation returns only
        /// the last handler's Task, so only that Task is awaited.
        /// </summary>
        protected async Task FireComponentListUpdatedAsync(List<ClusterComponentInfo> infos)
        {
            if (OnComponentListUpdatedAsync != null)
            {
                await OnComponentListUpdatedAsync(infos);
            }
        }

        /// <summary>
        /// Passes this component's id and current mode to the storage sync call, notifies
        /// subscribers with the returned list, and then hands the same list back.
        /// </summary>
        protected async Task<List<ClusterComponentInfo>> SyncComponentsInfosAndUpdateMyModeAsync()
        {            
            var components = await ClusterStorage.SyncManagementServersInfoAsync(MyInfo.ComponentId, componentMode: MyInfo.ComponentMode).ConfigureAwait(false);
            await FireComponentListUpdatedAsync(components);

            return components;
        }

        /// <summary>
        /// Returns false when this component has no record in the list or its record is not
        /// IsValid, logging a fatal entry that holds the record text or "absent".
        /// </summary>
        protected bool IsMyDbInfoCorrect(List<ClusterComponentInfo> allComponents)
        {
            var myinfo = allComponents.FirstOrDefault(x => x.ComponentId == MyInfo.ComponentId);

            if (myinfo == null || !myinfo.IsValid)
            {
                var infoToLog = myinfo == null ? "absent" : myinfo.ToString();

                Log.Fatal("Database is corrupted or not accessible. Loaded instance information is: {InstanceInfo}", infoToLog);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Maintenance is active if either the local end time or the boss's MaintenanceFinishTime
        /// is still in the future of the provider's UtcNow. Example: a local end time 10 seconds
        /// ago and a boss end time 30 seconds ahead give true.
        /// </summary>
        protected bool IsMaintenanceModeActive(DateTimeOffset? maintenanceModeEnabledUpToTime, ClusterComponentInfo bossInfo)
        {
            var timestamp = DateTimeProvider.UtcNow;

            var localResult = maintenanceModeEnabledUpToTime.HasValue && (maintenanceModeEnabledUpToTime.Value - timestamp).TotalSeconds > 0;
            var bossResult = bossInfo != null && bossInfo.MaintenanceFinishTime.HasValue && (bossInfo.MaintenanceFinishTime.Value - timestamp).TotalSeconds > 0;

            var result = localResult || bossResult;

            // OnExitMaintenanceMode fires only on a true-to-false change between consecutive
            // calls. Every call updates maintenanceModeLastValue, and the first call cannot fire
            // the event because the field starts false.
            if (maintenanceModeLastValue && !result)
            {
                OnExitMaintenanceMode?.Invoke();
            }

            maintenanceModeLastValue = result;
            return result;
        }

        public event Action OnExitMaintenanceMode;
    }
}
