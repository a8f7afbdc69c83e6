/*
 * Declares a read-only contract for a unit-property update that adds a get-only bool per listed
 * unit property on top of the inherited nullable unit-property contract, so one object can carry
 * both possibly-absent values and whether each one changed. Consumers read a value through the
 * inherited members and check the flag named after it here to decide whether to act on it. The
 * interface gives no way to set or clear a flag, so that state is owned by whatever implements it.
 */
namespace Dratavo.Connect.Common.Dbus
{
    /// <summary>
    /// Because this interface inherits INullableUnitProperties, an implementer must supply both
    /// sets of members, and an instance can be passed anywhere only the nullable view is wanted.
    /// </summary>
    internal interface IChangedUnitProperties : INullableUnitProperties
    {
        /// <summary>
        /// Each flag is an independent member; nothing in the contract forces it to agree with the
        /// inherited value, so code that needs both should read both instead of inferring one from
        /// the other.
        /// </summary>
        public bool HasIdChanged { get; }

        public bool HasNamesChanged { get; }

        public bool HasFollowingChanged { get; }

        /// <summary>
        /// From here to HasRequiresMountsForChanged the flags cover relation properties, many in
        /// forward and reverse pairs such as Requires and RequiredBy; each side has its own flag,
        /// so a change on one side implies nothing here about the other.
        /// </summary>
        public bool HasRequiresChanged { get; }

        public bool HasRequisiteChanged { get; }

        public bool HasWantsChanged { get; }

        public bool HasBindsToChanged { get; }

        public bool HasPartOfChanged { get; }

        public bool HasRequiredByChanged { get; }

        public bool HasRequisiteOfChanged { get; }

        public bool HasWantedByChanged { get; }

        public bool HasBoundByChanged { get; }

        public bool HasConsistsOfChanged { get; }

        public bool HasConflictsChanged { get; }

        public bool HasConflictedByChanged { get; }

        public bool HasBeforeChanged { get; }

        public bool HasAfterChanged { get; }

        public bool HasOnFailureChanged { get; }

        public bool HasOnFailureOfChanged { get; }

        public bool HasOnSuccessChanged { get; }

        public bool HasOnSuccessOfChanged { get; }

        public bool HasTriggersChanged { get; }

        public bool HasTriggeredByChanged { get; }

        public bool HasPropagatesReloadToChanged { get; }

        public bool HasReloadPropagatedFromChanged { get; }

        public bool HasPropagatesStopToChanged { get; }

        public bool HasStopPropagatedFromChanged { get; }

        public bool HasJoinsNamespaceOfChanged { get; }

        public bool HasSliceOfChanged { get; }

        public bool HasRequiresMountsForChanged { get; }

        public bool HasDocumentationChanged { get; }

        public bool HasDescriptionChanged { get; }

        /// <summary>
        /// Load, active, freezer and sub state each have a separate flag, so a consumer watching
        /// for a transition must test every state it cares about.
        /// </summary>
        public bool HasLoadStateChanged { get; }

        public bool HasActiveStateChanged { get; }

        public bool HasFreezerStateChanged { get; }

        public bool HasSubStateChanged { get; }

        public bool HasFragmentPathChanged { get; }

        public bool HasSourcePathChanged { get; }

        public bool HasDropInPathsChanged { get; }

        public bool HasUnitFileStateChanged { get; }

        public bool HasUnitFilePresetChanged { get; }

        /// <summary>
        /// Each timestamp in this block has a plain flag and a Monotonic flag as two members, so
        /// either one can report a change without the other.
        /// </summary>
        public bool HasStateChangeTimestampChanged { get; }

        public bool HasStateChangeTimestampMonotonicChanged { get; }

        public bool HasInactiveExitTimestampChanged { get; }

        public bool HasInactiveExitTimestampMonotonicChanged { get; }

        public bool HasActiveEnterTimestampChanged { get; }

        public bool HasActiveEnterTimestampMonotonicChanged { get; }

        public bool HasActiveExitTimestampChanged { get; }

        public bool HasActiveExitTimestampMonotonicChanged { get; }

        public bool HasInactiveEnterTimestampChanged { get; }

        public bool HasInactiveEnterTimestampMonotonicChanged { get; }

        public bool HasCanStartChanged { get; }

        public bool HasCanStopChanged { get; }

        public bool HasCanReloadChanged { get; }

        public bool HasCanIsolateChanged { get; }

        public bool HasCanCleanChanged { get; }

        public bool HasCanFreezeChanged { get; }

        public bool HasJobChanged { get; }

        public bool HasStopWhenUnneededChanged { get; }

        public bool HasRefuseManualStartChanged { get; }

        public bool HasRefuseManualStopChanged { get; }

        public bool HasAllowIsolateChanged { get; }

        public bool HasDefaultDependenciesChanged { get; }

        public bool HasOnSuccessJobModeChanged { get; }

        public bool HasOnFailureJobModeChanged { get; }

        public bool HasIgnoreOnIsolateChanged { get; }

        public bool HasNeedDaemonReloadChanged { get; }

        public bool HasMarkersChanged { get; }

        public bool HasJobTimeoutUSecChanged { get; }

        public bool HasJobRunningTimeoutUSecChanged { get; }

        public bool HasJobTimeoutActionChanged { get; }

        public bool HasJobTimeoutRebootArgumentChanged { get; }

        public bool HasConditionResultChanged { get; }

        public bool HasAssertResultChanged { get; }

        public bool HasConditionTimestampChanged { get; }

        public bool HasConditionTimestampMonotonicChanged { get; }

        public bool HasAssertTimestampChanged { get; }

        public bool HasAssertTimestampMonotonicChanged { get; }

        public bool HasConditionsChanged { get; }

        public bool HasAssertsChanged { get; }

        public bool HasLoadErrorChanged { get; }

        public bool HasTransientChanged { get; }

        public bool HasPerpetualChanged { get; }

        public bool HasStartLimitIntervalUSecChanged { get; }

        public bool HasStartLimitBurstChanged { get; }

        public bool HasStartLimitActionChanged { get; }

        public bool HasFailureActionChanged { get; }

        public bool HasFailureActionExitStatusChanged { get; }

        public bool HasSuccessActionChanged { get; }

        public bool HasSuccessActionExitStatusChanged { get; }

        public bool HasRebootArgumentChanged { get; }

        public bool HasInvocationIDChanged { get; }

        public bool HasCollectModeChanged { get; }

        /// <summary>
        /// Adding a property to the update means adding its flag here and to every implementer,
        /// since bodiless interface members must be implemented or the implementing type fails to
        /// compile.
        /// </summary>
        public bool HasRefsChanged { get; }
    }
}
