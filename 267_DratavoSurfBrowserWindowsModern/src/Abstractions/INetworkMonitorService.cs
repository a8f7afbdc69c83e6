using System.Net;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// State of the network the device is on.
    /// </summary>
    public interface INetworkMonitorService
    {
        bool IsInternetAvailable();

        /// <summary>
        /// True when the payload does not allow browsing on the network type the device is on.
        /// </summary>
        bool IsInRestrictedNetwork();

        /// <summary>
        /// Key of the localized text that tells the user browsing is restricted on this network.
        /// </summary>
        string GetBrowsingRestrictedMessageKey();

        IPAddress GetLocalIPv4Address();
    }
}
