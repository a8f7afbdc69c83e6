/*
 * Declares an exception type for periodic scheduler failures that carries only a message.
 */
using System;

namespace Dratavo.Connect.LoggingService.Utilities.Scheduled
{
    public class PeriodicSchedulerException : Exception
    {
        public PeriodicSchedulerException(string message) : base(message)
        {
        }
    }
}
