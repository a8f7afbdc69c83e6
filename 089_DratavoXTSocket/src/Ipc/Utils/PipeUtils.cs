/*
 * Registers or unregisters a socket entry through RegistryController, using the pipe mechanism.
 * Each method builds a Socket from its name, host, type and ProgId, with the mechanism set to the
 * PIPE type name. The two methods differ only in the RegistryController call, and both log under
 * the IFeature tag.
 */
using System.Runtime.Versioning;
using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.Ipc.enums;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Ipc.utils
{
    public static class PipeUtils
    {
        [SupportedOSPlatform("windows")]
        public static void Register(string name, string host, string type, string progId)
        {
            Log.I("IFeature", "Register Socket");
            var socket = new Socket(name, host, type, progId, IpcType.PIPE.ToString());
            RegistryController.RegisterSocket(socket);
        }

        [SupportedOSPlatform("windows")]
        public static void Unregister(string name, string host, string type, string progId)
        {
            Log.I("IFeature", "Unregister Socket");
            var socket = new Socket(name, host, type, progId, IpcType.PIPE.ToString());
            RegistryController.UnregisterSocket(socket);
        }
    }
}
