/*
 * Immutable record carrying only the socket configuration as metadata.
 */
namespace Dratavo.XTSocket.Ipc.Models
{
    internal record Metadata(SocketConfig socketConfig);
}
