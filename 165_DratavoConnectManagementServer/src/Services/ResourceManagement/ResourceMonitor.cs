/*
 * Tracks the consumed amount of each resource type and fires registered conditions when those
 * amounts change. Construction builds one Resource per type from configuration and refuses to
 * start if any type ends up with a zero threshold. ChangeResource and SetResource update telemetry
 * and the stored value. Only when the update crosses a band do they ask ResourceConditionsSet to
 * re-check that type's conditions against the live ResourcesSet. Public operations log a failure
 * and then rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Options;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.Telemetry;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    public class ResourceMonitor : IResourceMonitor, IResourceTracker
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private ResourcesConfiguration configuration;

        private ResourceMonitorTeleHub teleHub;

        private ResourcesSet resourcesSet;

        private ResourceConditionsSet resourceConditionsSet;

        public ResourceMonitor(
            ITelemetryService telemetryService,
            IOptions<ResourcesConfiguration> configOption)
        {
            // The hub is fetched first because both the conditions set and InitializeResources use
            // it.
            teleHub = telemetryService.GetTelemetryHub<ResourceMonitorTeleHub>(ResourceMonitorTeleHub.HubId);

            resourceConditionsSet = new ResourceConditionsSet(teleHub);
            InitializeResources(configOption.Value);

            // This rejects, for example, a type configured with Threshold 0 and
            // ThresholdCpuMultiplier 0.
            foreach (var resource in resourcesSet.Resources)
            {
                if (resource.Description.Threshold == 0)
                {
                    throw new Exception($"Resource {resource.TypeId} is not configured, its threshold is 0");
                }
            }
        }

        public void ChangeResource(ResourceTypeIds id, long delta)
        {
            try
            {
                teleHub?.Change(id, delta);

                // Change is called on the array element itself. Resource is a struct, so calling
                // it through a copy would update the copy and leave the stored value unchanged.
                if (resourcesSet.Resources[(int)id].Change(delta, out var newVal))
                {
                    // Conditions are checked against the live set, so other threads may change
                    // values while the predicates read them.
                    resourceConditionsSet.TryNotify(id, resourcesSet);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to change a resource {ResourceTypeIds} by the delta {Delta}", id, delta);
                throw;
            }
        }

        public void SetResource(ResourceTypeIds id, long newVal)
        {
            try
            {
                // The telemetry gauge is set to the absolute value, where ChangeResource applies a
                // delta.
                teleHub?.SetGauge(id, newVal);

                if (resourcesSet.Resources[(int)id].Set(newVal))
                {
                    resourceConditionsSet.TryNotify(id, resourcesSet);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to set a value {NewVal} to the resource {ResourceTypeIds}", newVal, id);
                throw;
            }
        }

        public void CleanCondition(ResourceConditionOrigins origin)
        {
            try
            {
                resourceConditionsSet.CleanCondition(origin);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to clean a condition from the origin {ResourceConditionOrigins}", origin);
                throw;
            }
        }

        public void CleanConditions(IEnumerable<ResourceConditionOrigins> origins)
        {
            try
            {
                resourceConditionsSet.CleanConditions(origins);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to clean a conditions");
                throw;
            }
        }

        public void SetCondition(IResourceCondition condition)
        {
            // A null condition is ignored, not rejected.
            if (condition == null)
                return;

            try
            {
                resourceConditionsSet.SetCondition(condition, resourcesSet);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to set a condition");
                throw;
            }
        }


        public void SetConditions(IEnumerable<IResourceCondition> conditions)
        {
            if (conditions == null)
                return;

            foreach (var condition in conditions)
            {
                // Conditions are set one at a time. One that already holds fires before the next
                // is registered, and an exception stops the loop while the earlier conditions stay
                // set.
                SetCondition(condition);
            }
        }

        public IResourcesState GetSnapshot()
        {
            try
            {
                // Each value is copied, so the result stops changing. The values are still read
                // one by one, not as a single atomic picture.
                return new ResourcesSnapshot(resourcesSet);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get a snapshot");
                throw;
            }
        }

        public void ConsumeResourcesForMsIncomingQueueMessageIfRequired(IncomingManagementServerMessage incomingMessage)
        {
            const uint requestIdMax = int.MaxValue;

            if (incomingMessage?.ActionResponse != null
                && incomingMessage.ActionResponse.RequestId > requestIdMax)
            {
                // The message is counted as one queued message. The handler attached below holds
                // ReleaseResources and a -1 entry for the same type, so releasing it brings the
                // count back.
                ChangeResource(ResourceTypeIds.MsIncomingQueueMessages, 1);

                incomingMessage.ConsumedResources = new ConsumedResourcesHandler(
                    ReleaseResources,
                    new[] { new ConsumedResource(ResourceTypeIds.MsIncomingQueueMessages, -1) }
                );
            }
        }

        public string AllConditionsState()
        {
            return resourceConditionsSet.AllConditionsState(resourcesSet);
        }

        private void ReleaseResources(IEnumerable<ConsumedResource> consumedResources)
        {
            if (consumedResources == null)
                return;

            foreach (var consumedResource in consumedResources)
            {
                // Each entry's Value is applied as a delta, so release entries carry negative
                // values such as -1.
                ChangeResource(consumedResource.TypeId, consumedResource.Value);
            }
        }

        private void InitializeResources(ResourcesConfiguration config)
        {
            resourcesSet = new ResourcesSet();

            foreach (var typeId in ResourcesSet.Types)
            {
                var conf = config.ResourceConfiguration?.FirstOrDefault(x => x.TypeId == typeId);
                // Environment.ProcessorCount feeds the per-processor part of the threshold.
                var description = new ResourceDescription(conf, Environment.ProcessorCount);
                resourcesSet.Resources[(int)typeId] = new Resource(typeId, description);

                // Each type's effective threshold is published to telemetry at startup.
                teleHub?.SetThreshold(typeId, description?.Threshold);
            }
        }
    }
}
