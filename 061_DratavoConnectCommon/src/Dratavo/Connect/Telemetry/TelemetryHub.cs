/*
 * Base class for telemetry hubs. Activate creates, under a lock, a Meter named after the hub's Id
 * and then calls OnActivate, where subclasses build their trackers through
 * BuildSimpleCounterMetric. In test mode the trackers are SimpleCounterMetricDummy objects whose
 * totals State collects; otherwise they are SimpleCounterMetric instruments on the Meter. Dispose
 * releases the Meter and clears the trackers.
 */
using System.Diagnostics.Metrics;

namespace Dratavo.Connect.Telemetry;

public abstract class TelemetryHub : ITelemetryHub, IDisposable
{
	public const byte UselessFlag = 13;

	public abstract string Id { get; }
    public virtual bool TracesSource => false;

    private Dictionary<string, ICounterMetricTracker> counterMetricReaders = [];

	private Meter Meter { get; set; }

	private object syncObj = new object();
	private bool testMode = false;
	private bool activated = false;

	public void Activate()
	{
		lock (syncObj)
		{
			// Further Activate calls do nothing, so the Meter and the metrics are built once per
			// hub object.
			if (activated == false)
			{
				activated = true;
				Meter = new Meter(this.Id);
                OnActivate();
			}
		}
	}

	public void SetTestMode()
	{
		testMode = true;
		OnActivate();
	}

	public TelemetryHubState State
	{
		get
		{
			TelemetryHubState state = new TelemetryHubState();
			state.HubId = this.Id;
			foreach (var item in counterMetricReaders.Values)
            {
                // Only test-mode trackers keep readable totals, so State lists no metrics outside
                // test mode.
                if (item is SimpleCounterMetricDummy realItem)
                {
                    state.MetricsStates.Add(realItem.State);
                }
            }
            return state;
		}
	}

    protected virtual void OnActivate()
	{ }

	protected ICounterMetricTracker BuildSimpleCounterMetric(string metricId, MetricsTypes typesSet)
	{
		if (testMode)
		{
			var result = new SimpleCounterMetricDummy(Id + "_" + metricId, typesSet);
			// Keyed by metricId without the hub prefix; building the same id again replaces the
			// earlier tracker in this map.
			counterMetricReaders[metricId] = result;
			return result;
		}
		else
		{
			lock (syncObj)
			{
				var result = new SimpleCounterMetric(Id + "_" + metricId, Meter, typesSet);
				counterMetricReaders[metricId] = result;
                return result;
			}
		}
	}

	public void Dispose()
	{
		lock (syncObj)
		{
			Meter?.Dispose();
			counterMetricReaders.Clear();

		}
	}
}

public class TelemetryHubState
{
	public string HubId { get; set; }
	public List<TelemetryMetricState> MetricsStates { get; set; } = [];
}
