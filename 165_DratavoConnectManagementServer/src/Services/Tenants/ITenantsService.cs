/*
 * Exposes the running Connect instance's identifier as a string.
 */
namespace Dratavo.Connect.ManagementServer.Services.Tenants
{
    public interface ITenantsService
    {
        string GetConnectInstanceId();
    }
}
