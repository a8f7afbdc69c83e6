using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Rules;
using Dratavo.IoT.ManagementServer.WebEntities.MessageTemplate;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Inputs;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using static Dratavo.IoT.Common.Utils.Constants;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;
using IDevice = Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities.IDevice;
using SpecialParameters = Dratavo.IoT.Common.Definitions.SpecialParameters;
namespace Dratavo.IoT.ManagementServer.Services.Profiles;

/// <summary>
///     Interface for the Profile and State Parser Service.
/// </summary>
public interface IProfileAndStateParserService
{
    /// <summary>
    /// Initializes all properties for profile and state parser service. 
    /// </summary>
    void Initialize(IRulesService2 rulesService);
    
    /// <summary>
    ///     Gets the Profile for the specified Device Type.
    /// </summary>
    /// <param name="deviceType">The Device Type with its Id and Protocol set; cannot be null.</param>
    /// <returns>The Profile for the Device Type, if it exists, otherwise an empty one.</returns>
    ProfileRepresentation GetProfile(DeviceType deviceType);

    /// <summary>
    ///     Gets the Profile for the specified Device.
    /// </summary>
    /// <param name="device">The Cached Device for which to retrieve the Profile; cannot be null.</param>
    /// <returns>The Profile for the Device, if it exists, otherwise an empty one.</returns>
    ProfileRepresentation GetProfile(CachedDevice device);

    /// <summary>
    ///     Gets the Profile for the specified Device.
    /// </summary>
    /// <param name="deviceTypeId">
    ///     The Device Type Id to use to retrieve the Device Type from the Cache, to get the profile; if
    ///     null, an empty Profile will be returned.
    /// </param>
    /// <returns>The Profile for the Device that matches the input Device Type Id, if it exists, otherwise an empty one.</returns>
    ProfileRepresentation GetProfile(int? deviceTypeId);

    /// <summary>
    ///     Gets the Lite form of the State for the specified Device.
    /// </summary>
    /// <param name="deviceId">The Device Id for which to retrieve the Lite Form of the Device State.</param>
    /// <param name="propertyFilter">The filter predicate for filtering properties in the returning state</param>
    /// <returns>The Lite State for the device, if it exists; otherwise, an empty State Lite.</returns>
    StateLite GetStateLite(int deviceId, Predicate<string> propertyFilter = null);

    /// <summary>
    ///     Updates the state of the specified device, and returns the list of all changed property Ids.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="deviceId">Device Id.</param>
    /// <param name="updatedState">The updated Device State.</param>
    /// <param name="userId">The User Id that triggered the state update; if null or invalid, no Audit entries will be created.</param>
    /// <returns>The list of changed property Ids.</returns>
    HashSet<string> UpdateDeviceState(ApplicationDbContext context, int deviceId, StateLite updatedState, int? userId);

    /// <summary>
    ///     Gets the Protocol Action for the specified Protocol and Action Id.
    /// </summary>
    /// <param name="protocol">The known protocol to check the Action Id for.</param>
    /// <param name="actionId">The Action Id to check.</param>
    /// <returns>The Protocol Action, if found, otherwise <c>null</c>.</returns>
    Action GetProtocolAction(ProtocolDefinition protocol, string actionId);

    /// <summary>
    ///     Verifies if the specified Device Type exists, the action exists for that Device Type, and the action input names
    ///     exist and the action input values are valid.
    /// </summary>
    /// <param name="deviceType">The Device Type with its Id and Protocol set; cannot be null.</param>
    /// <param name="actionId">Action Id.</param>
    /// <param name="inputs">An optional read only collection of distinct inputs, with input names as keys and input values as values. </param>
    /// <param name="userPermissions">User permissions.</param>
    /// <returns><c>True</c> if the Device Type exists, the action exist in the Profile and the inputs of the call are valid, otherwise <c>false</c>.</returns>
    bool IsValidActionCall(DeviceType deviceType, string actionId, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

    /// <summary>
    ///     Verifies if the specified Protocol contains a valid action definition, the action input names exist and the
    ///     action input values are valid.
    /// </summary>
    /// <param name="protocol">The known protocol to check the Action Id for.</param>
    /// <param name="actionId">The Action Id to check.</param>
    /// <param name="inputs">An optional read only collection of distinct inputs, with input names as keys and input values as values. </param>
    /// <returns><c>True</c> if the inputs of the call are valid, otherwise <c>false</c>.</returns>
    bool IsValidActionCall(ProtocolDefinition protocol, string actionId, IReadOnlyDictionary<string, string> inputs);

    /// <summary>
    ///     Verifies if permissions are satisfied to call action on device.
    /// </summary>
    /// <param name="deviceType">Device type</param>
    /// <param name="actionId">Action Id.</param>
    /// <param name="permissions">User permissions.</param>
    /// <param name="isNotFound">Action not found.</param>
    /// <returns><c>True</c> if user has permission to call action, otherwise <c>false</c>.</returns>
    bool IsActionCallPermitted(DeviceType deviceType, string actionId, IReadOnlyList<IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> permissions, out bool isNotFound);

    /// <summary>
    ///     Checks if the specified device type has the specified action. If yes, returns the action name.
    /// </summary>
    /// <param name="deviceType">Device type containing the profile.</param>
    /// <param name="actionId">Action Id.</param>
    /// <param name="actionName">Action name, if action present, otherwise null.</param>
    /// <returns><c>True</c> if action is present, otherwise <c>false</c>.</returns>
    bool TryGetActionName(DeviceType deviceType, string actionId, out string actionName);

    /// <summary>
    ///     Fills in missing property values in profile actions inputs using default values defined if we are not on the
    ///     device state-engine, sets human-readable error messages otherwise.
    /// </summary>
    /// <param name="device">Device</param>
    /// <param name="profileAction">Profile action</param>
    void SetProfileActionWithDefaultValues(IDevice device, Action profileAction);

    /// <summary>
    ///     Gets the profile actions of a specified device where each input has a default value set if we are not on the device
    ///     state-engine, human-readable error messages are set otherwise.
    /// </summary>
    /// <param name="device">Device.</param>
    /// <param name="evaluateHideCondition">Determines whether to evaluate the HideCondition when retrieving the actions. Default is set to true.</param>
    /// <returns>List of valid profile actions.</returns>
    List<Action> GetProfileActionsWithDefaultValues(IDevice device, bool evaluateHideCondition = true);

    /// <summary>
    ///     Gets the property value in the state of the device.
    /// </summary>
    /// <param name="device">Device.</param>
    /// <param name="propertyId">Property Id.</param>
    /// <returns>Value of the property from state.</returns>
    string GetPropertyStateValue(IDevice device, string propertyId);

    /// <summary>
    ///     Passes off to the Property Service to update the stored property, persist it back into the cache, notify the
    ///     relevant devices and audit the changes.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="propertyId">The Id of the property to update.</param>
    /// <param name="propertyValue">The new value of the property.</param>
    /// <param name="deviceIds">The Device Id(s) to notify of the property update.</param>
    /// <param name="userId">The User Id to include in the Notify message.</param>
    void UpdateDeviceStateForStoredProperty(ApplicationDbContext context, string propertyId, string propertyValue, IList<int> deviceIds, int? userId);

    /// <summary>
    /// Parses the string as a Model name properly.
    /// </summary>
    /// <param name="queryModelName">String containing the Model name.</param>
    /// <returns>The parsed Model name.</returns>
    string ParseModelName(string queryModelName);
}
