/*
 * Builds and sends the two method calls of the org.freedesktop.DBus.Peer interface to a
 * destination and object path fixed at construction. Each public method gets a fresh message from
 * a private builder. The builder rents a writer from the connection, writes only a header with no
 * body or signature, and disposes the writer when the builder returns.
 */
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Tmds.DBus.SourceGenerator;

internal class OrgFreedesktopDBusPeerProxy
{
    private const string Interface = "org.freedesktop.DBus.Peer";
    private readonly DBusConnection _connection;
    private readonly string _destination;
    /// <summary>
    /// May be null; it is written into the call header exactly as given.
    /// </summary>
    private readonly string? _path;
    public OrgFreedesktopDBusPeerProxy(DBusConnection connection, string destination, string? path)
    {
        _connection = connection; _destination = destination; _path = path;
    }

    public Task PingAsync() => _connection.CallMethodAsync(CreatePingMessage());

    /// <summary>
    /// The reply body is decoded by ReadMessage_s, and the task completes with that value.
    /// </summary>
    public Task<string> GetMachineIdAsync() => _connection.CallMethodAsync(CreateGetMachineIdMessage(), ReaderExtensions.ReadMessage_s);


    private MessageBuffer CreatePingMessage()
    {
        using MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "Ping");
        return writer.CreateMessage();
    }

    private MessageBuffer CreateGetMachineIdMessage()
    {
        using MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "GetMachineId");
        return writer.CreateMessage();
    }

}
