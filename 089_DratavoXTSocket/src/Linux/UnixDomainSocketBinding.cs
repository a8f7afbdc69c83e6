using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Common.Error.Base;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;

namespace Dratavo.XTSocket.Linux;

/// <summary>
/// Owns the listening socket file of one program id; every server socket accepts on it.
/// </summary>
internal sealed class UnixDomainSocketBinding : ISocketBinding
{
    // Read and write for everyone, as the Windows pipe grants them to all authenticated users;
    // the signature check decides who is served.
    private const UnixFileMode SocketFileMode = UnixFileMode.UserRead | UnixFileMode.UserWrite |
        UnixFileMode.GroupRead | UnixFileMode.GroupWrite | UnixFileMode.OtherRead | UnixFileMode.OtherWrite;

    private readonly ICallerInfo callerInfo;
    private readonly ILoggerFactory loggerFactory;
    private readonly ILogger<UnixDomainSocketBinding> logger;
    private readonly object lockObj = new();
    private Socket listener;
    private string socketPath;

    public UnixDomainSocketBinding(ICallerInfo callerInfo, ILoggerFactory loggerFactory = null)
    {
        this.callerInfo = callerInfo;
        this.loggerFactory = loggerFactory ?? NullLoggerFactory.Instance;
        logger = this.loggerFactory.CreateLogger<UnixDomainSocketBinding>();
    }

    /// <summary>
    /// A socket file left by a producer that has gone is replaced; one that still answers means
    /// the program id is taken.
    /// </summary>
    public void Bind(string programId)
    {
        lock (lockObj)
        {
            Unbind();

            var path = SocketPath.GetSocketPath(programId);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);

            var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            try
            {
                if (File.Exists(path))
                {
                    if (IsServed(path))
                    {
                        throw new AddressInUseException(programId, XTSStatus.RPC_ListenError);
                    }

                    File.Delete(path);
                }

                socket.Bind(new UnixDomainSocketEndPoint(path));
                socket.Listen();
                File.SetUnixFileMode(path, SocketFileMode);
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
            {
                socket.Dispose();
                logger.LogError(ex, "The program ID is already in use");
                throw new AddressInUseException(programId, XTSStatus.RPC_ListenError);
            }
            catch
            {
                socket.Dispose();
                throw;
            }

            logger.LogInformation("Binding unix socket {Path}", path);
            listener = socket;
            socketPath = path;
        }
    }

    /// <summary>
    /// Null when unbound; each call makes a server socket for one more consumer.
    /// </summary>
    public IServerSocket CreateServerSocket()
    {
        lock (lockObj)
        {
            return listener == null
                ? null
                : new UnixDomainServerSocket(listener, callerInfo, loggerFactory.CreateLogger<UnixDomainServerSocket>());
        }
    }

    public void Unbind()
    {
        lock (lockObj)
        {
            listener?.Dispose();
            listener = null;

            if (socketPath != null && File.Exists(socketPath))
            {
                File.Delete(socketPath);
            }

            socketPath = null;
        }
    }

    public void Dispose() => Unbind();

    private static bool IsServed(string path)
    {
        using var probe = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        try
        {
            probe.Connect(new UnixDomainSocketEndPoint(path));
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
