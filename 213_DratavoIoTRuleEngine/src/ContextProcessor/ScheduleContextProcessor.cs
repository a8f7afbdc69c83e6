/*
 * Builds a Schedule from a schedule context. The optional start date context is converted into a
 * ScheduleDateTime first and passed into the simple-schedule conversion. That conversion
 * dispatches on minutely versus hourly contexts to the matching periodic Schedule factory, using
 * the context's Frequency.
 */
using Dratavo.IoT.RuleEngine.JobScheduler;
using Dratavo.IoT.RuleEngine.JobScheduler.Dates;
using Dratavo.IoT.RuleEngine.RuleContext.Schedules;
using Dratavo.IoT.RuleEngine.RuleContext.Schedules.Dates;
using Dratavo.IoT.RuleEngine.RuleContext.Schedules.Simple;
using System;

namespace Dratavo.IoT.RuleEngine.ContextProcessor
{
    /// <summary>
    /// An extension class used to process schedules based on their type.
    /// </summary>
    internal static class ScheduleContextProcessor
    {
        internal static Schedule Process(this IScheduleContext context)
        {
            // With no start context, startDateTime stays null and is passed on as null to the
            // periodic schedule factory.
            var startDateTime = context.StartDateTimeContext?.Process();
            var schedule = context.SimpleScheduleContext?.Process(startDateTime);

            // A missing simple schedule context leaves schedule null, which is reported as an
            // ArgumentNullException with no parameter name.
            if (schedule == null)
            {
                throw new ArgumentNullException();
            }

            return schedule;
        }

        internal static ScheduleDateTime Process(this IStartDateTimeContext context)
        {
            return DateTimeBuilder.DateTime(context.Year, context.Month, 
                context.DayOfMonth, context.Hour, context.Minute);
        }

        internal static Schedule Process(this ISimpleScheduleContext context, ScheduleDateTime startDateTime)
        {
            // Only minutely and hourly contexts are handled; any other implementation reaches the
            // default branch and throws.
            switch (context)
            {
                case IMinutelyScheduleContext minutelyScheduleContext:
                    return Process(minutelyScheduleContext, startDateTime);
                case IHourlyScheduleContext hourlyScheduleContext:
                    return Process(hourlyScheduleContext, startDateTime);
                default:
                    throw new InvalidOperationException("Unexpected IScheduleContext type.");
            }
        }

        internal static Schedule Process(this IMinutelyScheduleContext context, ScheduleDateTime startDateTime)
        {
            return Schedule.SimplePeriodicInMinutes(context.Frequency, startDateTime);
        }

        internal static Schedule Process(this IHourlyScheduleContext context, ScheduleDateTime startDateTime)
        {
            return Schedule.SimplePeriodicInHours(context.Frequency, startDateTime);
        }


    }
}
