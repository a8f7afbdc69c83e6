/*
 * Holds the exception from sending an email, or null, as an item that can go into an action
 * context bag.
 */
using System;

using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.Connect.ManagementServer.Services.Messaging
{
    public class EmailSentResult : IActionContextBagItem
    {
        public Exception Exception { get; }

        public EmailSentResult(Exception exception)
        {
            Exception = exception;
        }
    }
}
