// Stands in for OpenTelemetry.Instrumentation.EventCounters: AddEventCountersInstrumentation and its
// options. An EventListener turns on the EventCounters of the named event sources and publishes
// every counter it sees as an observable gauge of the meter "OpenTelemetry.Instrumentation.EventCounters"
// named "ec.<source>.<counter>".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Diagnostics.Tracing;
using OpenTelemetry.Instrumentation.EventCounters;

namespace OpenTelemetry.Instrumentation.EventCounters
{
    public class EventCountersInstrumentationOptions
    {
        internal HashSet<string> EventSourceNames { get; } = new HashSet<string>(StringComparer.Ordinal);

        public int RefreshIntervalSecs { get; set; } = 1;

        public void AddEventSources(params string[] names)
        {
            foreach (var name in names)
            {
                EventSourceNames.Add(name);
            }
        }
    }

    internal sealed class EventCountersListener : EventListener
    {
        internal const string MeterName = "OpenTelemetry.Instrumentation.EventCounters";

        private static readonly Meter Meter = new Meter(MeterName);
        private readonly ConcurrentDictionary<string, double> values = new ConcurrentDictionary<string, double>();
        private readonly EventCountersInstrumentationOptions options;
        private readonly List<EventSource> pendingSources = new List<EventSource>();

        public EventCountersListener(EventCountersInstrumentationOptions options)
        {
            this.options = options;
            // Sources created before this constructor finished were queued by OnEventSourceCreated.
            lock (pendingSources)
            {
                foreach (var source in pendingSources)
                {
                    Enable(source);
                }
                pendingSources.Clear();
            }
        }

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            // The base constructor reports existing sources before options is assigned.
            if (options == null)
            {
                lock (pendingSources)
                {
                    pendingSources.Add(eventSource);
                }
                return;
            }

            Enable(eventSource);
        }

        private void Enable(EventSource eventSource)
        {
            if (options.EventSourceNames.Contains(eventSource.Name))
            {
                EnableEvents(eventSource, EventLevel.Critical, EventKeywords.None,
                    new Dictionary<string, string> { ["EventCounterIntervalSec"] = options.RefreshIntervalSecs.ToString() });
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            if (eventData.EventName != "EventCounters" || eventData.Payload == null || eventData.Payload.Count == 0
                || eventData.Payload[0] is not IDictionary<string, object> payload
                || !payload.TryGetValue("Name", out var counterName))
            {
                return;
            }

            // Mean for polling counters, Increment for incrementing counters.
            var value = payload.TryGetValue("Increment", out var increment) ? increment
                : payload.TryGetValue("Mean", out var mean) ? mean : null;
            if (value == null)
            {
                return;
            }

            var instrumentName = $"ec.{eventData.EventSource.Name}.{counterName}";
            if (values.TryAdd(instrumentName, Convert.ToDouble(value)))
            {
                Meter.CreateObservableGauge(instrumentName, () => values[instrumentName]);
            }
            else
            {
                values[instrumentName] = Convert.ToDouble(value);
            }
        }
    }
}

namespace OpenTelemetry.Metrics
{
    public static class MeterProviderBuilderExtensions
    {
        public static MeterProviderBuilder AddEventCountersInstrumentation(this MeterProviderBuilder builder,
            Action<EventCountersInstrumentationOptions> configure = null)
        {
            var options = new EventCountersInstrumentationOptions();
            configure?.Invoke(options);
            // The listener lives as long as the process, like the meter provider it feeds.
            builder.AddInstrumentation(() => new EventCountersListener(options));
            return builder.AddMeter(EventCountersListener.MeterName);
        }
    }
}
