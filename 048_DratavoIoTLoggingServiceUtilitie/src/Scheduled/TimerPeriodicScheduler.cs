/*
 * Drives registered listeners from one System.Threading.Timer. Restart creates the timer on first
 * use, stores the period and reschedules it, and Stop disposes it so that a later Restart builds a
 * fresh one. Each tick calls the listeners in registration order on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dratavo.IoT.LoggingService.Utilities.Scheduled
{
    public class TimerPeriodicScheduler : IPeriodicScheduler
    {
        private readonly List<ISchedulerListener> timerListeners = new List<ISchedulerListener>();
        private Timer timer;

        /// <summary>
        /// The current interval between ticks.
        /// </summary>
        public TimeSpan Period { get; private set; }

        public void Register(ISchedulerListener periodicSchedulerListener) => timerListeners.Add(periodicSchedulerListener);

        public void Restart(TimeSpan delay, TimeSpan period)
        {
            if (timer == null)
            {
                timer = new Timer(TriggerListeners);
            }

            // A zero period leaves both the timer and Period untouched, so an earlier schedule
            // keeps running.
            if (period.Equals(TimeSpan.Zero))
            {
                return;
            }

            Period = period;
            timer.Change(delay, period);
        }

        /// <summary>
        /// Until a Restart with a nonzero period has run, Period is zero and this call does
        /// nothing.
        /// </summary>
        public void Restart() => Restart(Period, Period);

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        private void TriggerListeners(object state) => timerListeners.ForEach(timerListener => timerListener.TimeElapsed());
    }
}
