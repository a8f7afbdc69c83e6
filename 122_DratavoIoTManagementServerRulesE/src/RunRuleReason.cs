/*
 * Reasons a rule run was triggered; NotSpecified is zero and thus the default.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public enum RunRuleReason
{
    NotSpecified = 0,
    /// <summary>
    /// Later members number implicitly from one, so inserting or reordering members shifts their
    /// values.
    /// </summary>
    ComplianceStatusUpdated,
    Scheduled,
    IncomingStateUpdate,
    IncomingEvent,
    DeviceApproved,
    DeviceConnectionStatusChanged,
    IndividualAutomationRule,
    ComplianceRuleUpdated,
    StoredPropertyImport,
    SetStatusActionFired,
    GroupMapping,
    StoredPropertyDeviceGroupValueChange
}
