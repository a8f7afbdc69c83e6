/*
 * Wraps the org.freedesktop.DBus.Properties interface of one remote object, exposing Get, GetAll
 * and Set calls and a PropertiesChanged subscription. Each call's private builder writes a header
 * whose signature matches the body ("ss", "s" or "ssv"), then writes the arguments in that order.
 * The resulting buffer goes to the connection together with a reader for the reply. The
 * subscription builds its match rule from the same destination and path and hands the work to
 * SignalHelper.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Tmds.DBus.SourceGenerator;

internal class OrgFreedesktopDBusPropertiesProxy
{
    private const string Interface = "org.freedesktop.DBus.Properties";
    private readonly DBusConnection _connection;
    private readonly string _destination;
    private readonly string? _path;
    public OrgFreedesktopDBusPropertiesProxy(DBusConnection connection, string destination, string? path)
    {
        _connection = connection; _destination = destination; _path = path;
    }

    /// <summary>
    /// The peer replies with a single variant, which ReadMessage_v reads.
    /// </summary>
    public Task<VariantValue> GetAsync(string interfaceName, string propertyName)
        => _connection.CallMethodAsync(CreateGetMessage(interfaceName, propertyName), ReaderExtensions.ReadMessage_v);

    public Task<Dictionary<string, VariantValue>> GetAllAsync(string interfaceName)
        => _connection.CallMethodAsync(CreateGetAllMessage(interfaceName), ReaderExtensions.ReadMessage_aesv);

    public Task SetAsync(string interfaceName, string propertyName, VariantValue value)
        => _connection.CallMethodAsync(CreateSetMessage(interfaceName, propertyName, value));

    /// <summary>
    /// The rule filters on sender, path, member and interface but sets no Arg0, so the handler
    /// hears about changes to every interface on this object. The tuple's three parts are decoded
    /// by ReadMessage_saesvas.
    /// </summary>
    public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception, (string interfaceName, Dictionary<string, VariantValue> changedProperties, string[] invalidatedProperties)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
    {
        var rule = new MatchRule
        {
            Type = MessageType.Signal,
            Sender = _destination,
            Path = _path,
            Member = "PropertiesChanged",
            Interface = Interface
        };
        return SignalHelper.WatchSignalAsync(_connection, rule, ReaderExtensions.ReadMessage_saesvas, handler, emitOnCapturedContext, flags);
    }

    private MessageBuffer CreateGetMessage(string interfaceName, string propertyName)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "Get",
            signature: "ss");
        // The writes must follow the header signature "ss": the interface name comes first, then
        // the property name. Any other order would send a body that does not match its declared
        // signature.
        writer.WriteNullableString(interfaceName);
        writer.WriteNullableString(propertyName);
        MessageBuffer message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    private MessageBuffer CreateGetAllMessage(string interfaceName)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "GetAll",
            signature: "s");
        writer.WriteNullableString(interfaceName);
        MessageBuffer message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    private MessageBuffer CreateSetMessage(string interfaceName, string propertyName, VariantValue value)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "Set",
            signature: "ssv");
        writer.WriteNullableString(interfaceName);
        writer.WriteNullableString(propertyName);
        // The value is written as a variant, matching the trailing "v" of the "ssv" signature.
        writer.WriteVariant(value);
        MessageBuffer message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

}
