using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;

using System.Collections.Generic;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Profiles;

/// <summary>
/// Resolves device profiles and state, and checks action calls against the protocol and user
/// permissions.
/// </summary>
public interface IProfileAndStateParserService
{
	/// <summary>
	/// Takes the rules service at runtime so state updates can reach the rule engine.
	/// </summary>
	void Initialize(IRulesService2 rulesService);
	/// <summary>
	/// Returns null when no profile is available for the device type.
	/// </summary>
	ProfileRepresentation? GetProfile(DeviceType deviceType);

	ProfileRepresentation? GetProfile(CachedDevice device);
	/// <summary>
	/// A null id also has no profile.
	/// </summary>
	ProfileRepresentation? GetProfile(int? deviceTypeId);

	/// <summary>
	/// When a filter is given, only properties whose id it accepts are returned.
	/// </summary>
	StateLite GetStateLite(int deviceId, System.Predicate<string> propertyFilter = null);

	/// <summary>
	/// Updates the state of the specified device.
	/// </summary>
	/// <param name="context">The database context to use.</param>
	/// <param name="deviceId">The id of the device whose state needs to be updated.</param>
	/// <param name="updatedState">The updated state of the device.</param>
	/// <param name="userId">The id of the user initiating the update for a User Device, otherwise null.</param>
	/// <returns>The property ids that have had their values changed as a result of this state update.</returns>
	HashSet<string> UpdateDeviceState(ApplicationDbContext context, int deviceId, StateLite updatedState, int? userId);

	/// <summary>
	/// Looks up an action of the protocol by its id.
	/// </summary>
	Action GetProtocolAction(ProtocolDefinition protocol, string actionId);

	/// <summary>
	/// Checks the action and its inputs against the protocol and the user's permissions.
	/// </summary>
	bool IsValidActionCall(DeviceType deviceType, string actionId, IReadOnlyDictionary<string, string> inputs,
		IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

	/// <summary>
	/// Checks only against the protocol, without any user permissions.
	/// </summary>
	bool IsValidActionCall(ProtocolDefinition protocol, string actionId, IReadOnlyDictionary<string, string> inputs);

	/// <param name="deviceType">The device type</param>
	/// <param name="actionId">The action type string</param>
	/// <param name="permissions">The aggregated permissions from a device group</param>
	/// <param name="isNotFound">Flag to determine whether an action could be found</param>
	bool IsActionCallPermitted(DeviceType deviceType, string actionId, IReadOnlyList<IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> permissions,
		out bool isNotFound);

	/// <summary>
	/// Returns false when the device type has no action with that id.
	/// </summary>
	bool TryGetActionName(DeviceType deviceType, string actionId, out string actionName);

	/// <summary>
	/// Sets the provided action with all inputs default values from protocol representation
	/// </summary>
	void SetProfileActionWithDefaultValues(IDevice device, Action profileAction);

	/// <summary>
	/// Gets all device actions with all inputs default values from protocol representation
	/// </summary>
	List<Action> GetProfileActionsWithDefaultValues(IDevice device, bool evaluateHideCondition = true);

	/// <summary>
	/// Gets value of the specified property from device state.
	/// </summary>
	/// <param name="device">The device to get property state from.</param>
	/// <param name="propertyId">The property id.</param>
	/// <returns>Property state value.</returns>
	string GetPropertyStateValue(IDevice device, string propertyId);

	/// <summary>
	/// Parses the model name retrieved from the model name query performed on the summary page to avoid injection attacks in OData filters.
	/// </summary>
	/// <param name="queryModelName">The model name retrieved from the model name query performed on the summary page.</param>
	/// <returns>The parsed model name.</returns>
	string ParseModelName(string queryModelName);
}
