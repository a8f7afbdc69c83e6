namespace Dratavo.Connect.Simulators.Tcp.TcpServer;

// Concrete methods.
internal interface IConcreteSession
{
    /// <summary>
    /// Returns the underlying library's result instead of throwing when the text cannot be queued.
    /// </summary>
    bool SendAsync(string text);
    bool IsConnected { get; }
    /// <summary>
    /// Returns whether the session was connected and has now been disconnected.
    /// </summary>
    bool Disconnect();
}

/// <summary>
/// Represents a TCP session.
/// </summary>
public interface ISession
{
    /// <summary>
    /// Event raised on received TCP messages.
    /// </summary>
    event Action<byte[], long, long> Received;

    /// <summary>
    /// Queue a TCP response.
    /// </summary>
    /// <param name="text">The message of text to send.</param>
    void EnqueueForSend(string text);
}

/// <summary>
/// Represents a TCP server (NetCoreServer)
/// </summary>
public interface ITcpServer
{
    /// <summary>
    /// Start the TCP server.
    /// </summary>
    /// <returns>True generally if the server started.</returns>
    bool Start();

    /// <summary>
    /// Event when something's received.
    /// </summary>
    event Action<byte[], long, long> Received;
    /// <summary>
    /// Send a TCP message.
    /// </summary>
    /// <param name="text">The message of text to send.</param>
    void Send(string text);
    /// <summary>
    /// Stop the TCP server.
    /// </summary>
    /// <returns>True generally if the server stopped.</returns>
    bool Stop();
    /// <summary>
    /// Event raised on disconnection.
    /// </summary>
    event Action Disconnected;
}
