namespace Dratavo.XTSocket.Common.Models;

/// <summary>
/// One socket connection: its id, the process at the other end and whether it is still attached.
/// </summary>
public record ConnectionData(string connectionId, ProcessData processData, bool isConnected);
