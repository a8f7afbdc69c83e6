using System.Net;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    /// <summary>
    /// Holds ErgHostIp and ErgPort.
    /// These values are set when the proxy configuration is updated.
    /// </summary>
    public static class ErgSettingsProvider
    {
        /// <summary>
        /// To store the ErgHostIp
        /// </summary>
        public static IPAddress ErgHostIp { get; set; } = null;
        /// <summary>
        /// To store the ErgPort
        /// </summary>
        public static int ErgPort { get; set; } = 0;
        /// <summary>
        /// To store the PublicKeyFromServer
        /// </summary>
        public static string PublicKeyFromServer { get; set; } = string.Empty;
        /// <summary>
        /// To store the SessionKey
        /// </summary>
        public static byte[] SessionKey { get; set; } = new byte[0];
        /// <summary>
        /// To store the Token
        /// </summary>
        public static string Token { get; set; } = string.Empty;
        /// <summary>
        /// To store the LocalProxyPort
        /// </summary>
        public static int LocalProxyPort { get; set; } = 0;
        /// <summary>
        /// To store the DeviceId
        /// </summary>
        public static string DeviceId { get; set; } = string.Empty;
        /// <summary>
        /// To store the UserAgent
        /// </summary>
        public static string UserAgent { get; set; } = string.Empty;
    }
}
