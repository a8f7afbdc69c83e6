/*
 * Holds an exception from a Slack send as an item that SlackBucket can place in the action context
 * bag.
 */
using System;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.Connect.ManagementServer.Services.Messaging
{
    public class SlackSentResult : IActionContextBagItem
    {
        public Exception Exception { get; }

        public SlackSentResult(Exception exception)
        {
            Exception = exception;
        }
    }
}
