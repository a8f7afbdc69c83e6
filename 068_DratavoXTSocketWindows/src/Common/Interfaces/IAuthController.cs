using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Common.Interfaces;

/// <summary>
/// Decides whether the process at the other end of a connection may be trusted.
/// </summary>
public interface IAuthController
{
    /// <summary>
    /// True when the process file carries a valid Dratavo code-signing certificate.
    /// </summary>
    bool HasTrustedDratavoCertificate(int processId);

    /// <summary>
    /// True when the process is the one the given thumbprint names.
    /// </summary>
    bool IsAuthentic(ProcessData processData, string thumbprint);
}
