/*
 * Builds the lists of actions a user may run on one device or on a set of device types. It can
 * also narrow one action's inputs to match the device's current state. Both paths take global
 * actions, drop those not allowed for the device type, add profile actions, prune
 * certificate-related actions and filter by user permissions. The device view service then turns
 * the remaining actions into form views. For device types, the caller's permissions are first
 * narrowed by AND-ing in the permissions of any device and device group filters.
 */
using System.Reflection;
using System.Text.Json;
using Serilog;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.DeviceViews;
using Dratavo.Connect.ManagementServer.Services.Helpers;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;
using ArgSemanticType = Dratavo.Connect.SemanticEngine.Parser.ArgSemanticType;
using ActionSemanticType = Dratavo.Connect.SemanticEngine.Parser.ActionSemanticType;

namespace Dratavo.Connect.ManagementServer.Services;

/// <inheritdoc />
public class ActionRulesService(
    IGlobalActionService globalActionService,
    IDevicesDatabaseService devicesDatabaseService,
    IDeviceViewService deviceViewService,
    IProfileAndStateParserService profileAndStateParserService,
    IUserRolesFilteringHelper userRolesFilteringHelper,
    IDeviceTypesInMemoryService deviceTypesInMemoryService,
    ISemanticEngineService semanticEngineService,
    IConditionEvaluator conditionEvaluator,
    IActionInfoResolverService actionInfoResolverService)
  : IActionRulesService
{
  /// <summary>
  /// Logger bound to the declaring class, found by reflection at type initialization.
  /// </summary>
  private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

  /// <summary>
  /// Maps each global certificate action id to the input semantic flag that
  /// PruneProfileAndGlobalActions looks for when deciding whether that global action stays.
  /// </summary>
  private static readonly Dictionary<string, ArgSemanticType> globalActionIdToSemanticFlagMap = new()
  {
    ["Global_PushFilestoreRootCertificate"] = ArgSemanticType.Connect_FileStore_Server_Root_PushFile,
    ["Global_DeployFilestoreRootCertificate"] = ArgSemanticType.Connect_FileStore_Server_Root,
    ["Global_PushDratavoConnectRootCertificate"] = ArgSemanticType.Connect_Root
  };

  /// <summary>
  /// Constructor parameters captured once into read-only properties; no other state is kept between
  /// calls.
  /// </summary>
  private IConditionEvaluator ConditionEvaluator { get; } = conditionEvaluator;
  private IDevicesDatabaseService DevicesDatabaseService { get; } = devicesDatabaseService;
  private IGlobalActionService GlobalActionService { get; } = globalActionService;
  private IDeviceViewService DeviceViewService { get; } = deviceViewService;
  private IProfileAndStateParserService ProfileAndStateParserService { get; } = profileAndStateParserService;
  private IUserRolesFilteringHelper UserRolesFilteringHelper { get; } = userRolesFilteringHelper;
  private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; } = deviceTypesInMemoryService;
  private ISemanticEngineService SemanticEngineService { get; } = semanticEngineService;
  private IActionInfoResolverService ActionInfoResolverService { get; } = actionInfoResolverService;

  public async ValueTask<IEnumerable<ActionFormView>> GetDeviceActions(
    ApplicationDbContext dbContext,
    int deviceId,
    bool evaluateHideCondition,
    bool showForUnenrolledDevices)
  {
    // Unenrolled devices can be included only through the approved-device lookup; otherwise the
    // device must be active. Either lookup returning null ends in a not-found error.
    var device = showForUnenrolledDevices ? DevicesDatabaseService.FindApprovedDeviceById(dbContext, deviceId) : DevicesDatabaseService.FindActiveDeviceById(dbContext, deviceId);
    if (device == null)
    {
      throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId, $"Invalid device id '{deviceId}'");
    }

    List<Action> actions = await GetAllDeviceActions(dbContext, device, evaluateHideCondition, showForUnenrolledDevices);

    return DeviceViewService.GetActionForms(actions);
  }

  public async ValueTask<ActionFormView> GetDeviceAction(
    ApplicationDbContext dbContext,
    int deviceId,
    string actionId)
  {
    var device = DevicesDatabaseService.FindActiveDeviceById(dbContext, deviceId);
    if (device == null)
    {
      throw new EntityNotFoundException(ErrorCode.NotFoundDevice, deviceId, $"Invalid device id '{deviceId}'");
    }

    // Permissions are bypassed here so that an action the user may not call is reported as
    // unauthorized below, not as not found. Hidden conditions are not evaluated, so hidden actions
    // can still be fetched by id.
    var actions = await GetAllDeviceActions(dbContext, device, false, false, true);

    var action = actions.FirstOrDefault(a => a.Id == actionId);

    if (action != null)
    {
      var userPermissions = await UserRolesFilteringHelper.GetDevicePermissions(dbContext, [deviceId]);
      // A null permission map skips the check entirely. A map that lacks this device rejects the
      // call, as does a map whose entry forbids the action.
      if (userPermissions != null && (!userPermissions.TryGetValue(deviceId, out var devicePermissions) || !UserRolesFilteringHelper.IsActionCallPermitted(action, devicePermissions)))
      {
        throw new UnauthorizedAccessException(ErrorCode.DeviceActionInsufficientUserPermissions,
          $"User does not have sufficient device action permissions to get action {action.Id}");
      }

      var stateLite = ProfileAndStateParserService.GetStateLite(deviceId);
      // Runs only for the single requested action, so the list returned by GetDeviceActions keeps
      // its unconstrained enum and range values.
      ApplyConditionalConstraints(stateLite, device, action);

      return DeviceViewService
        .GetActionForms([action])
        .FirstOrDefault()!;
    }

    throw new EntityNotFoundException(ErrorCode.NotFoundAction, actionId, $"Invalid action id '{actionId}'");
  }

  private void ApplyConditionalConstraints(StateLite stateLite, IDevice device, Action profileAction)
  {
    // Bad input is only logged and the action is returned unchanged, so the caller still gets a
    // form.
    if (stateLite == null || device == null || profileAction == null)
    {
      Log.Error("One of the parameters (state, device or action) is null");
      return;
    }

    // Only inputs that declare at least one condition are visited; inputs with a null Type or null
    // condition list are skipped.
    var inputsWithConditions = profileAction.Inputs?.Values.Where(inp => inp.Type?.ConditionValues?.Count > 0);
    if (inputsWithConditions == null || !inputsWithConditions.Any())
    {
      return;
    }

    foreach (var actionInput in inputsWithConditions)
    {
      try
      {
        // Each input is wrapped on its own so that an exception on one input is logged and the
        // remaining inputs are still constrained.
        ApplyConditionsForInput(actionInput, stateLite, device);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Unexpected error while applying conditions to input {InputName}", actionInput.Name);
      }
    }
  }

  private void ApplyConditionsForInput(ActionInput actionInput, StateLite stateLite, IDevice device)
  {
    // Conditions are tried in list order and the first one that evaluates true decides. Every
    // switch branch returns, so a matching condition of any other kind also stops the search and
    // changes nothing.
    foreach (var condition in actionInput.Type.ConditionValues!)
    {
      if (ConditionEvaluator.Evaluate(stateLite, device, condition))
      {
        switch (condition)
        {
          case EnumCondition enumCond:
            ApplyEnumConstraint(actionInput, enumCond);
            return;
          case RangeCondition rangeCond:
            ApplyRangeConstraint(actionInput, rangeCond);
            return;
          default:
            return;
        }
      }
    }
  }

  /// <summary>
  /// Replaces the input's enum choices with the condition's available values and keeps the original
  /// labels for values it can find. It has no effect when the input has no enum.
  /// </summary>
  private void ApplyEnumConstraint(ActionInput actionInput, EnumCondition enumCond)
  {
    if (actionInput.Type.EnumValues == null)
    {
      return;
    }

    var originalEnum = actionInput.Type.EnumValues;

    var filteredLabels = new List<string>();

    // If the original enum has no labels, the new enum gets an empty label list as well.
    if (originalEnum.Labels?.Count > 0)
    {
      filteredLabels = enumCond.AvailableValues
        .Select(v =>
        {
          // The label is looked up by the value's position in the original list. With Values
          // [a,b,c], Labels [A,B,C] and available [c,a], the labels become [C,A]. An available
          // value d that is not in Values keeps d as its own label.
          int index = originalEnum.Values.IndexOf(v);

          if (index < 0 || index >= (originalEnum.Labels?.Count ?? 0))
          {
            return v;
          }

          return originalEnum.Labels[index];
        })
        .ToList();
    }

    actionInput.Type.EnumValues = new()
    {
      Values = enumCond.AvailableValues,
      Labels = [.. filteredLabels]
    };

    // Only the first default entry is checked. If it is no longer an allowed value, the
    // condition's default replaces it, or the default becomes null when the condition has none.
    if (actionInput.Type.DefaultValue != null && !enumCond.AvailableValues.Contains(actionInput.Type.DefaultValue[0]))
    {
      actionInput.Type.DefaultValue = enumCond.DefaultValue?.Length > 0 ? [.. new List<string>([enumCond.DefaultValue])] : null;
    }
  }

  /// <summary>
  /// A range condition only narrows inputs that already have range values; other inputs are left as
  /// they are.
  /// </summary>
  private void ApplyRangeConstraint(ActionInput actionInput, RangeCondition rangeCond)
  {
    if (actionInput.Type.RangeValues == null)
    {
      return;
    }

    actionInput.Type.RangeValues = new()
    {
      MinValue = rangeCond.MinValue,
      MaxValue = rangeCond.MaxValue
    };
  }

  /// <inheritdoc />
  public async ValueTask<Dictionary<int, IEnumerable<ActionFormView>>> GetDeviceTypeActions(ApplicationDbContext dbContext, int[] deviceTypeIds, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>? userPermissions,
    int[]? permFilterDeviceIds, int[]? permFilterDeviceGroupIds)
  {
    Dictionary<int, IEnumerable<ActionFormView>> actionDict = [];

    // A single deactivated type among the requested ids yields an empty result for all of them.
    if (DeviceTypesInMemoryService.HaveAnyInactivatedType(deviceTypeIds))
    {
      return actionDict;
    }

    // The parameter is overwritten with the effective permissions. A null result, either from
    // missing filter entries or from null caller permissions with nothing to merge, yields an
    // empty dictionary.
    if ((userPermissions = await GetDeviceTypeEffectivePermissions()) == null)
    {
      return actionDict;
    }

    foreach (int deviceTypeId in deviceTypeIds)
    {
      var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId);
      if (deviceType == null)
      {
        // An unknown id throws even if earlier ids were already resolved, so no partial dictionary
        // is returned.
        throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, deviceTypeId, $"Invalid device type id '{deviceTypeId}'");
      }

      var filteredActions = GlobalActionService.GetAllGlobalActions([deviceTypeId]);
      FilterGlobalActionsNotAllowedForDeviceType(filteredActions, deviceType);
      filteredActions.AddRange(DeviceTypesInMemoryService.GetDeviceProfileActions(deviceType.Id));
      // Pruning runs after the profile actions are added because it depends on the flags and
      // inputs of both global and profile actions.
      PruneProfileAndGlobalActions(filteredActions);
      UserRolesFilteringHelper.FilterNonAllowedActionsInPlace(filteredActions, userPermissions);
      var actionViews = DeviceViewService.GetActionForms(filteredActions);

      actionDict.Add(deviceTypeId, actionViews);
    }

    return actionDict;

    // Starts from a copy of the caller's permissions and AND-merges the entries of every filtered
    // device and then every filtered group into it. Any requested id missing from its lookup makes
    // the whole result null. A lookup that returns null adds no restriction from that filter.
    async ValueTask<IReadOnlyDictionary<PermissionTypes, FunctionPermissions>?> GetDeviceTypeEffectivePermissions()
    {
      Dictionary<PermissionTypes, FunctionPermissions>? mergedPermissions = null;

      if (permFilterDeviceIds is { Length: > 0 })
      {
        var devicePermissions = await UserRolesFilteringHelper.GetDevicePermissions(dbContext, permFilterDeviceIds);
        if (devicePermissions != null)
        {
          mergedPermissions = userPermissions!.ToDictionary(kv => kv.Key, kv => kv.Value);
          foreach (int permissionDeviceId in permFilterDeviceIds)
          {
            if (!devicePermissions.TryGetValue(permissionDeviceId, out var deviceTypePermissions))
            {
              return null;
            }

            MergePermissions(mergedPermissions, deviceTypePermissions);
          }
        }
      }

      if (permFilterDeviceGroupIds is { Length: > 0 })
      {
        var devicePermissions = await UserRolesFilteringHelper.GetDeviceGroupPermissions(dbContext, permFilterDeviceGroupIds);
        if (devicePermissions != null)
        {
          // Reuses the dictionary already narrowed by device filters, so device and group
          // restrictions combine.
          mergedPermissions ??= userPermissions!.ToDictionary(kv => kv.Key, kv => kv.Value);
          foreach (int permissionDeviceGroupId in permFilterDeviceGroupIds)
          {
            if (!devicePermissions.TryGetValue(permissionDeviceGroupId, out var deviceGroupPermissions))
            {
              return null;
            }

            MergePermissions(mergedPermissions, deviceGroupPermissions);
          }
        }
      }

      if (mergedPermissions != null)
      {
        userPermissions = mergedPermissions;
      }

      return userPermissions;
    }
  }

  private async ValueTask<List<Action>> GetAllDeviceActions(
    ApplicationDbContext dbContext,
    IDevice device,
    bool evaluateHideCondition,
    bool showForUnenrolledDevices,
    bool bypassDeviceActionPermissions = false)
  {
    // Unknown or deactivated device types expose no actions at all.
    DeviceType? deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId);
    if (deviceType == null || deviceType.Deactivated)
    {
      return [];
    }

    StateLite state = ProfileAndStateParserService.GetStateLite(deviceId: device.Id);

    IReadOnlyDictionary<PermissionTypes, FunctionPermissions>? devicePermissions = null;

    if (!bypassDeviceActionPermissions)
    {
      var userPermissionMap = await UserRolesFilteringHelper.GetDevicePermissions(dbContext, [device.Id]);
      // A null map leaves actions unfiltered by permissions. A map without this device returns no
      // actions.
      if (userPermissionMap != null && !userPermissionMap.TryGetValue(device.Id, out devicePermissions!))
      {
        return [];
      }
    }

    List<Action> filteredActions = GlobalActionService.GetGlobalActionsWithDefaultOrCurrentDeviceValues(state, device);
    FilterGlobalActionsNotAllowedForDeviceType(filteredActions, deviceType);
    // Profile actions are appended after the global type filter, so that filter only ever sees
    // global actions.
    filteredActions.AddRange(ProfileAndStateParserService.GetProfileActionsWithDefaultValues(device, evaluateHideCondition));
    PruneProfileAndGlobalActions(filteredActions);
    // Runs over all actions, global and profile alike, removing those whose external integration
    // is reported as disabled.
    FilterDisabledExternalIntegrationActionsForDevice(filteredActions);

    if (devicePermissions != null)
    {
      // Permission filtering comes last, so it only sees actions that survived type, pruning and
      // integration filtering.
      UserRolesFilteringHelper.FilterNonAllowedActionsInPlace(filteredActions, devicePermissions);
    }

    return filteredActions;
  }

  /// <summary>
  /// Removes only global actions that are not allowed for the type's internal id; profile actions
  /// are never removed here.
  /// </summary>
  private void FilterGlobalActionsNotAllowedForDeviceType(List<Action> actions, DeviceType deviceType) => actions.RemoveAll(a =>
    GlobalActionService.IsGlobalAction(a.Id) && !GlobalActionService.IsGlobalActionAllowedForDeviceType(a.Id, deviceType.InternalId));

  private void FilterDisabledExternalIntegrationActionsForDevice(List<Action> actions) => actions.RemoveAll(a => !ActionInfoResolverService.IsExternalIntegrationEnabledForAction(a.Id));

  /// <summary>
  /// Removes certain profile and generic actions based on a certain conditions
  /// </summary>
  /// <param name="actions">The actions</param>
  private static void PruneProfileAndGlobalActions(List<Action> actions)
  {
    // If no true CA profile exists then remove some common certificate actions.
    if (!actions.Any(a => a.ActionSemanticType.HasFlag(ActionSemanticType.GenerateCertificate)))
    {
      // Remove actions that only make sense for a CA profile.
      actions.RemoveAll(match: a => a.Id is "Global_GenerateCertificate" or "Global_DeployCertificate" or "Global_GenerateAndDeployCertificate");
    }

    // Remove global certificate push actions if there are no corresponding certificates to push
    foreach ((string actionId, ArgSemanticType flag) in globalActionIdToSemanticFlagMap)
    {
      // Removes every action other than the mapped global one that has an input carrying the flag,
      // and counts them. The global action itself stays when such actions existed. An action
      // removed for one entry is no longer there when later entries are checked.
      var matchesSemanticType = actions.RemoveAll(pa =>
        pa.Id != actionId && pa.Inputs.Values.Any(inp => inp.ArgSemanticType.HasValue && inp.ArgSemanticType.Value.HasFlag(flag)));

      // When no other action carries the flag, the matching global action is removed instead, if
      // it is present.
      if (matchesSemanticType == 0) // certificate arg not found in profile actions
      {
        var genericActionIndex = actions.FindIndex(a => a.Id == actionId);
        if (genericActionIndex >= 0)
        {
          actions.RemoveAt(genericActionIndex);
        }
      }
    }
  }

  /// <summary>
  /// For a key present in both dictionaries, the result is the bitwise AND, so values 0b011 and
  /// 0b110 give 0b010. Keys found only in the source are copied unchanged, so they are not
  /// narrowed.
  /// </summary>
  internal static void MergePermissions(IDictionary<PermissionTypes, FunctionPermissions> target, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> source)
  {
    foreach (var kv in source)
    {
      if (target.TryGetValue(kv.Key, out var existing))
      {
        target[kv.Key] = existing & kv.Value;
      }
      else
      {
        target.Add(kv.Key, kv.Value);
      }
    }
  }
}
