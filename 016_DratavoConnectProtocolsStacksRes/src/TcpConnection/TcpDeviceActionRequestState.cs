/*
 * Bundles the REST API definitions, settings and target IP endpoint for one TCP device action
 * request.
 */
using System.Net;

using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

namespace Dratavo.Connect.Protocols.Stacks.Rest.TcpConnection
{
    public class TcpDeviceActionRequestState
    {
        /// <summary>
        /// Init-only properties can be set only during object initialization.
        /// </summary>
        public RestAPI ApiDefinitions { get; init; }
        public RestSettings Settings { get; init; }
        public IPEndPoint IpEndPoint { get; init; }
    }
}
