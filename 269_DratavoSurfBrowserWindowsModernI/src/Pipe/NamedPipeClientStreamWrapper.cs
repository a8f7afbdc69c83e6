/*
 * Exposes a NamedPipeClientStream through INamedPipeClientStream so the client can obtain it from
 * a factory. Every member forwards to the wrapped stream except PipeName.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Pipe;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Pipe
{
    internal sealed class NamedPipeClientStreamWrapper : INamedPipeClientStream
    {
        private readonly NamedPipeClientStream clientStream;
        public NamedPipeClientStreamWrapper(NamedPipeClientStream clientStream)
        {
            this.clientStream = clientStream ?? throw new ArgumentNullException(nameof(clientStream));
        }

        /// <summary>
        /// A fixed literal, not read from the wrapped stream, so it matches the factory's pipe only
        /// while both literals agree.
        /// </summary>
        public string PipeName { get { return "DratavoSurf"; } }

        public bool IsConnected { get { return clientStream.IsConnected; } }

        public PipeTransmissionMode ReadMode { get { return clientStream.ReadMode; } set { clientStream.ReadMode = value; } }

        public void Close()
        {
            clientStream.Close();
        }

        public async Task ConnectAsync()
        {
            await clientStream.ConnectAsync();
        }

        public async Task ConnectAsync(CancellationToken cancellationToken)
        {
            await clientStream.ConnectAsync(cancellationToken);
        }

        public void Dispose()
        {
            clientStream.Dispose();
        }

        /// <summary>
        /// Returns the wrapped stream itself, so disposing what this returns also disposes the
        /// stream behind the wrapper.
        /// </summary>
        public PipeStream PipeStream()
        {
            return clientStream;
        }
    }
}
