using System.Timers;
using Timer = System.Timers.Timer;

namespace Dratavo.Connect.Common;

/// <summary>
/// Timer wrapper that serializes configuration and start/stop calls with a lock.
/// </summary>
public class SuperSafeTimer
{
    /// <summary>
    /// The lock guards only configuration and Start, Stop and Restart; the Elapsed handlers run
    /// outside it, on thread-pool threads.
    /// </summary>
    private Timer Timer { get; } = new();

    /// <summary>
    /// The event to be triggered at the timer's interval.
    /// </summary>
        public event ElapsedEventHandler Elapsed
    {
        add => Timer.Elapsed += value;
        remove => Timer.Elapsed -= value;
    }

    private readonly object timerLock = new();

    /// <summary>
    /// The interval between triggering the elapsed event.
    /// </summary>
    public double Interval
    {
        // Reads skip the lock, so a read racing a write can see the old interval.
        get => Timer.Interval;
        set
        {
            lock (timerLock)
            {
                Timer.Interval = value;
            }
        }
    }

    /// <summary>
    /// Stop executing
    /// </summary>
    public void Stop()
    {
        lock (timerLock)
            Timer.Stop();
    }

    /// <summary>
    /// Start execution
    /// </summary>
    public void Start()
    {
        lock (timerLock)
            Timer.Start();
    }

    /// <summary>
    /// Restart execution
    /// </summary>
    public void Restart()
    {
        lock (timerLock)
        {
            // Stopping and starting under one lock restarts the interval countdown without another
            // caller slipping a Start or Stop in between.
            Timer.Stop();
            Timer.Start();
        }
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
        // Disposal is not locked, so it can race with Start or Stop on another thread.
        Timer.Dispose();
    }
}
