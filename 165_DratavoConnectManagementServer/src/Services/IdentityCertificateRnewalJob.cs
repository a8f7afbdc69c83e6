/*
 * Runs as a Quartz job that asks the identity service to renew the identity certificate each time
 * the scheduler fires it. Any exception is logged and not rethrown, so a failed renewal never
 * faults the job run and the next scheduled run tries again.
 */
using System.Reflection;
using Quartz;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Services;

public class IdentityCertificateRnewalJob : IJob
{
    public IdentityCertificateRnewalJob(IIdentityService identityService)
    {
        IdentityService = identityService;
    }

    private IIdentityService IdentityService { get; }

    #region Logger

    private static readonly ILogger Log = Serilog
        .Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    public async Task Execute(IJobExecutionContext jobExecutionContext)
    {
        Log.Information("Executing Identity Certificate Renew Job");
        try
        {
            await IdentityService.RefreshIdentityCertificateAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception renewing Identity certificate");
        }
    }
}
