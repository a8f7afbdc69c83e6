/*
 * Validation checks used when building rules: whether device, device type and device group ids are
 * valid, whether an action call with its inputs is allowed under the given user permissions, and
 * whether a property has the expected type.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Database;

using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.Rules;

public interface IRuleValidationProxyService
{
	bool IsValidDevice(ApplicationDbContext dbContext, int id);
	bool IsValidDeviceType(ApplicationDbContext context, int id);
	bool IsValidDeviceGroup(ApplicationDbContext context, int id);

	bool IsValidActionCallForDeviceTypeId(ApplicationDbContext context, int deviceTypeId, string action,
		IReadOnlyDictionary<string, string> inputs,
		IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

	bool IsValidActionCallForDeviceId(ApplicationDbContext context, int deviceId, string action,
		IReadOnlyDictionary<string, string> inputs,
		IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

	/// <summary>
	/// Checks by device id, whereas IsValidDeviceTypePropertyType checks by device type id.
	/// </summary>
	bool IsValidDevicePropertyType(ApplicationDbContext context, int id, string property, PropertyType propertyType);

	bool IsValidDeviceTypePropertyType(ApplicationDbContext context, int deviceTypeId, string property,
		PropertyType expectedPropertyType);

	/// <summary>
	/// Connect properties are judged by name alone, without a database context.
	/// </summary>
	bool IsConnectProperty(string property);
	bool IsValidConnectProperty(string property);
}
