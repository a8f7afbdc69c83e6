/*
 * Immutable holder for one management server endpoint: its host, its port and whether it is
 * flagged as boss.
 */
namespace Dratavo.IoT.Protocols.Utilities.PACommon.Connections
{

    /// <summary>
    /// A transfer object that keeps a MS info.
    /// </summary>
    public class ManagementServerInfo
    {
        public string Host { get; }

        public int Port { get; }

        public bool IsBoss { get; }

        public ManagementServerInfo(string host, int port, bool isBoss = false)
        {
            Host = host;
            Port = port;
            IsBoss = isBoss;
        }

        /// <summary>
        /// A null host prints as "?", so a null host on port 5000 gives "?:5000 boss:False".
        /// </summary>
        public override string ToString()
        {
            return $"{Host ?? "?"}:{Port} boss:{IsBoss}";
        }
    }

}
