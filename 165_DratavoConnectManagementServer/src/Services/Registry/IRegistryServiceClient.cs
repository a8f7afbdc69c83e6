using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Registry;

/// <summary>
/// Client for the registry service used in enrollment lookups.
/// </summary>
public interface IRegistryServiceClient
{
	/// <summary>
	/// Call before the registry is queried; the later calls use this configuration.
	/// </summary>
	void Configure(RegistryServiceConfig registryServiceConfig);

	/// <summary>
	/// Gets the list of device infos from the registry service using the enrollment input key.
	/// </summary>
	/// <param name="context">Application DB context.</param>
	/// <param name="enrollmentRuleId">The id of the enrollment rule.</param>
	Task<List<ThingNetworkInfo>> GetDeviceInfosFromRegistry(ApplicationDbContext context, int enrollmentRuleId);

	/// <summary>
	/// Tests registry service connection.
	/// </summary>
	/// <param name="testConfig">Test configuration.</param>
	/// <returns>A tuple containing status of the test and error code if any.</returns>
	Task<(bool status, ErrorCode? error)>TestRegistryConnection(RegistryServiceConfig testConfig);
}
