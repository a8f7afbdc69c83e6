/*
 * The outer interface has no members. Its nested ks interface declares writing a
 * connection-established response to a stream.
 */
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    internal interface IHttpResponseWritter
    {
        public interface ks
        {
            Task WriteConnectionEstablishedResponseAsync(NetworkStream stream, CancellationToken cancellationToken);
        }
    }
}
