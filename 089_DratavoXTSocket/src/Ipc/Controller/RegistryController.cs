/*
 * Stores socket registrations in the local-machine registry under SOFTWARE\XTSocket as a tree of
 * host, type and name keys. Each leaf holds the socket's name, host, type, progid and ipc values.
 * GetAllSockets walks the tree with optional host and type filters, RegisterSocket creates the
 * path and writes the values, and UnregisterSocket removes one leaf.
 */
using Dratavo.XTSocket.Error.registry;
using Dratavo.XTSocket.Ipc.models;
using Microsoft.Win32;
using System.Runtime.Versioning;
using Dratavo.XTSocket.Ipc.enums;

namespace Dratavo.XTSocket.Ipc.controller;

[SupportedOSPlatform("windows")]
internal static class RegistryController
{
    private const string ROOT = "SOFTWARE\\XTSocket";
    private const string NAME = "name";
    private const string HOST = "host";
    private const string TYPE = "type";
    private const string PROGID = "progid";
    private const string IPC = "ipc";

    /// <summary>
    /// The writable root is created if missing, and CreateKeyException is thrown if that fails. The
    /// read-only root is null when absent.
    /// </summary>
    private static RegistryKey? GetRoot(bool writable = false)
    {
        Dratavo.XTSocket.utils.Log.D("RegistryController", "GetRoot");
        using RegistryKey? view = GetView();
        return writable ?
            view.CreateSubKey(ROOT) ?? throw new CreateKeyException(ROOT)
            :
            view.OpenSubKey(ROOT);
    }

    private static RegistryKey GetView() { return Registry.LocalMachine; }

    private static models.Socket CreateSocket(RegistryKey key)
    {
        Dratavo.XTSocket.utils.Log.D("RegistryController", "CreateSocket");
        // A missing or non-string name, host, type or progid value throws
        // InvalidSocketKeyException with the key's path. A missing ipc value defaults to COM.
        var name = key.GetValue(NAME) as string ?? throw new Error.registry.InvalidSocketKeyException(key.Name);
        var host = key.GetValue(HOST) as string ?? throw new Error.registry.InvalidSocketKeyException(key.Name);
        var type = key.GetValue(TYPE) as string ?? throw new Error.registry.InvalidSocketKeyException(key.Name);
        var progId = key.GetValue(PROGID) as string ?? throw new Error.registry.InvalidSocketKeyException(key.Name);
        var ipc = key.GetValue(IPC) as string ?? IpcType.COM.ToString();

        return new models.Socket(name, host, type, progId, ipc);
    }

    /// <summary>
    /// Returns a lazy query, so OpenKeyException and InvalidSocketKeyException surface while the
    /// caller enumerates, not here. A missing root gives an empty sequence. The filters use exact,
    /// case-sensitive name equality.
    /// </summary>
    internal static IEnumerable<models.Socket> GetAllSockets(string? targetHost = null, string? targetType = null)
    {
        RegistryKey? root = GetRoot();
        return
            root?
                .GetSubKeyNames()
                .Where(it => targetHost == null || targetHost == it)
                .SelectMany(it => GetSocketsInHost(
                    root.OpenSubKey(it) ?? throw new Error.registry.OpenKeyException(it), targetType
                )) ?? Enumerable.Empty<models.Socket>();
    }

    private static IEnumerable<models.Socket> GetSocketsInHost(RegistryKey hostKey, string? targetType)
    {
        return hostKey
            .GetSubKeyNames()
            .Where(it => targetType == null || targetType == it)
            .SelectMany(it => GetSocketsInType(hostKey.OpenSubKey(it) ?? throw new Error.registry.OpenKeyException(it)));
    }

    private static IEnumerable<models.Socket> GetSocketsInType(RegistryKey typeKey)
    {
        return typeKey
            .GetSubKeyNames()
            .Select(it => CreateSocket(typeKey.OpenSubKey(it) ?? throw new Error.registry.OpenKeyException(it)));
    }

    /// <summary>
    /// CreateSubKey opens keys that already exist, so registering the same host, type and name
    /// again overwrites the stored values.
    /// </summary>
    public static void RegisterSocket(models.Socket socket)
    {
        Dratavo.XTSocket.utils.Log.D("RegistryController", "RegisterSocket");
        using RegistryKey rootKey = GetRoot(true);
        using RegistryKey hostKey = rootKey.CreateSubKey(socket.Host);
        using RegistryKey typeKey = hostKey.CreateSubKey(socket.Type);
        using RegistryKey socketKey = typeKey.CreateSubKey(socket.Name);

        socketKey.SetValue(NAME, socket.Name);
        socketKey.SetValue(TYPE, socket.Type);
        socketKey.SetValue(HOST, socket.Host);
        socketKey.SetValue(PROGID, socket.ProgId);
        socketKey.SetValue(IPC, socket.Ipc);
    }

    /// <summary>
    /// Opens the root as writable, creating it if absent. A missing host or type key ends the call
    /// quietly, and only the socket's leaf is deleted, leaving its parent keys in place.
    /// </summary>
    public static void UnregisterSocket(models.Socket socket)
    {
        Dratavo.XTSocket.utils.Log.D("RegistryController", "UnregisterSocket");
        using RegistryKey rootKey = GetRoot(true);
        using RegistryKey? hostKey = rootKey.OpenSubKey(socket.Host, true);
        if (hostKey == null) return;
        using RegistryKey? typeKey = hostKey.OpenSubKey(socket.Type, true);
        if (typeKey == null) return;
        if (typeKey.GetSubKeyNames().Contains(socket.Name))
        {
            typeKey.DeleteSubKey(socket.Name);
        }
    }
}
