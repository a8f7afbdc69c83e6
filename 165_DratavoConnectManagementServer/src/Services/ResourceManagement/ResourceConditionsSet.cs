/*
 * Keeps pending conditions indexed first by resource type and then by origin, so each origin has
 * at most one condition per type. A new condition from an origin replaces that origin's old one.
 * SetCondition checks a condition right away and either fires its callback or stores it.
 * TryNotify, called after a resource crosses a band, re-checks that type's conditions, removes the
 * ones that now hold, and then fires them. Conditions fire once. One lock guards the dictionaries,
 * and callbacks run after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    public class ResourceConditionsSet
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly int OriginsCount = Enum.GetNames(typeof(ResourceConditionOrigins)).Length;

        private ResourceMonitorTeleHub teleHub;

        /// <summary>
        /// This array is indexed by the integer value of ResourceTypeIds and sized by the enum's
        /// member count, so the enum values must run from 0 to count-1.
        /// </summary>
        private Dictionary<ResourceConditionOrigins, IResourceCondition>[] conditionsByResource;

        private object locker = new object();

        public ResourceConditionsSet(ResourceMonitorTeleHub teleHub)
        {
            this.teleHub = teleHub;
            conditionsByResource = new Dictionary<ResourceConditionOrigins, IResourceCondition>[ResourcesSet.ResourcesCount];

            foreach (var resourceType in ResourcesSet.Types)
            {
                conditionsByResource[(int)resourceType] = new Dictionary<ResourceConditionOrigins, IResourceCondition>();
            }
        }

        public void CleanCondition(
            ResourceConditionOrigins origin
        )
        {
            lock (locker)
            {
                CleanConditionInternal(origin);
            }
        }

        public void CleanConditions(IEnumerable<ResourceConditionOrigins> origins)
        {
            lock (locker)
            {
                foreach (var origin in origins)
                {
                    CleanConditionInternal(origin);
                }
            }
        }

        public void SetCondition(
            IResourceCondition condition,
            IResourcesState resourcesState
        )
        {
            // A null condition also lands here, even though ResourceMonitor already filters out
            // nulls.
            if (condition == null || condition.RelatedResources == null)
                throw new ArgumentException("RelatedResources are not specified");

            IResourceCondition conditionToNotify = null;

            lock (locker)
            {
                var origin = condition.Origin;

                // Any earlier condition from this origin is removed from every type first. This
                // way no stale entry stays behind, whether the new condition fires at once or is
                // stored.
                CleanConditionInternal(origin);
                // A predicate that already holds is never stored. Its callback runs after the lock
                // is released.
                if (CheckConditionThreadNotSafe(condition, resourcesState))
                {
                    conditionToNotify = condition;
                }
                else
                {
                    SetConditionInternal(condition);
                }
            }

            if (conditionToNotify != null)
            {
                NotifyConditionThreadNotSafe(conditionToNotify);
            }
        }

        public void TryNotify(ResourceTypeIds resourceTypeId, IResourcesState resourcesState)
        {
            var conditionsToNotify = new List<IResourceCondition>();

            lock (locker)
            {
                // Matches are collected first and removed after the loop, because removing from a
                // dictionary while enumerating its Values would throw.
                foreach (var condition in conditionsByResource[(int)resourceTypeId].Values)
                {
                    if (CheckConditionThreadNotSafe(condition, resourcesState))
                    {
                        conditionsToNotify.Add(condition);
                    }
                }

                foreach (var condition in conditionsToNotify)
                {
                    // The origin is removed from every type, so a condition registered under
                    // several types fires only once.
                    CleanConditionInternal(condition.Origin);
                }
            }

            foreach (var condition in conditionsToNotify)
            {
                // Callbacks run outside the lock, so their work does not block other threads that
                // are changing resources or conditions.
                NotifyConditionThreadNotSafe(condition);
            }
        }

        public string AllConditionsState(IResourcesState state)
        {
            lock (locker)
            {
                var report = new AllConditionsReport();

                // Only non-empty per-type dictionaries appear in the report. A condition linked to
                // several types is listed under each of them.
                foreach (var resourceType in ResourcesSet.Types)
                {
                    var perResourceCondition = conditionsByResource[(int)resourceType];

                    if (perResourceCondition != null && perResourceCondition.Any())
                    {
                        var info = new Dictionary<ResourceConditionOrigins, AllConditionsReport.ConditionInfo>();

                        foreach (var condition in perResourceCondition.Values)
                        {
                            var conditionReport = new AllConditionsReport.ConditionInfo()
                            {
                                Origin = condition.Origin,
                                RelatedResources = condition.RelatedResources,
                                ConditionMeet = condition.CheckConditionHandler(state)
                            };

                            info[condition.Origin] = conditionReport;
                        }

                        report.Info[resourceType] = info;
                    }
                }

                // The report is serialized with System.Text.Json.
                var report1 = JsonSerializer.Serialize(report);

                return report1;
            }
        }

        private bool CheckConditionThreadNotSafe(
            IResourceCondition conditionToCheck,
            IResourcesState resourcesState
        )
        {
            if (conditionToCheck == null) return false;

            try
            {
                // A predicate that throws is logged and counted as a failure, then treated as
                // false. In SetCondition the condition is then stored, and in TryNotify it stays
                // registered.
                if (conditionToCheck.CheckConditionHandler(resourcesState)) return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to check condition for {ResourceConditionOrigins}", conditionToCheck.Origin);
                // teleHub may be null, and then the failure is only logged.
                teleHub?.CountFailure();
            }

            return false;
        }

        private void NotifyConditionThreadNotSafe(IResourceCondition conditionToNotify)
        {
            if (conditionToNotify == null) return;

            try
            {
                // A failing callback is logged and counted but not rethrown, so the remaining
                // callbacks in TryNotify still run.
                conditionToNotify.Callback();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to notify {ResourceConditionOrigins}", conditionToNotify.Origin);
                teleHub?.CountFailure();
            }
        }

        private void CleanConditionInternal(ResourceConditionOrigins origin)
        {
            // Every type is scanned because only the origin is known, not the types the condition
            // was registered under.
            foreach (var resourceType in ResourcesSet.Types)
            {
                conditionsByResource[(int)resourceType].Remove(origin);
            }
        }

        private void SetConditionInternal(IResourceCondition condition)
        {
            var conditionOrigin = condition.Origin;

            foreach (var relatedResource in condition.RelatedResources)
            {
                // If a type appears twice in RelatedResources, the second write overwrites the
                // same entry.
                conditionsByResource[(int)relatedResource][conditionOrigin] = condition;
            }
        }
    }
}
