using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Common.Controllers;

/// <summary>
/// Registered by DisableXtSockAuthentication: every peer is accepted.
/// </summary>
public class DisabledAuthController : IAuthController
{
    public bool HasTrustedDratavoCertificate(int processId) => true;

    public bool IsAuthentic(ProcessData processData, string thumbprint) => true;
}
