/*
 * Connection timeout of 3000 milliseconds, used when waiting for a transport.
 */
namespace Dratavo.XTSocket.Ipc.constants;

public static class Constants
{
    internal const int CONNECTION_TIMEOUT = 3000;
}
