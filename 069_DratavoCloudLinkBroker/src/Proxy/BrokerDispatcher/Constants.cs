/*
 * Defines lower-case header names for the broker dispatcher's server id, authorization and node id
 * values.
 */
namespace Dratavo.CloudLink.Broker.Proxy.BrokerDispatcher
{
    public static class Constants
    {
        public const string HeaderServerId = "server_id";
        public const string HeaderAuthorization = "authorization";
        public const string HeaderNodeId = "node_id";
    }
}
