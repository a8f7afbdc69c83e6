/*
 * Handles one proxied request given as text and bytes, with the client socket and stream. The
 * socket, bytes and stream may be null, and a token allows cancellation.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    public interface IErgProxyHandler
    {
        Task HandleErgRequestAsync(
            Socket? client,
            string requestStr,
            byte[]? requestBytes,
            NetworkStream? clientStream,
            CancellationToken cancellationToken);
    }
}
