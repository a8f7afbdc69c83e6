/*
 * Keeps one process-wide instance that holds two optional repeating timers and a device
 * percentage. It picks a random subset of a device dictionary and passes each chosen key to an
 * alert action supplied by the caller. Set percentageOfDevice before calling
 * SendRandomAlertsAsync, because at its default of 0 no device is chosen.
 */
namespace Dratavo.Connect.Simulators.Common;

using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public sealed class SimulatorAlertsHandler
{
    /// <summary>
    /// Holds the single shared instance.
    /// </summary>
    private static SimulatorAlertsHandler instance = null;
    private static readonly object _lock = new();
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    public int percentageOfDevice;
    public System.Timers.Timer alertsTimer;
    public System.Timers.Timer eventsTimer;

    public static SimulatorAlertsHandler Instance
    {
        get
        {
            lock (_lock)
            {
                // The lock makes sure the instance is created only once, even when several threads
                // ask at the same time. Later calls still take the lock on every read.
                return instance ??= new SimulatorAlertsHandler();
            }
        }
    }

    public void InitAlerts(int alertTimePeriod = 0)
    {
        if (alertTimePeriod > 0)
        {
            // The period is in seconds and Timer takes milliseconds, so 30 becomes 30000. A zero
            // or negative period takes the else branch and creates no timer.
            alertsTimer = new System.Timers.Timer(alertTimePeriod * 1000);
            alertsTimer.Enabled = true;
            Log.Information("Random Alerts handler initialized (every {Period} seconds)", alertTimePeriod);
        }
        else
        {
            Log.Information("No Error alerts enabled");
        }
    }

    public void InitEvents(int timePeriodSec = 0)
    {
        if (timePeriodSec > 0)
        {
            eventsTimer = new System.Timers.Timer(timePeriodSec * 1000);
            eventsTimer.Enabled = true;
            Log.Information("Random RPC Events handler initialized (every {Period} seconds)", timePeriodSec);
        }
        else
        {
            Log.Information("No RPC events enabled");
        }
    }

    private HashSet<int> GetRandomDeviceIndices(int max, int percentage)
    {
        // Calculate target count, rounded up and at most max
        var target = Math.Min(Math.Ceiling(max * (percentage / 100.0)), max);
        var indices = new HashSet<int>();
        var rand = new Random();
        // Draws repeat until the set holds target distinct indices, and a duplicate draw adds
        // nothing. Example: max 7 and percentage 30 give ceil(2.1) = 3 indices in 0..6. Max 0 or
        // percentage 0 give a target of 0, so the loop never calls Next.
        while (indices.Count < target)
        {
            var idx = rand.Next(max);
            indices.Add(idx);
        }
        return indices;
    }

    public async Task SendRandomAlertsAsync<T>(IDictionary<string, T> devices, Action<string> alertFunction)
    {
        var selectedIndices = GetRandomDeviceIndices(devices.Count, percentageOfDevice);

        // Indices follow the dictionary's enumeration order, so a selected index maps to whichever
        // key sits at that position. The method awaits nothing, so every action call has finished
        // before the task is returned.
        var index = 0;
        foreach (var kv in devices)
        {
            if (selectedIndices.Contains(index))
            {
                alertFunction.Invoke(kv.Key);
            }
            index++;
        }
    }
}
