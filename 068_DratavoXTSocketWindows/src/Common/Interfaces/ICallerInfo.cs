namespace Dratavo.XTSocket.Common.Interfaces;

/// <summary>
/// Facts about a local process, looked up by its id; each gives null when the process cannot be
/// read.
/// </summary>
public interface ICallerInfo
{
    string Name(int processId);

    /// <summary>
    /// Fingerprint of the process file. The sign the peer claims is passed along, but the result
    /// is always computed here.
    /// </summary>
    string Fingerprint(int processId, string receivedSign = null);

    string Version(int processId);
}
