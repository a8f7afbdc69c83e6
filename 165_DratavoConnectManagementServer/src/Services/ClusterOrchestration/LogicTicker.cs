/*
 * Drives a repeated asynchronous tick from a one-shot timer, and each tick's returned delay can
 * shorten the wait before the next tick. Start and ScheduleNextTickAsap arm or shorten the timer.
 * When the timer fires, ProcessTimerTick marks a tick as in progress and awaits OnTick. It then
 * loops at once if a delay at or below the minimum was requested, or otherwise rearms the timer
 * with the pending delay or the default period. A SemaphoreSlim guards the stopped, tickInProgress
 * and delayForNextTick state; while a tick runs, requests only lower the pending delay and leave
 * the timer alone.
 */
using Serilog;
using Dratavo.Connect.Common.Extensions;
using System.Reflection;
using System.Timers;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
    public class LogicTicker : ILogicTicker
    {
        private readonly SemaphoreSlim syncObj = new SemaphoreSlim(1, 1);
        private System.Timers.Timer timer;
        /// <summary>
        /// Used when neither the tick nor any caller asked for a delay. It stays 0 until
        /// SetDefaultTickPeriod is called, and SetTimerInterval raises 0 to 1 ms.
        /// </summary>
        private int logicTickDefaultPeriodMs;

        private bool stopped = true;
        /// <summary>
        /// Shortest delay requested for the next tick; null means no request, so the default period
        /// applies.
        /// </summary>
        private int? delayForNextTick;
        private bool tickInProgress;

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public event Func<Task<int?>> OnTick;
        private const int MinimalTickDelay = 1;

        public LogicTicker()
        {
            timer = new System.Timers.Timer();
            // With AutoReset off, the timer fires once per Start and the tick loop decides when to
            // rearm it.
            timer.AutoReset = false;
            timer.Elapsed += ProcessTimerTick;
        }

        public void SetDefaultTickPeriod(int defaultTickPeriodMs)
        {
            logicTickDefaultPeriodMs = defaultTickPeriodMs;
        }

        public void Start(int delayMs)
        {
            using (syncObj.Lock())
            {
                if (tickInProgress)
                {
                    UpdateDelayIfRequired(delayMs);
                }
                else
                {
                    delayForNextTick = delayMs;
                    SetTimerInterval(delayMs);
                    timer.Start();
                }

                stopped = false;
            }
        }

        public void ScheduleNextTickAsap()
        {
            using (syncObj.Lock())
            {
                // Lowers the pending delay to the minimum. If a tick is running, this makes the
                // loop call OnTick again right after it returns instead of rearming the timer.
                UpdateDelayIfRequired(MinimalTickDelay);

                // Changing Interval on an enabled System.Timers.Timer restarts its countdown, so
                // an already armed timer now fires about 1 ms later.
                if (!tickInProgress)
                {
                    SetTimerInterval(delayForNextTick.GetValueOrDefault(MinimalTickDelay));
                }

                // Only a stopped ticker is started here, because a running one already has either
                // an armed timer or a tick in progress.
                if (stopped)
                {
                    stopped = false;
                    timer.Start();
                }
            }
        }

        public void Stop()
        {
            using (syncObj.Lock())
            {
                stopped = true;
                timer.Stop();
            }
        }

        private async void ProcessTimerTick(object sender, ElapsedEventArgs e)
        {
            try
            {
                using (await syncObj.LockAsync().ConfigureAwait(false))
                {
                    // The timer is stopped and the stopped flag is checked under the lock, so an
                    // Elapsed event that arrives after Stop does nothing.
                    timer.Stop();

                    if (stopped)
                    {
                        return;
                    }

                    tickInProgress = true;
                    // Clearing the pending delay lets requests made during this tick start from no
                    // request.
                    delayForNextTick = null;
                }

                bool runAgain;

                do
                {
                    runAgain = false;
                    int? desiredDelay = null;

                    try
                    {
                        if (OnTick != null)
                        {
                            desiredDelay = await OnTick().ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error invoking OnTick");
                    }
                    finally
                    {
                        using (await syncObj.LockAsync().ConfigureAwait(false))
                        {
                            if (stopped)
                            {
                                // Clearing tickInProgress lets a later Start arm the timer
                                // directly instead of only lowering the delay.
                                tickInProgress = false;
                            }
                            else
                            {
                                if (desiredDelay.HasValue)
                                {
                                    UpdateDelayIfRequired(desiredDelay.Value);
                                }
                                
                                // Example: if the tick returns 0 or 1, or ScheduleNextTickAsap ran
                                // meanwhile, the loop runs OnTick again without the timer. A
                                // return of 500 with no other request rearms the timer for 500 ms.
                                if (delayForNextTick.HasValue && delayForNextTick.Value <= MinimalTickDelay)
                                {
                                    runAgain = true;
                                    delayForNextTick = null;
                                }
                                else
                                {
                                    tickInProgress = false;
                                    SetTimerInterval(delayForNextTick ?? logicTickDefaultPeriodMs);
                                    timer.Start();
                                }
                            }
                        }
                    }
                }
                
                while (runAgain);

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception during a logic tick processing");
            }
        }

        private void UpdateDelayIfRequired(int newDelayVal)
        {
            if (!delayForNextTick.HasValue || delayForNextTick.Value > newDelayVal)
            {
                delayForNextTick = newDelayVal;
            }
        }

        private void SetTimerInterval(int value)
        {
            timer.Interval = value < MinimalTickDelay ? MinimalTickDelay : value;
        }
    }
}
