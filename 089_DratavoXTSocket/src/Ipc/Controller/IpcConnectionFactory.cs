/*
 * Picks the connection implementation for an IpcType and returns it behind IIpcConnection: COM
 * gets the class from the com controllers namespace, and PIPE gets the named-pipe one.
 */
using System;
using System.Runtime.Versioning;
using Dratavo.XTSocket.Ipc.enums;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.mechanisms.com.controllers;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.controllers;
using IpcConnection = Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.controllers.IpcConnection;

namespace Dratavo.XTSocket.Ipc.controller;

[SupportedOSPlatform("windows")]
internal static class IpcConnectionFactory
{
    public static IIpcConnection GetIpcConnection(IpcType type)
    {
        // Any other value, including an integer cast to IpcType that matches no member, throws
        // ArgumentOutOfRangeException instead of returning null.
        return type switch
        {
            IpcType.COM => new mechanisms.com.controllers.IpcConnection(),
            IpcType.PIPE => new IpcConnection(),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }
}
