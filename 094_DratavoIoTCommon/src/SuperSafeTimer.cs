/*
 * Wraps a System.Timers.Timer so that setting the interval, starting, stopping and restarting all
 * run under one lock, which makes Restart's stop-then-start a single step relative to the other
 * calls.
 */
using System.Timers;

namespace Dratavo.IoT.Common
{
    public class SuperSafeTimer
    {
        private Timer Timer { get; } = new Timer();

        public event ElapsedEventHandler Elapsed
        {
            add => Timer.Elapsed += value;
            remove => Timer.Elapsed -= value;
        }

        public double Interval
        {
            get => Timer.Interval;
            set
            {
                lock (timerLock)
                {
                    Timer.Interval = value;
                }
            }
        }

        public void Stop()
        {
            lock (timerLock)
            {
                Timer.Stop();
            }
        }

        public void Start()
        {
            lock (timerLock)
            {
                Timer.Start();
            }
        }

        public void Restart()
        {
            lock (timerLock)
            {
                // Stopping before starting resets the countdown, so the next Elapsed comes a full
                // Interval after this call.
                Timer.Stop();
                Timer.Start();
            }
        }

        public void Dispose()
        {
            Timer.Dispose();
        }

        private readonly object timerLock = new();
    }
}
