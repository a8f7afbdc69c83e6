/*
 * Resolves device-type profiles, reads and updates the cached state of devices, and checks action
 * calls against global actions and profile actions. Profile lookups go from a device or type id
 * through the in-memory device-type service, and each step returns null and logs when something is
 * missing. UpdateDeviceState is the main write path. It derives an active IP from the incoming
 * properties, merges constant, inherited and incoming properties into the cached state, and writes
 * that state back to the device cache. It then forwards semantic tags and refreshes the synthetic
 * link properties between agents and linked printers. Action checks look for a global action
 * first, then for a profile action, and validate the supplied inputs against the declared input
 * types, macros and stored-property rules.
 */
using System.Net;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;
using Dratavo.Connect.ManagementServer.Services.Properties;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.Services.StoredProperties;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using Dratavo.Connect.ProtocolDefinitions.Models;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.SemanticEngine;
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Parser;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using ErrorCode = Dratavo.Connect.ManagementServer.WebEntities.ErrorCode;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.Services.Profiles;

public class ProfileAndStateParserService : IProfileAndStateParserService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Dedicated property checked before any IPv4-typed property when choosing the active IP; a
    /// single valid value here wins over the semantic-type properties.
    /// </summary>
    private readonly IEnumerable<string> activeIpProperties = ["NetworkInfo#ipaddress"];
    /// <summary>
    /// Not set by the constructor; it stays null until Initialize is called.
    /// </summary>
    private IRulesService2 RulesService;

    public ProfileAndStateParserService(
        IMessageParser messageParser,
        IPropertyService propertyService,
        IGlobalActionService globalActionService,
        ISemanticEngine semanticEngine,
        ISemanticEngineService semanticEngineService,
        IBrowserNotificationService browserNotificationService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        ICacheManager cacheManager,
        ISemanticTagProcessorService semanticTagProcessorService,
        IUserRolesFilteringHelper userRolesFilteringHelper,
        IMacrosService macrosService,
        IProtocolAdaptersService protocolAdaptersService)
    {
        MessageParser = messageParser;
        PropertyService = propertyService;
        GlobalActionService = globalActionService;
        SemanticEngine = semanticEngine;
        SemanticEngineService = semanticEngineService;
        BrowserNotificationService = browserNotificationService;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        CacheManager = cacheManager;
        SemanticTagProcessorService = semanticTagProcessorService;
        UserRolesFilteringHelper = userRolesFilteringHelper;
        MacrosService = macrosService;
        ProtocolAdaptersService = protocolAdaptersService;
    }

    private IMessageParser MessageParser { get; }
    private IPropertyService PropertyService { get; }
    private IGlobalActionService GlobalActionService { get; }
    private ISemanticEngine SemanticEngine { get; }
    private ISemanticEngineService SemanticEngineService { get; }
    private IBrowserNotificationService BrowserNotificationService { get; }
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
    private ICacheManager CacheManager { get; }
    /// <summary>
    /// Fetched from CacheManager on every access rather than stored, so each use sees whatever
    /// device cache the manager currently returns.
    /// </summary>
    private ICacheManagerDevice CacheManagerDevice => CacheManager.GetCacheManagerDevice();
    private ISemanticTagProcessorService SemanticTagProcessorService { get; }
    private IMacrosService MacrosService { get; }
    private IProtocolAdaptersService ProtocolAdaptersService { get; }

    public void Initialize(IRulesService2 rulesService)
    {
        RulesService = rulesService;
    }

    private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

    public ProfileRepresentation GetProfile(DeviceType deviceType)
    {
        if (deviceType == null)
        {
            Log.Error("Failed to extract profile. Null device type");
            return null;
        }

        // The second argument is passed as true for every profile lookup in this class; both other
        // GetProfile overloads end up here.
        var profile = DeviceTypesInMemoryService.GetDeviceTypeProfile(deviceType.Id, true);
        if (profile == null)
        {
            Log.WithContextParams(
                deviceTypeId: deviceType.InternalId)
                .Error("Failed to find profile representation for device type {DeviceTypeId}", deviceType.Id);
            return null;
        }

        return profile;
    }

    /// <summary>
    /// Returns null for a null device, for a device without a type id, or when the type or its
    /// profile cannot be found, with each case logged along the chain.
    /// </summary>
    public ProfileRepresentation GetProfile(CachedDevice device)
    {
        if (device == null)
        {
            Log.Error("Failed to extract profile. Null device.");
            return null;
        }

        return GetProfile(device.DeviceTypeId);
    }

    public ProfileRepresentation GetProfile(int? deviceTypeId)
    {
        if (deviceTypeId == null)
        {
            Log.Error("Failed to extract profile. Null device type Id.");
            return null;
        }

        // Resolves the id to a DeviceType; a null result falls into the null-device-type branch of
        // the overload below, which logs and returns null.
        var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId, false);
        return GetProfile(deviceType);
    }

    /// <summary>
    /// The optional predicate is handed to the cache and selects property ids; passing null returns
    /// the whole state. The method returns null, with a warning, when the cache has no state for
    /// the device.
    /// </summary>
    public StateLite? GetStateLite(int deviceId, Predicate<string> propertyFilter = null)
    {
        var stateLite = CacheManagerDevice.GetDeviceStateCopy(deviceId, propertyFilter);
        if (stateLite == null)
        {
            Log.Warning("Null state for device {DeviceId}", deviceId);
            return null;
        }

        return stateLite;
    }

    /// <summary>
    /// Returns null when the device is null, when it has no cached state, or when the property id
    /// is absent; otherwise returns the raw string value.
    /// </summary>
    public string GetPropertyStateValue(IDevice device, string propertyId)
    {
        if (device == null)
        {
            return null;
        }
        var stateLite = GetStateLite(device.Id);
        string value = null;
        // TryGetValue leaves value null on a miss, so no separate existence check is needed.
        stateLite?.Properties.TryGetValue(propertyId, out value);

        return value;
    }

    /// <summary>
    /// Returns the set of changed property ids that the device cache reports; the incoming
    /// updatedState may itself gain inherited properties during the call.
    /// </summary>
    public HashSet<string> UpdateDeviceState(
        ApplicationDbContext context,
        int deviceId,
        StateLite updatedState,
        int? userId)
    {        
        Log.Debug("Updating device state. Device:{DeviceId}", deviceId);

        // Runs before inherited properties are added, so only the properties that actually arrived
        // are considered as IP sources.
        var activeIP = TryGetActiveIpAddress(updatedState);

        var currentState = CacheManagerDevice.GetDeviceStateCopy(deviceId);
        // A device without cached state starts from an empty state, so the merges below have a
        // dictionary to work on.
        currentState ??= new StateLite();
        int deviceTypeId = CacheManagerDevice.GetDeviceTypeId(deviceId);
        // The type's internal id, which may be null if the type is unknown; it is used for
        // constant and inherited property lookups.
        var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId, false)?.InternalId;
        var profile = GetProfile(deviceTypeId);
        var constantProperties = GetConstantProperties(deviceType);

        if (constantProperties != null)
        {
            Log.Debug("Merging constant properties");
            // Constants are merged into the current state before the incoming values, so an
            // incoming property with the same id overwrites a constant.
            MergeStates(currentState.Properties, constantProperties);
        }
        // Inherited values are added only where the incoming state has no value of its own. For
        // example, if an inherited pair is offered for an id that already arrived with the update,
        // the arrived value is kept.
        foreach (var property in SemanticEngineService.GetUpdatedInheritedProperties(deviceType, updatedState.Properties, currentState.Properties, profile))
        {
            if (!updatedState.Properties.ContainsKey(property.Item1))
            {
                updatedState.Properties.Add(property.Item1, property.Item2);
            }
        }
        // Reached only when the cache had no properties and no constants were merged; the incoming
        // state then becomes the whole state without a merge.
        if (!currentState.Properties.Any())
        {
            currentState = updatedState;
        }
        else
        {
            MergeStates(currentState.Properties, updatedState.Properties);
        }

        SyntheticDTO? updatedPropertyValue = null;
        // validIP true with a null ip still produces a DTO, with ActiveIpAddress null; this is the
        // multiple-IP case from TryGetActiveIpAddress.
        if (activeIP.validIP)
        {
            updatedPropertyValue = new SyntheticDTO { ActiveIpAddress = activeIP.ip };
        }
        var changedProperties = CacheManagerDevice.UpdateDeviceState(deviceId, currentState.Properties, updatedPropertyValue, userId);
        if (updatedState.SemanticTags != null && updatedState.SemanticTags.Count > 0)
        {
            // The protocol adapter id is dereferenced with Value, so this path expects the cache
            // to know an adapter for any device that sends semantic tags.
            SemanticTagProcessorService.ProcessIncomingAlerts(context, updatedState.SemanticTags, deviceId
                , CacheManagerDevice.GetProtocolAdapterId(deviceId)!.Value, CacheManagerDevice.GetProtocolId(deviceId));
        }
        // The link properties are written after the main state update, so they come from the state
        // just stored, including a link id property that may have changed in this update.
        if (profile?.IsAgent == true || profile?.IsLinkedPrinter == true)
        {
            SetLinkedDeviceProperties(deviceId, userId, profile);
        }

        return changedProperties;
    }

    /// <summary>
    /// Returns null for a null protocol or when no action in the protocol profile has that id; the
    /// id comparison is ordinal and case-sensitive.
    /// </summary>
    public Action GetProtocolAction(ProtocolDefinition protocol, string actionId)
    {
        if (protocol == null)
        {
            return null;
        }

        return MessageParser.GetProfileActions(protocol.ProtocolProfile).FirstOrDefault(c => c.Id.Equals(actionId));
    }

    /// <summary>
    /// Checks only that the action exists in the protocol profile and that its inputs are valid. No
    /// user permissions are involved, and no profile is passed, so macro inputs get no bypass.
    /// </summary>
    public bool IsValidActionCall(
        ProtocolDefinition protocol,
        string actionId,
        IReadOnlyDictionary<string, string?> inputs)
    {
        if ( protocol == null)
        {
            return false;
        }
        var profileAction = MessageParser.GetProfileActions(protocol.ProtocolProfile)
            .FirstOrDefault(c => c.Id.Equals(actionId));

        return profileAction != null && AreActionInputsValid(profileAction, inputs);
    }

    /// <summary>
    /// Every permission set in the list must allow the action, so an empty list permits it.
    /// isNotFound is set only when neither a global action nor a profile action matches; a null
    /// profile also counts as not found.
    /// </summary>
    public bool IsActionCallPermitted(
        DeviceType deviceType,
        string actionId,
        IReadOnlyList<IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> permissions,
        out bool isNotFound)
    {
        isNotFound = false;
        if (deviceType == null)
        {
            return false;
        }

        // Global actions are searched before profile actions, so a global action with the same id
        // as a profile action decides the result.
        var globalActions = GlobalActionService.GetAllGlobalActions([deviceType.Id]);
        var globalActionMatch = globalActions.FirstOrDefault(a => a.Id == actionId);
        if (globalActionMatch != null)
        {
            return permissions.All(
                permission => UserRolesFilteringHelper.IsActionCallPermitted(globalActionMatch, permission));
        }

        var profile = GetProfile(deviceType);
        if (!TryGetAction(profile, actionId, out var profileAction))
        {
            isNotFound = true;
            return false;
        }
        // The profile can return an action with this id as a placeholder; it is allowed without
        // checking permissions.
        if (profileAction.Id.Equals("none#none"))
        {
            Log.Debug(
                "Call made to check permissions for action {ActionId} for {DeviceTypeInternalId} but placeholder was returned. Permitting action call.",
                actionId,
                deviceType.InternalId);
            return true;
        }

        return permissions.All(permission => UserRolesFilteringHelper.IsActionCallPermitted(profileAction, permission));
    }

    /// <summary>
    /// Unlike the overload above, a permission failure throws UnauthorizedAccessException instead
    /// of returning false. A missing action or invalid inputs return false.
    /// </summary>
    public bool IsValidActionCall(
        DeviceType deviceType,
        string actionId,
        IReadOnlyDictionary<string, string?> inputs,
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
    {
        if (deviceType == null)
        {
            return false;
        }

        var globalActions = GlobalActionService.GetAllGlobalActions([deviceType.Id]);
        var globalActionMatch = globalActions.FirstOrDefault(a => a.Id == actionId);
        if (globalActionMatch != null)
        {
            if (!UserRolesFilteringHelper.IsActionCallPermitted(globalActionMatch, userPermissions))
            {
                throw new UnauthorizedAccessException(ErrorCode.DeviceActionInsufficientUserPermissions, "User does not have sufficient device action permissions to execute action " + actionId);
            }

            // Global actions are validated without a profile, so the macro bypass inside
            // AreActionInputsValid never applies to them.
            return AreActionInputsValid(globalActionMatch, inputs);
        }

        var profile = GetProfile(deviceType);
        if (!TryGetAction(profile, actionId, out var profileAction))
        {
            return false;
        }

        if (!UserRolesFilteringHelper.IsActionCallPermitted(profileAction, userPermissions))
        {
            throw new UnauthorizedAccessException(ErrorCode.DeviceActionInsufficientUserPermissions, "User does not have sufficient device action permissions to execute action " + actionId);
        }

        // Passing the profile enables the macro check. A string input that is a single property
        // macro is accepted when the referenced property has the same type as the input.
        return AreActionInputsValid(profileAction, inputs, profile);
    }

    /// <summary>
    /// Returns the display name of the global action if one matches, otherwise the name of the
    /// profile action; actionName is null when neither exists.
    /// </summary>
    public bool TryGetActionName(DeviceType deviceType, string actionId, out string actionName)
    {
        var globalActionMatch = GlobalActionService.GetAllGlobalActions([deviceType.Id])
            ?.FirstOrDefault(x => x.Id == actionId);

        if (globalActionMatch != null)
        {
            actionName = globalActionMatch.Name;
            return true;
        }

        var profile = GetProfile(deviceType);
        if (TryGetAction(profile, actionId, out var profileAction))
        {
            actionName = profileAction.Name;
            return true;
        }

        actionName = null;
        return false;
    }

    /// <summary>
    /// A device without a type id is looked up with id 0. The returned actions get default values
    /// from the device's current state, and the input types of those action objects are changed in
    /// place.
    /// </summary>
    public List<Action> GetProfileActionsWithDefaultValues(IDevice device, bool evaluateHideCondition = true)
    {
        var deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId ?? default, false);
        var profileActions = DeviceTypesInMemoryService.GetDeviceProfileActions(deviceType.Id).ToList();
        var stateLite = GetStateLite(device.Id);

        if (evaluateHideCondition)
        {
            // Hidden actions are filtered using the device's state, or an empty dictionary when it
            // has none, together with the protocol's internal id when the protocol is found.
            int protocolId = CacheManager.GetCacheManagerDevice().GetProtocolId(device.Id);
            var protocol = ProtocolAdaptersService.GetProtocolById(protocolId);
            profileActions = SemanticEngineService.FilteroutHiddenActions(
                deviceType.InternalId,
                stateLite?.Properties ?? new Dictionary<string, string>(0),
                profileActions,
                protocol?.InternalId).ToList();
        }

        foreach (var profileAction in profileActions)
        {
            SetProfileActionWithDefaultValues(stateLite, profileAction);
        }

        return profileActions;
    }

    /// <summary>
    /// Does nothing for a null action; otherwise it uses the device's current cached state, and the
    /// state may be null.
    /// </summary>
    public void SetProfileActionWithDefaultValues(IDevice device, Action profileAction)
    {
        if (profileAction != null)
        {
            var stateLite = GetStateLite(device.Id);
            SetProfileActionWithDefaultValues(stateLite, profileAction);
        }
    }

    public string ParseModelName(string queryModelName)
    {
        if (string.IsNullOrWhiteSpace(queryModelName))
        {
            return null;
        }
        if (!queryModelName.Contains("@@"))
        {
            return queryModelName;
        }
        var nameParts = queryModelName.Split(["@@"], StringSplitOptions.None);
        if (nameParts.Length != 3)
        {
            Log.Error("Can not parse model name: {QueryModelName}", queryModelName);
            return null;
        }

        return nameParts[1];
    }

    /// <summary>
    /// Returns null when no semantic entity exists for the internal id, including a null id; the
    /// caller then skips the constant merge.
    /// </summary>
    private Dictionary<string, string>? GetConstantProperties(string deviceTypeInternalId)
    {
        var semanticEntity = SemanticEngineService.GetSemanticEntity(deviceTypeInternalId);
        if (semanticEntity == null)
        {
            Log.Error("Failed to get Constant Properties, entity is null");
            return null;
        }
        return semanticEntity.GetConstantProperties();
    }
    /// <summary>
    /// Only inputs with a resource reference get a default. When the referenced property has a
    /// value in the state, the input's default becomes a one-element array holding that value;
    /// other inputs keep their existing default.
    /// </summary>
    private void SetProfileActionWithDefaultValues(StateLite? stateLite, Action profileAction)
    {
        foreach (var input in profileAction.Inputs.Values)
        {
            string defaultValue;
            if (!string.IsNullOrEmpty(input.ResourceReference)
                && stateLite != null
                && PropertyService.TryGetPropertyValue(stateLite, input.ResourceReference, out defaultValue))
            {
                input.Type.DefaultValue = [defaultValue];
            }
        }
    }

    /// <summary>
    /// Copies every updated property into the current dictionary, overwriting values with the same
    /// id. Ids containing '[' are treated as dynamic array entries, and the stored entries of that
    /// array are replaced as a whole.
    /// </summary>
    private void MergeStates(Dictionary<string, string> currentProperties, Dictionary<string, string> updatedProperties)
    {
        var resourceIdsProcessed = new List<string>();
        foreach (var propId in updatedProperties.Keys)
        {
            if (propId.Contains('['))
            {
                // Found dynamic array event
                var coreResourceId = propId.Split("[".ToCharArray())[0];

                // If first event of the array, remove the old entries
                if (!resourceIdsProcessed.Contains(coreResourceId))
                {
                    resourceIdsProcessed.Add(coreResourceId);
                    // Keys are copied to a list first because the dictionary is modified inside
                    // the loop. The match is by plain prefix, so any current key beginning with
                    // the core id is removed, including ids that merely start with the same text.
                    foreach (var key in currentProperties.Keys.ToList())
                    {
                        if (key.StartsWith(coreResourceId))
                        {
                            currentProperties.Remove(key);
                        }
                    }
                }
            }
            // Runs for array entries too, after the old entries are cleared, so all entries of the
            // array that arrived in this update are kept. For example, incoming "alarms[0]#code"
            // and "alarms[1]#code" clear the old "alarms…" keys once and then add both.
            if (currentProperties.ContainsKey(propId))
            {
                currentProperties[propId] = updatedProperties[propId];
            }
            else
            {
                currentProperties.Add(propId, updatedProperties[propId]);
            }
        }
    }

    /// <summary>
    /// A profile that is null or has no actions is logged and treated as not found; otherwise this
    /// is a dictionary lookup by action id.
    /// </summary>
    private bool TryGetAction(IProfileRepresentation? profile, string action, out Action? outAction)
    {
        outAction = null;
        if (profile?.Actions == null)
        {
            Log.Error("Cannot check because of null input profile");
            return false;
        }
        return profile.Actions.TryGetValue(action, out outAction);
    }

    private bool AreActionInputsValid(
        IAction action,
        IReadOnlyDictionary<string, string?> inputs,
        ProfileRepresentation? deviceProfile = null)
    {
        // Quick reject: fewer supplied inputs than required ones cannot succeed. Passing this
        // check does not prove that all required inputs are present, because extra keys also
        // count; the loop below checks each required input.
        if (action.Inputs.Count(c => !c.Value.Optional) > inputs.Count)
        {
            return false;
        }
        var actionInputs = action.Inputs.Values.ToList();
        foreach (var inputParam in actionInputs)
        {
            // Supplied keys that the action does not declare are never examined, and an empty
            // string counts as not supplied.
            if (inputs.TryGetValue(inputParam.Id, out var input) && !string.IsNullOrEmpty(input))
            {
                // Inputs with enum labels skip all value checks in this method.
                var isEnumInputType = inputParam.Type.EnumValues?.Labels?.Count > 0;
                if (!isEnumInputType)
                {
                    // Check if action input is macros then bypass the IsValidPropertyTypeValue
                    if (deviceProfile is not null &&
                        inputParam.Type.Type is PropertyType.@string or PropertyType.PT_STRING_CONSTRAINED)
                    {
                        var analyzedMacros = MacrosService.AnalyzeString(input);
                        if (analyzedMacros.HasMacros)
                        {
                            // The bypass applies only when the whole value is exactly one
                            // property-based macro. Mixed text, or more than one macro, goes
                            // through normal type validation, which checks the literal text
                            // including the macro.
                            if (analyzedMacros.StringParts?.Count == 1 && 
                                analyzedMacros.StringParts[0].Macro is PropertyBasedGenericMacro)
                            {
                                var stringPart = analyzedMacros.StringParts[0];
                                // The active IP macro is accepted without a type check.
                                if (stringPart.UseCase.MacroId == "synthetic#active_ip_address")
                                {
                                    continue;
                                }

                                if (PropertyService.TryGetPropertyType(deviceProfile, stringPart.UseCase.MacroId, out var type) &&
                                    type == inputParam.Type.Type)
                                {
                                    continue;
                                }
                            }
                        }
                    }

                    if (!PropertyService.IsValidPropertyTypeValue(inputParam.Type.Type, input))
                    {
                        Log.Error(
                            "Invalid property value for action input {InputId} and property type {PropertyType}",
                            inputParam.Id,
                            inputParam.Type.Type);
                        return false;
                    }

                    // Inputs that reference a stored property get a second check with the
                    // stored-property rules, using a resource type built from the input's own type
                    // settings and marked readable and writable.
                    if (inputParam.ResourceReference != null && inputParam.ResourceReference.StartsWith(GlobalConstants.StoredPropertyPrefix + "#"))
                    {
                        var propertyType = new ResourceType()
                        {
                            MaxStringLength = inputParam.Type.MaxStringLength,
                            EnumValues = inputParam.Type.EnumValues,
                            PreferredMetricUnits = inputParam.Type.PreferredMetricUnits,
                            PreferredImperialUnits = inputParam.Type.PreferredImperialUnits,
                            RangeValues = inputParam.Type.RangeValues,
                            Readable = true,
                            Type = inputParam.Type.Type,
                            UnitOfMeasure = inputParam.Type.UnitOfMeasure,
                            Writable = true,
                            StepSize = inputParam.Type.StepSize
                        };
                        var value = input.ToString();

                        if (!StoredPropertyHelper.IsPropertyValueValid(ref value, propertyType, out var invalidCode))
                        {
                            Log.Error(
                                "Invalid value for stored property {InputId}. {BulkImportErrorCode}",
                                inputParam.Id,
                                invalidCode);
                            return false;
                        }
                    }
                }
            }
            else if (!inputParam.Optional)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Valid means it parses as an IP address and is not in the default address list; the list is
    /// compared against the raw string.
    /// </summary>
    private bool ValidateIpAddress(string ipAddress)
    {
        if (IPAddress.TryParse(ipAddress, out var ip) && !GlobalConstants.DefaultIpAddressList.Contains(ipAddress))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns (true, ip) when exactly one IP is found, (true, null) when several distinct IPs are
    /// present and none is chosen, and (false, null) when none is found or the lookup throws. The
    /// caller sends an active IP update only when the first item is true.
    /// </summary>
    private (bool validIP, string? ip) TryGetActiveIpAddress(StateLite updatedState)
    {
        try
        {
            var ipProperties = DeviceTypesInMemoryService.GetPropertyIdsBySemanticType(DataPointSemanticType.IPv4);
            var activeIpCheck = TryGetSingleValidIp(updatedState.Properties, activeIpProperties, out var activeIpAddress);
            var ipsCheck = TryGetSingleValidIp(updatedState.Properties, ipProperties, out var ipAddress);

            string? ipToSet = null;

            // Prefer the dedicated active IP property if it is unambiguously valid
            if (activeIpCheck == IpCheckResult.Single)
            {
                ipToSet = activeIpAddress;
            }
            else if (ipsCheck == IpCheckResult.Single)
            {
                ipToSet = ipAddress;
            }
            else
            {
                // No single unambiguous IP — indicate that the active IP should be cleared
                if (activeIpCheck == IpCheckResult.Multiple || ipsCheck == IpCheckResult.Multiple)
                {
                    Log.Warning("Multiple IPs found for device; clearing active IP.");
                    // Return true to signal an update attempt, but no IP => clears active IP
                    return (true, null);
                }

                // None found -> nothing to set
                return (false, null);
            }

            Log.Debug("Found Active IP address " + ipToSet + " assigned for device.");
            return (true, ipToSet);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to set active IP address for device");
            return (false, null);
        }
    }

    /// <summary>
    /// When a profile is both agent and linked printer, the agent branch runs and the printer
    /// branch does not. Exceptions are logged and give false.
    /// </summary>
    private bool SetLinkedDeviceProperties(int deviceId, int? userId, ProfileRepresentation deviceProfile)
    {
        try
        {
            if (deviceProfile.IsAgent)
            {
                // set printer info on agent device
                return SetLink(
                    deviceId,
                    userId,
                    DataPointSemanticType.EDGE_LINKED_PRINTER,
                    "synthetic#linked_printer_id",
                    "synthetic#linked_printer_name");
            }

            if (deviceProfile.IsLinkedPrinter)
            {
                // set agent info on printer device
                return SetLink(
                    deviceId,
                    userId,
                    DataPointSemanticType.PRINTER_LINKED_AGENT,
                    "synthetic#linked_agent_id",
                    "synthetic#linked_agent_name");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to set linked device properties for device {DeviceId}.", deviceId);
        }

        return false;
    }

    /// <summary>
    /// Reads the device's own property of the given semantic type as the internal id of the linked
    /// device. It stores that id in the synthetic id property, then looks up the linked device and
    /// stores its name in the synthetic name property.
    /// </summary>
    private bool SetLink(
        int deviceId,
        int? userId,
        DataPointSemanticType linkSemanticType,
        string syntheticLinkIdProp,
        string syntheticLinkNameProp)
    {
        try
        {
            // Only the first property id of that semantic type is used.
            var propId = DeviceTypesInMemoryService.GetPropertyIdsBySemanticType(linkSemanticType).FirstOrDefault();
            if (string.IsNullOrEmpty(propId))
            {
                return false;
            }
            if (!CacheManagerDevice.TryGetDeviceProp_Legacy(deviceId, propId, out var linkedInternalId))
            {
                return false;
            }
            var newProps = new Dictionary<string, string>
            {
                { syntheticLinkIdProp, linkedInternalId },
            };
            // The id is written before the linked device is looked up, so it is stored even when
            // no matching device exists.
            CacheManagerDevice.UpdateDeviceState(deviceId, newProps, null, userId);

            var deviceIds = CacheManagerDevice.GetDeviceIdsByInternalId(linkedInternalId);
            // No match, or a blank link id, clears the name property by writing a null value, and
            // the call returns false.
            if (deviceIds == null || deviceIds.Count == 0 || string.IsNullOrWhiteSpace(linkedInternalId))
            {
                Log.Warning("No devices found with internal id {InternalId}", linkedInternalId);
                // if there is no linked device, ensure the linked name property is set to null
                CacheManagerDevice.UpdateDeviceState(
                    deviceId,
                    new Dictionary<string, string>
                    {
                        { syntheticLinkNameProp, null!}
                    },
                    null,
                    userId);
                return false;
            }
            // When several devices share the internal id, the first one returned by the cache
            // supplies the name.
            var linkedDeviceId = deviceIds.First();
            // A missing or blank name leaves the previous name property unchanged and returns
            // false.
            if (!CacheManagerDevice.TryGetDeviceProp_Legacy(linkedDeviceId, "synthetic#device_name", out var linkedDeviceName)
                || string.IsNullOrWhiteSpace(linkedDeviceName))
            {
                return false;
            }
            newProps = new Dictionary<string, string>
            {
                { syntheticLinkNameProp, linkedDeviceName },
            };
            CacheManagerDevice.UpdateDeviceState(deviceId, newProps, null, userId);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to set link properties for DeviceId {DeviceId}", deviceId);
            return false;
        }
    }

    private IpCheckResult TryGetSingleValidIp(
        IReadOnlyDictionary<string, string> stateProperties,
        IEnumerable<string> ipProperties,
        out string? ipAddress)
    {
        ipAddress = null;
        var validIps = new HashSet<string>();

        foreach (var propertyId in ipProperties)
        {
            if (stateProperties.TryGetValue(propertyId, out var ip))
            {
                if (ValidateIpAddress(ip))
                {
                    validIps.Add(ip);
                }

                // Early exit: no need to continue once we have more than one distinct valid IP
                if (validIps.Count > 1)
                {
                    break;
                }
            }
        }
        if (validIps.Count == 1)
        {
            ipAddress = validIps.FirstOrDefault();
        }

        return validIps.Count switch
        {
            0 => IpCheckResult.None,
            1 => IpCheckResult.Single,
            _ => IpCheckResult.Multiple
        };
    }

    /// <summary>
    /// Count of distinct valid IPs found: none, exactly one, or more than one.
    /// </summary>
    private enum IpCheckResult
    {
        None,
        Single,
        Multiple
    }
}
