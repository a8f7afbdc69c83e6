/*
 * Adapts a System.Threading.Timer to ITimer, so disposing the wrapper disposes the timer. A null
 * timer is ignored.
 */
using System.Threading;

namespace Dratavo.IoT.Common.Timers
{
    public class TimerWrapper : ITimer
    {
        private Timer timer;

        public TimerWrapper(Timer timer)
        {
            this.timer = timer;
        }

        public void Dispose()
        {
            timer?.Dispose();
        }
    }
}
