using Serilog;
namespace Dratavo.Connect.ManagementServer.Services.Tenants;
/// <summary>
/// This should not be used to check if DC connect instance. It can be used only for events filtering
/// </summary>
public class TenantsService : ITenantsService
{
    public TenantsService()
    {
        Log.Information("Connect instance ID: {TenantId}", MSParameterInfo.TenantId);
    }

    private string ConnectInstanceId { get; }

    /// <summary>
    /// Reads MSParameterInfo.TenantId on every call; nothing is cached in this class.
    /// </summary>
    public string GetConnectInstanceId()
    {
        return MSParameterInfo.TenantId;
    }

    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
}
