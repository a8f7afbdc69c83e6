using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using System.IO.Pipes;

namespace Dratavo.XTSocket.Windows.NamedPipe.Interfaces;

/// <summary>
/// Server socket that listens on a pipe instance the binding created with its security
/// attributes.
/// </summary>
internal interface INamedPipeServerSocket : IServerSocket
{
    void SetNamedPipeServerStream(NamedPipeServerStream serverStream);
}
