/*
 * Error a periodic scheduler raises when given a schedule it cannot run, such as a zero period.
 */
using System;

namespace Dratavo.IoT.LoggingService.Utilities.PeriodicScheduler
{
    public class PeriodicSchedulerException : Exception
    {
        
        public PeriodicSchedulerException(String message) : base(message)
        {
        }
    }
}
