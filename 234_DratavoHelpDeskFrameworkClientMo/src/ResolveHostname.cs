namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using log4net;

    /// <summary>
    /// Name resolution for the connection log.
    /// </summary>
    public static class ResolveHostname
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ResolveHostname));

        /// <summary>
        /// The first IPv4 (else any) address of the host, a ":port" suffix ignored; empty when it does not resolve.
        /// </summary>
        public static string ResolveHostnameToIPAddress(string hostName)
        {
            var host = new UriBuilder("http://" + hostName).Host;
            try
            {
                var addresses = Dns.GetHostAddresses(host);
                var address = addresses.FirstOrDefault(candidate => candidate.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
                return address?.ToString() ?? string.Empty;
            }
            catch (SocketException exception)
            {
                Log.Warn("Could not resolve " + host, exception);
                return string.Empty;
            }
        }
    }
}
