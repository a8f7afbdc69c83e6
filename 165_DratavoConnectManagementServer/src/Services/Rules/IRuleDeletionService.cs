/*
 * Deletes rules by id, or every rule attached to given devices, a device group or a device type,
 * using the caller's context.
 */
using Dratavo.Connect.ManagementServer.Database;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Rules;

public interface IRuleDeletionService
{
	Task<IEnumerable<int>> DeleteRulesAsync(ApplicationDbContext context, IEnumerable<int> ruleIds);
	Task DeleteDeviceRulesAsync(ApplicationDbContext context, params int[] deviceIds);
	Task DeleteDeviceGroupRulesAsync(ApplicationDbContext context, int groupId);
	Task DeleteDeviceTypeRulesAsync(ApplicationDbContext context, int deviceTypeId);
}
