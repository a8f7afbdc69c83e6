using System.Text;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Client side helpers of Comm connections.
    /// </summary>
    public static class CommClient
    {
        /// <summary>
        /// Sends an HTTP POST request line for <paramref name="pathAndQuery"/> over a new link, so a
        /// server behind a web address can route the connection before Comm messages follow.
        /// </summary>
        public static void SendHttpPost(IConnection connection, string host, int port, string pathAndQuery)
        {
            var request = $"POST {pathAndQuery} HTTP/1.1\r\nHost: {host}:{port}\r\nContent-Length: 0\r\nConnection: Keep-Alive\r\n\r\n";
            var bytes = Encoding.ASCII.GetBytes(request);
            connection.Send(bytes, 0, bytes.Length);
        }
    }
}
