/*
 * Holds what one pending user management request needs: the input message it came from, the parsed
 * request, REST settings, API definitions and the matching message definition. These are set once
 * at creation, while ResolvedUserId and ErrorMessage stay writable for later steps.
 */
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

namespace Dratavo.Connect.Protocols.Stacks.Rest.UserManagement
{
    public sealed class PendingUserManagementInfo
    {
        public InputNG OriginalMessage { get; init; }

        public UserRequest Request { get; init; }

        public RestSettings Settings { get; init; }

        public RestAPI ApiDefinitions { get; init; }

        public ReqRespDefinition MessageDefinition { get; init; }

        /// <summary>
        /// DeviceId and MessageId read straight through OriginalMessage, so reading either throws
        /// if OriginalMessage was left null.
        /// </summary>
        public string DeviceId => OriginalMessage.DeviceId;

        public string MessageId => OriginalMessage.MessageId;
        
        public string ResolvedUserId { get; set; }
        
        public string ErrorMessage { get; set; }
    }
}
