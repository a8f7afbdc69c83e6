/*
 * Relays data both ways between client and server streams. Flags tell whether the target is the
 * Erg host and whether the request used CONNECT.
 */
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    internal interface IProxyTrafficHandler
    {
        Task ProcessBidirectionalCommunicationAsync(NetworkStream clientStream, NetworkStream serverStream, bool isErgTarget, bool isConnectMethod, CancellationToken cancellationToken);
    }
}
