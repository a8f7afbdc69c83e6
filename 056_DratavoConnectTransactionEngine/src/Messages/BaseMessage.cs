/*
 * Abstract base for messages, holding only a settable MessageType.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.TransactionEngine.Messages
{
    public abstract class BaseMessage
    {
        public MessageType Type { get; set; }
    }
}
