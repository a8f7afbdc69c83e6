/*
 * Exposes the network adapter list through an interface and returns an empty array instead of
 * throwing when the system query fails.
 */
using System.Net.NetworkInformation;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal sealed class NetworkInterfaceWrapper : INetworkInterfaceWrapper
    {
        public NetworkInterface[] GetAllNetworkInterfaces()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces();
            }
            catch
            {
                return new NetworkInterface[0];
            }
        }
    }
}
