using Dratavo.IoT.ManagementServer.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Exceptions;
using Dratavo.IoT.ManagementServer.Utilities;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Registry;

/// <summary>
///     A wrapper interface around RegistryServiceClient that exposes external functionality.
/// </summary>
public interface IRegistryServiceClient
{
    /// <summary>
    ///     Configures registry service.
    /// </summary>
    /// <param name="registryServiceConfig">Registry Service configurations.</param>
    void Configure(RegistryServiceConfig registryServiceConfig);

    /// <summary>
    ///     Returns device info's from Registry service.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="enrollmentRuleId">Enrollment rule id.</param>
    /// <returns>Network Info.</returns>
    /// <exception cref="HttpRequestException"> if an error occurs while sending the request.</exception>
    /// <exception cref="InvalidOperationException">if the POST operation fails</exception>
    /// <exception cref="RegistryServiceClientException">if the request fails.</exception>
    Task<List<ThingNetworkInfo>> GetDeviceInfosFromRegistry(ApplicationDbContext context, int enrollmentRuleId);

    /// <summary>
    /// Tests connection with the provided Registry Service configuration.
    /// </summary>
    /// <param name="testConfig">Registry Service configurations to test.</param>
    /// <returns>Error code if any error occurs while testing else null.</returns>
    Task<(bool, ErrorCode?)> TestRegistryConnection(RegistryServiceConfig testConfig);
}
