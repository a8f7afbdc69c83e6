/*
 * Telemetry hub for the resource monitor. On activation it creates a failure counter and, for each
 * ResourceTypeIds value, a gauge for the consumed amount and an up-down metric for its threshold.
 * The per-type metrics are stored in arrays indexed by the enum's integer value. The public
 * methods forward values into those metrics by type.
 */
using System;
using System.Linq;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    public class ResourceMonitorTeleHub : TelemetryHub
    {
        public const string HubId = "ResourceMonitor";

        public override string Id => HubId;

        private ICounterMetricTracker[] knownMetrics = new ICounterMetricTracker[ResourcesSet.ResourcesCount];

        private ICounterMetricTracker[] knownMetricsThresholds = new ICounterMetricTracker[ResourcesSet.ResourcesCount];

        private ICounterMetricTracker failures;

        protected override void OnActivate()
        {
            failures = BuildSimpleCounterMetric("Failures", MetricsTypes.Counter);

            var enumType = typeof(ResourceTypeIds);

            foreach (ResourceTypeIds resourceTypeId in Enum.GetValues(enumType))
            {
                string name = null;

                var metricId = resourceTypeId.ToString();
                // FirstOrDefault keeps only the member declared on the enum itself, matched by its
                // name.
                var member = enumType
                    .GetMember(metricId)
                    .FirstOrDefault(m => m.DeclaringType == enumType);

                // A CommonMetricInfoAttribute on the enum member supplies the metric name.
                // Otherwise the member name is used.
                if (member?.GetCustomAttributes(typeof(CommonMetricInfoAttribute), false) is { Length: > 0 } attributes)
                {
                    name = ((CommonMetricInfoAttribute)attributes[0]).Name;
                }

                name ??= metricId;

                var resourceMetric = BuildSimpleCounterMetric(name, MetricsTypes.Gauge);
                knownMetrics[(int)resourceTypeId] = resourceMetric;

                // The threshold metric reuses the resource metric's name with the suffix
                // _Threshold.
                var thresholdMetric = BuildSimpleCounterMetric(name + "_Threshold", MetricsTypes.UpDown);
                knownMetricsThresholds[(int)resourceTypeId] = thresholdMetric;
            }
        }

        public void SetThreshold(ResourceTypeIds resourceTypeId, long? value)
        {
            // A null threshold is published as 0.
            var valueCasted = value ?? 0;
            knownMetricsThresholds[(int)resourceTypeId].SetGauge(valueCasted);
        }

        public void SetGauge(ResourceTypeIds resourceTypeId, long value)
        {
            knownMetrics[(int)resourceTypeId].SetGauge(value);
        }

        public void Change(ResourceTypeIds resourceTypeId, long value)
        {
            knownMetrics[(int)resourceTypeId].Change(value);
        }

        public void CountFailure()
        {
            failures.Increment();
        }
    }
}
