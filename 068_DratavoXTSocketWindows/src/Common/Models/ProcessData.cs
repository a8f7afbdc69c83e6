namespace Dratavo.XTSocket.Common.Models;

/// <summary>
/// Identity of a process at one end of a socket; travels inside every query and result, and
/// compares by value.
/// </summary>
public record ProcessData(int processId, string name, string sign);
