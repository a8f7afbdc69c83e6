/*
 * Creates a COM object from a ProgID and keeps it in iFeature until disposal releases it with
 * Marshal.ReleaseComObject; IpcConnection reads iFeature after Connect returns true.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.Ipc.mechanisms.com.adapters;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Ipc.mechanisms.com.controllers;

[SupportedOSPlatform("windows")]
internal class ConnectionController : Disposable
{
    public object iFeature { get; private set; }

    public bool Connect(string progId)
    {
        Log.D("ConnectionController", "Connect");
        // GetTypeFromProgID gives null when the ProgID is not registered, and Connect then returns
        // false without creating anything.
        var adapterType = Type.GetTypeFromProgID(progId);
        if (adapterType == null)
            return false;

        iFeature = Activator.CreateInstance(adapterType) as object;
        return ( iFeature != null );
    }

    private void Disconnect()
    {
        Log.D("ConnectionController", "Disconnect");

        // Disconnect runs only through disposal; the reference is cleared afterwards so that
        // iFeature reads null.
        if (iFeature != null)
            Marshal.ReleaseComObject(iFeature);

        iFeature = null;
    }

    protected override void DisposeManaged()
    {
        Disconnect();
    }
}
