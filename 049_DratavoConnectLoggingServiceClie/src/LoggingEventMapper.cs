/*
 * Fixes selected log4net event properties at mapping time, then pairs the same event with the
 * current user name read from the injected getter.
 */
using log4net.Core;

using Dratavo.Connect.LoggingService.Utilities.UserName;

namespace Dratavo.Connect.LoggingService.Client.Buffer
{
    /// <inheritdoc />
    public class LoggingEventMapper(IUserNameGetter userNameGetter) : ILoggingEventMapper
    {
        private readonly IUserNameGetter userNameGetter = userNameGetter;

        // Not including body and Exception
        private static readonly FixFlags loggingEventFix = FixFlags.LocationInfo
            | FixFlags.Identity
            | FixFlags.ThreadName
            | FixFlags.Domain
            | FixFlags.UserName;

        /// <inheritdoc/>
        public (LoggingEvent LoggingEvent, string? UserName) Map(LoggingEvent loggingEvent)
        {
            // Setting Fix captures location, identity, thread, domain and user name now rather
            // than when the event is later read; message and exception stay unfixed.
            loggingEvent.Fix = loggingEventFix;
            // The tuple holds the same event instance passed in; the user name may be null.
            return (loggingEvent, userNameGetter.TryGetCurrentUserName());
        }
    }
}
