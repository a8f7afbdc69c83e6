using System.Net.NetworkInformation;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// The network interfaces of the machine.
    /// </summary>
    internal interface INetworkInterfaceWrapper
    {
        NetworkInterface[] GetAllNetworkInterfaces();
    }
}
