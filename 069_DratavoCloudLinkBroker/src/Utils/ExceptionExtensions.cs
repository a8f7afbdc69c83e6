using System;

namespace Dratavo.CloudLink.Broker
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The exception at the end of the InnerException chain .
        /// </summary>
        public static Exception GetInnermostException(this Exception exception)
        {
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            return exception;
        }
    }
}
