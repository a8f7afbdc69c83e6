/*
 * Registers D-Bus signal subscriptions on a connection and adapts its match callback to simpler
 * handlers. Each overload passes the caller's handler as callback state and casts it back inside
 * the callback. Because of this, the argument-free overload can use static lambdas that capture
 * nothing. The properties helper narrows the PropertiesChanged rule to one interface and then goes
 * through the generic overload.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Tmds.DBus.SourceGenerator;

internal static class SignalHelper
{
    public static ValueTask<IDisposable> WatchSignalAsync(
        DBusConnection connection,
        MatchRule rule,
        Action<Exception> handler,
        bool emitOnCapturedContext = true,
        ObserverFlags flags = ObserverFlags.None)
    {
        // The reader ignores the message and returns null, so only the exception argument reaches
        // the handler.
        return connection.AddMatchAsync<object>(rule, static (_, _) => null!, static (ex, _, _, handlerState) =>
        {
            var action = (Action<Exception>)handlerState!;
            action(ex);
        }, null, handler, emitOnCapturedContext, flags);
    }

    public static ValueTask<IDisposable> WatchSignalAsync<T>(
        DBusConnection connection,
        MatchRule rule,
        MessageValueReader<T> reader,
        Action<Exception, T> handler,
        bool emitOnCapturedContext = true,
        ObserverFlags flags = ObserverFlags.None)
    {
        return connection.AddMatchAsync(rule, reader, (ex, arg, _, handlerState) =>
        {
            var action = (Action<Exception, T>)handlerState!;
            action(ex, arg);
        }, null, handler, emitOnCapturedContext, flags);
    }

    public static ValueTask<IDisposable> WatchPropertiesChangedAsync<T>(
        DBusConnection connection,
        string destination,
        string path,
        string @interface,
        MessageValueReader<PropertyChanges<T>> reader,
        Action<Exception, PropertyChanges<T>> handler,
        bool emitOnCapturedContext = true,
        ObserverFlags flags = ObserverFlags.None)
    {
        // Arg0 matches the signal's first argument, which is the name of the interface whose
        // properties changed. Signals for other interfaces on the same path are therefore filtered
        // out before they reach the reader.
        var rule = new MatchRule
        {
            Type = MessageType.Signal,
            Sender = destination,
            Path = path,
            Member = "PropertiesChanged",
            Interface = "org.freedesktop.DBus.Properties",
            Arg0 = @interface
        };
        return WatchSignalAsync(connection, rule, reader, handler, emitOnCapturedContext, flags);
    }
}
