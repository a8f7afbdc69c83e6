/*
 * Catalog of global actions. It lists them for device type ids and tells whether an action or an
 * action id is global. It looks up descriptors holding a name, a user-action flag, notification
 * logic, notification use cases and rule types. It reports exclusion rule types, property
 * reservations, user-action permission and whether an action is allowed for a device type. It
 * builds certificate actions and fills action values from a device's state.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Collections.Generic;

using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global;

public interface IGlobalActionDescriptor
{
    string Name { get; }
    bool AllowedAsUserAction { get; }
    Dratavo.Connect.ManagementServer.Services.UiNotifications.GlobalActionNotificationLogic NotificationLogicId { get; }
    HashSet<Dratavo.Connect.ManagementServer.Services.LogicDistribution.SubscriptionUseCases> UseCasesToTriggerNotifications { get; }
    IReadOnlyList<RuleType> RuleTypes { get; }
}

public interface IGlobalActionService
{
    void Initialize();
    List<Action> GetAllGlobalActions(int[] deviceTypeIds);
    bool IsGlobalAction(Action action);
    bool IsGlobalAction(string actionId);
    IReadOnlyList<RuleType> GetExclusionRuleTypes(string actionId);
    bool AllowedAsUserAction(string actionId);
    List<Action> GetGlobalActionsWithDefaultOrCurrentDeviceValues(Dratavo.Connect.ProtocolDefinitions.Models.State.StateLite state, IDevice device);
    /// <summary>
    /// Try pattern with no nullability annotation on the out value, so check the bool before using
    /// descriptor.
    /// </summary>
    bool TryGetDescriptorByActionId(string actionId, out IGlobalActionDescriptor descriptor);
    /// <summary>
    /// priority defaults to null when omitted.
    /// </summary>
    Action BuildGenerateAndDeployCertificateAction(string certificateTemplateId, Priorities? priority = null);
    Action BuildGenerateCertificateAction(string certificateTemplateId, Priorities? priority = null);
    IList<string> GetActionPropertyReservations(string actionId);
    bool IsGlobalActionAllowedForDeviceType(string actionId, string deviceTypeId);
}
