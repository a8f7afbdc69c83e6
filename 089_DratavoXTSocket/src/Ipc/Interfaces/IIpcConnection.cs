/*
 * Connects to a socket by its progId and returns the Ipc session.
 */
namespace Dratavo.XTSocket.Ipc.interfaces;

internal interface IIpcConnection
{
    Ipc Connect(string progId);
}
