using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.Connect.ManagementServer.Services.AuditLogging
{
    /// <summary>
    /// Data sent to backend along with action request for audit logging handling in future
    /// </summary>
    /// <param name="RenewUseCase">Indicate renew case</param>
    /// <param name="UserId">User Id</param>
    public record ActionAuditLoggingRequestBagItem(bool RenewUseCase, int? UserId) : IActionContextBagItem
    {
    }
}
