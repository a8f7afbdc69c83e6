using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.LogicDistribution;
using Dratavo.Connect.ManagementServer.Services.UiNotifications;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global;

/// <summary>
/// Describes a Global Action
/// </summary>
/// <param name="Name">Unique name that is used to identify the action to be executed (and is used as Action Id in Action message)</param>
/// <param name="AllowedAsUserAction">If true, this action is allowed to be explicitly used from the Actions Resource as well as through Rules</param>
/// <param name="NotificationLogicId">The <see cref="GlobalActionNotificationLogic"/> to be used upon successful completion of the action</param>
/// <param name="UseCasesToTriggerNotifications">(Optional) Default <see cref="SubscriptionUseCases"/> to add for any notifications related to completion of this action.
/// (specific subscription usages can be registered a runtime via <seealso cref="ActionResultCallback"/>)</param>
/// <param name="RuleTypes">List of <see cref="RuleType"/> that this action is relevant for. Used when adding/revieing Rules in UI</param>
/// <param name="ActionBuildHander">Delegate to build and return the action message</param>
/// <param name="PropertyReservations">(Optional) enumerable list(or other Collection) of TransactionScopeProperty names to reserve as part of this action. Reservation is on the device, and is useful to ensure that multiple actions aren't trying to update the same property/state at the same time.</param>
/// <param name="DeviceTypeWhitelist">(Optional) only allow the action to be sent to basic type devices outlined in the list. The string is the payload type as listed in the device message payload.</param>
public record GlobalActionDescriptor
(
    string Name,
    bool AllowedAsUserAction,
    GlobalActionNotificationLogic NotificationLogicId,
    HashSet<SubscriptionUseCases> UseCasesToTriggerNotifications,
    IReadOnlyList<RuleType> RuleTypes,
    Func<Action> ActionBuildHander,
    IList<string>? PropertyReservations = null,
    ICollection<string>? DeviceTypeWhitelist = null
) : IGlobalActionDescriptor;
