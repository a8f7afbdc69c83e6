/*
 * Counts running database maintenance processes per mode and charges or refunds DbRelatedWorkers
 * resources whenever the highest active mode changes. StartMaintenanceProcess moves up to a
 * stronger requested mode and counts the process, while CompleteMaintenanceProcess uncounts it
 * and, once the last process of the highest mode ends, drops to the strongest mode still running.
 * Each mode change looks up its resource delta in the transitions table and passes it to the
 * handler. The counters and current mode are shared and changed only under one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dratavo.Connect.Common.ResourceManagement;
using log4net;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    internal class DbMaintenanceModeTracker
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType!);

        /// <summary>
        /// Strongest mode first, so GetHighestMode stops at the first mode that still has running
        /// processes and reaches Nothing last.
        /// </summary>
        private static readonly IReadOnlyList<MaintenanceModes> maintenanceModesReversed =
            Enum.GetValues(typeof(MaintenanceModes)).Cast<MaintenanceModes>().Reverse().ToArray();

        private readonly object maintenanceProcessesLocker = new();

        // need to store int values, because declared data structure are readonly
        // and doesn't support ++
        private readonly int[] activeDbMaintenanceProcesses = new int[2];
        /// <summary>
        /// Values are deltas between modes, so any path between two modes nets the same amount.
        /// With a penalty of 3 and a threshold of 10, Nothing to Soft consumes 3, Soft to Hard
        /// consumes 6 more, and Hard to Nothing returns 9.
        /// </summary>
        private Dictionary<(MaintenanceModes from, MaintenanceModes to), long> transitions;
        private MaintenanceModes currentHighestActiveMode;
        private Action<ResourceTypeIds, long> consumeResourcesHandler;

        public DbMaintenanceModeTracker(IResourcesState resourcesInfo, Action<ResourceTypeIds, long> consumeResourcesHandler)
        {
            this.consumeResourcesHandler = consumeResourcesHandler;

            var sp = resourcesInfo[ResourceTypeIds.DbRelatedWorkers].Description.SoftMaintenancePenalty;
            var hp = resourcesInfo[ResourceTypeIds.DbRelatedWorkers].Description.Threshold - 1;

            this.transitions = new Dictionary<(MaintenanceModes, MaintenanceModes), long>
            {
                { (from: MaintenanceModes.Nothing, to: MaintenanceModes.Soft), sp },
                { (from: MaintenanceModes.Soft, to: MaintenanceModes.Nothing), -1 * sp },

                { (from: MaintenanceModes.Nothing, to: MaintenanceModes.Hard), hp },
                { (from: MaintenanceModes.Hard, to: MaintenanceModes.Nothing), -1 * hp },

                { (from: MaintenanceModes.Soft, to: MaintenanceModes.Hard), hp - sp },
                { (from: MaintenanceModes.Hard, to: MaintenanceModes.Soft), sp - hp },
            };
        }

        public bool StartMaintenanceProcess(MaintenanceModes requestedMode)
        {
            // DonothingMode used when not all checks are passed but we still want to return resources
            if (requestedMode == MaintenanceModes.Nothing)
            {
                // Nothing requests are not counted, and false tells the caller that no process was
                // started.
                return false;
            }

            lock (this.maintenanceProcessesLocker)
            {
                // A weaker or equal request only raises its counter; no resources move while a
                // stronger mode already covers it.
                if (this.currentHighestActiveMode < requestedMode)
                {
                    this.currentHighestActiveMode = this.MakeTransitionThreadNotSafe(this.currentHighestActiveMode, requestedMode);
                }

                // Non-Nothing modes map to slots 0 and 1 through (int)mode - 1.
                this.activeDbMaintenanceProcesses[(int)requestedMode - 1]++;
            }

            return true;
        }

        public void CompleteMaintenanceProcess(MaintenanceModes completedMode)
        {
            if (completedMode == MaintenanceModes.Nothing)
            {
                return;
            }

            lock (this.maintenanceProcessesLocker)
            {
                this.activeDbMaintenanceProcesses[(int)completedMode - 1]--;

                // Finishing a weaker mode never changes the current mode. If Hard ends while Soft
                // processes remain, the tracker steps down to Soft and refunds the difference
                // between the two costs.
                if (this.currentHighestActiveMode == completedMode && this.activeDbMaintenanceProcesses[(int)this.currentHighestActiveMode - 1] == 0)
                {
                    var highestActiveMode = this.GetHighestMode();
                    this.currentHighestActiveMode = this.MakeTransitionThreadNotSafe(this.currentHighestActiveMode, highestActiveMode);
                }
            }
        }

        /// <summary>
        /// Callers must hold the lock. A pair missing from the table logs and throws before the
        /// handler runs, so the current mode stays unchanged.
        /// </summary>
        private MaintenanceModes MakeTransitionThreadNotSafe(MaintenanceModes from, MaintenanceModes to)
        {
            if (this.transitions.TryGetValue((from, to), out var consumeResourceCost))
            {
                this.consumeResourcesHandler(ResourceTypeIds.DbRelatedWorkers, consumeResourceCost);
                return to;
            }
            else
            {
                var errorMessage = $"Unknown transation from {from} to {to}";
                Log.Error(errorMessage);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Nothing ends the search even when no counter is positive.
        /// </summary>
        private MaintenanceModes GetHighestMode()
        {
            foreach (var mode in maintenanceModesReversed)
            {
                if (mode == MaintenanceModes.Nothing || this.activeDbMaintenanceProcesses[(int)mode - 1] > 0)
                {
                    return mode;
                }
            }

            return MaintenanceModes.Nothing;
        }
    }
}
