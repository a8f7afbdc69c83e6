namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public enum RunRuleReason
    {
        /// <summary>
        /// Members take implicit values from 0 in order, so inserting one mid-list shifts every
        /// later value.
        /// </summary>
        NotSpecified,
        
        ComplianceStatusUpdated,

        Scheduled,

        /// <summary>
        /// Incoming StateUpdate from the GRS
        /// </summary>
        IncomingStateUpdate,

        /// <summary>
        /// Incoming StateEvent from the GRS
        /// </summary>
        IncomingEvent,

        DeviceApproved,

        DeviceConnectionStatusChanged,

        IndividualAutomationRule,

        ComplianceRuleUpdated,

        StoredPropertyImport,

        SetStatusActionFired,

        GroupMapping,

        StoredPropertyDeviceGroupValueChange,

        StoredPropertyExpressionValueChange
    }
}
