/*
 * Immutable description of a registered socket: its name, host, type, ProgId and IPC mechanism,
 * which the registration helpers fill with an IpcType name.
 */
namespace Dratavo.XTSocket.Ipc.models
{
    public class Socket
    {
        public readonly string Host;
        public readonly string Name;
        public readonly string ProgId;
        public readonly string Type;
        public readonly string Ipc;


        public Socket(string name, string host, string type, string progId, string ipc)
        {
            Name = name;
            Host = host;
            Type = type;
            ProgId = progId;
            Ipc = ipc;
        }
    }
}
