/*
 * Builds the stream for each connection attempt: a local-machine (".") pipe named DratavoSurf,
 * open in both directions with asynchronous I/O, wrapped for the interface.
 */
using Dratavo.SurfBrowser.WindowsModern.Pipe;
using System.IO.Pipes;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Pipe
{
    internal sealed class NamedPipeClientFactory : INamedPipeClientFactory
    {
        public INamedPipeClientStream CreatePipeStream()
        {
            return new NamedPipeClientStreamWrapper(new NamedPipeClientStream(".", "DratavoSurf", PipeDirection.InOut, PipeOptions.Asynchronous));
        }
    }
}
