namespace Dratavo.IoT.ManagementServer.Services.Tenants
{
    /// <summary>
    /// The tenants service interface.
    /// </summary>
    public interface ITenantsService
    {
        /// <summary>
        /// Gets the connect instance id.
        /// </summary>
        /// <returns>The connect instance id.</returns>
        string GetConnectInstanceId();
    }
}
