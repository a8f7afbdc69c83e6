/*
 * Couples a received query with the connection data it arrived on.
 */
using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Ipc.Transport.Models;

internal record XtsQueryEventData(
    ConnectionData connectionData,
    XtsQuery xtsQuery);
