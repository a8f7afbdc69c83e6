/*
 * Reads the first request from a network stream asynchronously and returns both its raw bytes and
 * its text.
 */
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    public interface IHttpRequestReader
    {
        Task<(byte[] requestBytes, string requestStr)> ReadInitialRequestAsync(NetworkStream stream, CancellationToken cancellationToken);
    }
}
