/*
 * Exception type whose sole constructor takes only a message.
 */
using System;

namespace Dratavo.IoT.LoggingService.Utilities.Scheduled
{
    public class PeriodicSchedulerException : Exception
    {
        public PeriodicSchedulerException(string message) : base(message)
        {
        }
    }
}
