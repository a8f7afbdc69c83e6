/*
 * Message whose type is fixed to MSMessage by its constructor and whose payload travels as a
 * string in Data.
 */
using System;
using System.Text.Json.Serialization;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.TransactionEngine.Messages
{
    public sealed class BaseMSMessage : BaseMessage
    {
        public BaseMSMessage()
        {
            // ReSharper disable once VirtualMemberCallInConstructor
            Type = MessageType.MSMessage;
        }

        public string Data { get; set; }
    }
}
