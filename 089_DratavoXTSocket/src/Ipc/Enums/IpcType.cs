/*
 * Transport used to reach a socket: COM or named pipe.
 */
namespace Dratavo.XTSocket.Ipc.enums;

public enum IpcType
{
    COM,
    PIPE
};
