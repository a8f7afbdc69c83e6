/*
 * Shared string keys for the server id header and node id.
 */
namespace Dratavo.CloudLink.Server
{
    public static class Constants
    {
        public const string HeaderServerId = "server_id";
        public const string NodeId = "node_id";
    }
}
