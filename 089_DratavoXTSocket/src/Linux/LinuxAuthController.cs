using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Linux;

/// <summary>
/// Linux executables carry no Authenticode signature, so no peer can show a Dratavo certificate:
/// that check fails closed. Consumers pin a producer by its fingerprint (IsAuthentic); producers
/// that serve local consumers call DisableXtSockAuthentication.
/// </summary>
internal class LinuxAuthController : IAuthController
{
    private readonly ILogger<LinuxAuthController> logger;

    public LinuxAuthController(ILogger<LinuxAuthController> logger = null)
    {
        this.logger = logger ?? NullLogger<LinuxAuthController>.Instance;
    }

    public bool HasTrustedDratavoCertificate(int processId)
    {
        logger.LogDebug("Process {ProcessId} has no code-signing certificate on this platform", processId);
        return false;
    }

    public bool IsAuthentic(ProcessData processData, string thumbprint)
    {
        return processData?.sign != null && string.Equals(processData.sign, thumbprint, StringComparison.OrdinalIgnoreCase);
    }
}
