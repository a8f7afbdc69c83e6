using System.Collections.Generic;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    /// <summary>
    /// Describes one RPC method: how its request and response are processed, its payload template,
    /// and its error map.
    /// </summary>
    public class MqttRpcMessageDefinition
    {
        /// <summary>
        /// This is a existing JSON-RPC method id from the Zebra documentation (https://techdocs.zebra.com/link-os/latest/jsonrpc/#section_itp_blt_tyb)
        /// </summary>
        public string RpcMethodId { get; set; }

        /// <summary>
        /// Reference to the connect request message for token authentication
        /// </summary>
        public string ConnectMessageId { get; set; }

        public ResponseProcessingFlow ResponseFlow { get; set; }

        public RequestProcessingFlow RequestFlow { get; set; }

        public PayloadHandlingFlag PayloadHandlingFlag { get; set; }

        /// <summary>
        /// Payload template using UL variables
        /// </summary>
        public string PayloadTemplate { get; set; }

        /// <summary>
        /// Payload parameters for payload template
        /// Key: Payload Qualifier (UL) defined in the PayloadTemplate
        /// Value: value of the payload qualifier
        /// </summary>
        public Dictionary<string, string> PayloadParams { get; set; }

        public Dictionary<int, string> ErrorCodeMapper { get; set; }

        /// <summary>
        /// Valid for alert messages only
        /// </summary>
        public AlertCategory AlertCategory { get; set; }

        /// <summary>
        /// Relative path to the root certificate file
        /// </summary>
        public string RootCertFileName { get; set; }

        /// <summary>
        /// Relative path to the client certificate file
        /// </summary>
        public string ClientCertFileName { get; set; }

        /// <summary>
        /// Relative path to the client key file
        /// </summary>
        public string ClientKeyFileName { get; set; }
    }
}
