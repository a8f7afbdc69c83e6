/*
 * Implements the periodic scheduler on a System.Threading.Timer that calls every registered
 * listener, in registration order, on each tick. The timer is created lazily on the first Restart
 * and dropped by Stop, so a Restart after Stop builds a new one. Period keeps the last nonzero
 * period so that the parameterless Restart can reuse it.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.LoggingService.Utilities.Scheduled
{
    public class TimerPeriodicScheduler : IPeriodicScheduler
    {
        private readonly List<ISchedulerListener> timerListeners = new List<ISchedulerListener>();

        private System.Threading.Timer timer;

        public TimeSpan Period { get; private set; }

        public void Register(ISchedulerListener periodicSchedulerListener)
        {
            timerListeners.Add(periodicSchedulerListener);
        }

        public void Restart(TimeSpan delay, TimeSpan period)
        {
            if (timer == null)
            {
                // This constructor takes only a callback, so the timer is created unarmed and
                // starts only when Change is called.
                timer = new System.Threading.Timer(TriggerListeners);
            }

            // If the period is set as 0, the timer will not become active
            if (period.Equals(TimeSpan.Zero))
            {
                // A zero period returns before Period or the schedule change, so a timer that is
                // already armed keeps its old settings.
                return;
            }

            Period = period;

            timer.Change(delay, period);
        }

        public void Restart()
        {
            // The stored period is used as both the first delay and the interval; before any
            // nonzero period has been set it is zero, so the call arms nothing.
            Restart(Period, Period);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        private void TriggerListeners(object state)
        {
            // The callback runs on a thread-pool thread, and if one listener throws, the listeners
            // after it are skipped for that tick.
            timerListeners.ForEach(timerListener => timerListener.TimeElapsed());
        }
    }
}
