/*
 * Drives registered listeners from a System.Threading.Timer: Start and Restart create the timer on
 * first use and reschedule it, and Stop disposes it so a later Start builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dratavo.IoT.LoggingService.Utilities.PeriodicScheduler
{
    public class TimerPeriodicScheduler : IPeriodicScheduler
    {

        private readonly List<IPeriodicSchedulerListener> timerListeners = new List<IPeriodicSchedulerListener>();

        private Timer timer;

        public void Register(IPeriodicSchedulerListener periodicSchedulerListener)
        {
            timerListeners.Add(periodicSchedulerListener);
        }

        public void Restart(TimeSpan delay, TimeSpan period)
        {
            if (timer == null)
            {
                timer = new Timer(TriggerListeners);
            }

            // Checked after creation, so a zero period leaves a new timer idle and a running one
            // on its old schedule.
            if (period.Equals(TimeSpan.Zero))
            {
                throw new PeriodicSchedulerException("Period can not be Zero");
            }

            timer.Change(delay, period);
        }

        public void Start(TimeSpan delay, TimeSpan period)
        {
            Restart(delay, period);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread, calling the listeners in registration order.
        /// </summary>
        private void TriggerListeners(object state) => timerListeners.ForEach(timerListener => timerListener.TimeElapsed());

    }

}
