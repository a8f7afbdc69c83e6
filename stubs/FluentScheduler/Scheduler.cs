// Stands in for the FluentScheduler package (Registry, Schedule, JobManager): jobs run on timers, at once with ToRunNow, then at each interval.
using System;
using System.Collections.Generic;
using System.Threading;

namespace FluentScheduler
{
    public delegate void GenericEventHandler<TSender, TEventArgs>(TSender sender, TEventArgs e);

    public class JobExceptionInfo
    {
        public string Name { get; internal set; }
    }

    public class UnhandledExceptionEventArgs : EventArgs
    {
        public UnhandledExceptionEventArgs(object exceptionObject, bool isTerminating)
        {
            ExceptionObject = exceptionObject;
            IsTerminating = isTerminating;
        }

        public object ExceptionObject { get; }

        public bool IsTerminating { get; }
    }

    public class Schedule
    {
        internal Schedule(Action job)
        {
            Job = job;
        }

        internal Action Job { get; }

        internal bool RunNow { get; private set; }

        internal TimeSpan? Interval { get; set; }

        public Schedule ToRunNow()
        {
            RunNow = true;
            return this;
        }

        public TimeUnit AndEvery(int interval)
        {
            return new TimeUnit(this, interval);
        }

        public TimeUnit ToRunEvery(int interval)
        {
            return new TimeUnit(this, interval);
        }
    }

    /// <summary>
    /// Only minutes and hours exist in this stub. FluentScheduler's TimeUnit also offers other
    /// units, such as seconds, days and weeks.
    /// </summary>
    public class TimeUnit
    {
        private readonly Schedule schedule;
        private readonly int interval;

        internal TimeUnit(Schedule schedule, int interval)
        {
            this.schedule = schedule;
            this.interval = interval;
        }

        public void Minutes()
        {
            schedule.Interval = TimeSpan.FromMinutes(interval);
        }

        public void Hours()
        {
            schedule.Interval = TimeSpan.FromHours(interval);
        }
    }

    public class Registry
    {
        internal List<Schedule> Schedules { get; } = new List<Schedule>();

        public Schedule Schedule(Action job)
        {
            var schedule = new Schedule(job);
            Schedules.Add(schedule);
            return schedule;
        }
    }

    public static class JobManager
    {
        private static readonly List<Timer> Timers = new List<Timer>();

        public static event GenericEventHandler<JobExceptionInfo, UnhandledExceptionEventArgs> JobException;

        public static void Initialize(params Registry[] registries)
        {
            foreach (var registry in registries)
            {
                foreach (var schedule in registry.Schedules)
                {
                    var due = schedule.RunNow ? TimeSpan.Zero : schedule.Interval ?? Timeout.InfiniteTimeSpan;
                    var period = schedule.Interval ?? Timeout.InfiniteTimeSpan;
                    lock (Timers)
                    {
                        Timers.Add(new Timer(_ => Run(schedule), null, due, period));
                    }
                }
            }
        }

        public static void Stop()
        {
            lock (Timers)
            {
                Timers.ForEach(t => t.Dispose());
                Timers.Clear();
            }
        }

        private static void Run(Schedule schedule)
        {
            try
            {
                schedule.Job();
            }
            catch (Exception ex)
            {
                JobException?.Invoke(new JobExceptionInfo { Name = schedule.Job.Method.Name }, new UnhandledExceptionEventArgs(ex, false));
            }
        }
    }
}
