/*
 * Pairs a connection's data with the response delivered over it.
 */
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Ipc.Transport.Models;

internal record MessageEvent(
    ConnectionData connectionData,
    XTSResponse xtsResponse);
