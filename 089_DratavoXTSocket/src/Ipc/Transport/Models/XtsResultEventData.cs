/*
 * Couples a query result with the connection data it belongs to.
 */
using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Ipc.Transport.Models;

internal record XtsResultEventData(
    ConnectionData connectionData,
    XtsResult xtsResult);
