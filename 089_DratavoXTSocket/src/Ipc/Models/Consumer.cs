/*
 * Holds a consumer's connection data together with its subscription names.
 */
using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Ipc.Models
{
    internal record Consumer(ConnectionData connectionData, List<string> subscriptions);
}
