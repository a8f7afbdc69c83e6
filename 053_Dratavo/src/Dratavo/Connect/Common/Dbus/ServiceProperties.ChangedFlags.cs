/*
 * Exposes, through explicit IChangedServiceProperties members, one boolean per
 * org.freedesktop.systemd1.Service property that tells whether this ServiceProperties instance
 * reports that property as set or as invalidated. Every flag follows the same pattern: it calls
 * IsSet with one ServiceProperty key and, if that returns false, calls IsInvalidated with the same
 * key. The flags have no backing fields and are recomputed on each read, so they reflect whatever
 * the two checks return at that moment. Because the members are explicit interface
 * implementations, callers reach them through an IChangedServiceProperties reference, not through
 * a ServiceProperties reference.
 */
using Tmds.DBus.Protocol;

namespace Dratavo.Connect.Common.Dbus
{
    /// <summary>
    /// A set of <c>org.freedesktop.systemd1.Service</c> properties.
    /// </summary>
    internal sealed partial class ServiceProperties :
    IChangedServiceProperties, INullableServiceProperties, IServiceProperties
    {
        /// <summary>
        /// True when IsSet or IsInvalidated returns true for RootDirectoryStartOnly. The ||
        /// short-circuits, so when IsSet is true IsInvalidated is not called for that read. The
        /// result does not tell the caller which of the two checks held.
        /// </summary>
        bool IChangedServiceProperties.HasRootDirectoryStartOnlyChanged => IsSet(ServiceProperty.RootDirectoryStartOnly) || IsInvalidated(ServiceProperty.RootDirectoryStartOnly);
        /// <summary>
        /// A property that is both set and invalidated still yields a single true here. A property
        /// that neither check reports yields false.
        /// </summary>
        bool IChangedServiceProperties.HasRemainAfterExitChanged => IsSet(ServiceProperty.RemainAfterExit) || IsInvalidated(ServiceProperty.RemainAfterExit);
        /// <summary>
        /// Each flag passes one ServiceProperty key to both checks. A new flag needs its key
        /// repeated in both calls; otherwise it would combine the state of two different
        /// properties.
        /// </summary>
        bool IChangedServiceProperties.HasGuessMainPIDChanged => IsSet(ServiceProperty.GuessMainPID) || IsInvalidated(ServiceProperty.GuessMainPID);
        /// <summary>
        /// Example: IsSet(RestartPreventExitStatus) returns false and
        /// IsInvalidated(RestartPreventExitStatus) returns true. Then false || true gives true, so
        /// the property counts as changed even though IsSet did not report it.
        /// </summary>
        bool IChangedServiceProperties.HasRestartPreventExitStatusChanged => IsSet(ServiceProperty.RestartPreventExitStatus) || IsInvalidated(ServiceProperty.RestartPreventExitStatus);
        bool IChangedServiceProperties.HasRestartForceExitStatusChanged => IsSet(ServiceProperty.RestartForceExitStatus) || IsInvalidated(ServiceProperty.RestartForceExitStatus);
        /// <summary>
        /// SuccessExitStatus has its own key, separate from RestartPreventExitStatus and
        /// RestartForceExitStatus above. A report for one of the three leaves the other two flags
        /// false unless their own keys are reported.
        /// </summary>
        bool IChangedServiceProperties.HasSuccessExitStatusChanged => IsSet(ServiceProperty.SuccessExitStatus) || IsInvalidated(ServiceProperty.SuccessExitStatus);
        /// <summary>
        /// MainPID, ControlPID and ExecMainPID are three distinct keys. A report for MainPID alone
        /// makes this flag true while HasControlPIDChanged and HasExecMainPIDChanged stay false.
        /// </summary>
        bool IChangedServiceProperties.HasMainPIDChanged => IsSet(ServiceProperty.MainPID) || IsInvalidated(ServiceProperty.MainPID);
        bool IChangedServiceProperties.HasControlPIDChanged => IsSet(ServiceProperty.ControlPID) || IsInvalidated(ServiceProperty.ControlPID);
        /// <summary>
        /// Nothing is cached, so reading HasBusNameChanged twice can give different answers if what
        /// IsSet or IsInvalidated returns changes between the reads.
        /// </summary>
        bool IChangedServiceProperties.HasBusNameChanged => IsSet(ServiceProperty.BusName) || IsInvalidated(ServiceProperty.BusName);
        bool IChangedServiceProperties.HasFileDescriptorStoreMaxChanged => IsSet(ServiceProperty.FileDescriptorStoreMax) || IsInvalidated(ServiceProperty.FileDescriptorStoreMax);
        /// <summary>
        /// Each member name is Has, then the ServiceProperty key name unchanged, then Changed. So
        /// NFileDescriptorStore maps to HasNFileDescriptorStoreChanged, and FileDescriptorStoreMax
        /// maps to the flag above it.
        /// </summary>
        bool IChangedServiceProperties.HasNFileDescriptorStoreChanged => IsSet(ServiceProperty.NFileDescriptorStore) || IsInvalidated(ServiceProperty.NFileDescriptorStore);
        /// <summary>
        /// StatusText and StatusErrno are reported independently. A caller interested in either
        /// must read both flags, since one being true says nothing about the other.
        /// </summary>
        bool IChangedServiceProperties.HasStatusTextChanged => IsSet(ServiceProperty.StatusText) || IsInvalidated(ServiceProperty.StatusText);
        bool IChangedServiceProperties.HasStatusErrnoChanged => IsSet(ServiceProperty.StatusErrno) || IsInvalidated(ServiceProperty.StatusErrno);
        /// <summary>
        /// Result, ReloadResult and CleanResult each have their own key, so a true HasResultChanged
        /// does not imply that the reload or clean result flags are true.
        /// </summary>
        bool IChangedServiceProperties.HasResultChanged => IsSet(ServiceProperty.Result) || IsInvalidated(ServiceProperty.Result);
        bool IChangedServiceProperties.HasReloadResultChanged => IsSet(ServiceProperty.ReloadResult) || IsInvalidated(ServiceProperty.ReloadResult);
        bool IChangedServiceProperties.HasCleanResultChanged => IsSet(ServiceProperty.CleanResult) || IsInvalidated(ServiceProperty.CleanResult);
        /// <summary>
        /// USBFunctionDescriptors and USBFunctionStrings each follow the set-or-invalidated rule on
        /// their own key; no flag in this list folds a related pair into one.
        /// </summary>
        bool IChangedServiceProperties.HasUSBFunctionDescriptorsChanged => IsSet(ServiceProperty.USBFunctionDescriptors) || IsInvalidated(ServiceProperty.USBFunctionDescriptors);
        bool IChangedServiceProperties.HasUSBFunctionStringsChanged => IsSet(ServiceProperty.USBFunctionStrings) || IsInvalidated(ServiceProperty.USBFunctionStrings);
        /// <summary>
        /// UID and GID are separate keys. Example: IsSet(UID) returns true and both checks return
        /// false for GID, so HasUIDChanged is true and HasGIDChanged is false.
        /// </summary>
        bool IChangedServiceProperties.HasUIDChanged => IsSet(ServiceProperty.UID) || IsInvalidated(ServiceProperty.UID);
        bool IChangedServiceProperties.HasGIDChanged => IsSet(ServiceProperty.GID) || IsInvalidated(ServiceProperty.GID);
        /// <summary>
        /// The flag says only that NRestarts was set or invalidated. It does not say whether its
        /// value differs from an earlier one, since no earlier value is compared here.
        /// </summary>
        bool IChangedServiceProperties.HasNRestartsChanged => IsSet(ServiceProperty.NRestarts) || IsInvalidated(ServiceProperty.NRestarts);
        bool IChangedServiceProperties.HasOOMPolicyChanged => IsSet(ServiceProperty.OOMPolicy) || IsInvalidated(ServiceProperty.OOMPolicy);
        /// <summary>
        /// The wall-clock and Monotonic start timestamps are separate keys.
        /// HasExecMainStartTimestampChanged can be true while
        /// HasExecMainStartTimestampMonotonicChanged is false, and the reverse, so read both if
        /// either form matters.
        /// </summary>
        bool IChangedServiceProperties.HasExecMainStartTimestampChanged => IsSet(ServiceProperty.ExecMainStartTimestamp) || IsInvalidated(ServiceProperty.ExecMainStartTimestamp);
        bool IChangedServiceProperties.HasExecMainStartTimestampMonotonicChanged => IsSet(ServiceProperty.ExecMainStartTimestampMonotonic) || IsInvalidated(ServiceProperty.ExecMainStartTimestampMonotonic);
        /// <summary>
        /// The exit timestamps pair the same way as the start timestamps: ExecMainExitTimestamp and
        /// ExecMainExitTimestampMonotonic are checked independently.
        /// </summary>
        bool IChangedServiceProperties.HasExecMainExitTimestampChanged => IsSet(ServiceProperty.ExecMainExitTimestamp) || IsInvalidated(ServiceProperty.ExecMainExitTimestamp);
        bool IChangedServiceProperties.HasExecMainExitTimestampMonotonicChanged => IsSet(ServiceProperty.ExecMainExitTimestampMonotonic) || IsInvalidated(ServiceProperty.ExecMainExitTimestampMonotonic);
        bool IChangedServiceProperties.HasExecMainPIDChanged => IsSet(ServiceProperty.ExecMainPID) || IsInvalidated(ServiceProperty.ExecMainPID);
        /// <summary>
        /// ExecMainCode and ExecMainStatus are separate flags. A consumer building an exit
        /// description from both must check each flag rather than infer one from the other.
        /// </summary>
        bool IChangedServiceProperties.HasExecMainCodeChanged => IsSet(ServiceProperty.ExecMainCode) || IsInvalidated(ServiceProperty.ExecMainCode);
        bool IChangedServiceProperties.HasExecMainStatusChanged => IsSet(ServiceProperty.ExecMainStatus) || IsInvalidated(ServiceProperty.ExecMainStatus);
        /// <summary>
        /// Each Exec command property has a plain key and an Ex key. ExecCondition and
        /// ExecConditionEx are checked separately, so a report naming only ExecConditionEx leaves
        /// this flag false.
        /// </summary>
        bool IChangedServiceProperties.HasExecConditionChanged => IsSet(ServiceProperty.ExecCondition) || IsInvalidated(ServiceProperty.ExecCondition);
        /// <summary>
        /// Worked case: IsSet(ExecConditionEx) returns true and both checks return false for
        /// ExecCondition. This gives HasExecConditionExChanged true and HasExecConditionChanged
        /// false.
        /// </summary>
        bool IChangedServiceProperties.HasExecConditionExChanged => IsSet(ServiceProperty.ExecConditionEx) || IsInvalidated(ServiceProperty.ExecConditionEx);
        bool IChangedServiceProperties.HasExecStartPreChanged => IsSet(ServiceProperty.ExecStartPre) || IsInvalidated(ServiceProperty.ExecStartPre);
        bool IChangedServiceProperties.HasExecStartPreExChanged => IsSet(ServiceProperty.ExecStartPreEx) || IsInvalidated(ServiceProperty.ExecStartPreEx);
        /// <summary>
        /// ExecStart splits the same way. Code that watches the main command in either form must OR
        /// HasExecStartChanged with HasExecStartExChanged itself.
        /// </summary>
        bool IChangedServiceProperties.HasExecStartChanged => IsSet(ServiceProperty.ExecStart) || IsInvalidated(ServiceProperty.ExecStart);
        bool IChangedServiceProperties.HasExecStartExChanged => IsSet(ServiceProperty.ExecStartEx) || IsInvalidated(ServiceProperty.ExecStartEx);
        bool IChangedServiceProperties.HasExecStartPostChanged => IsSet(ServiceProperty.ExecStartPost) || IsInvalidated(ServiceProperty.ExecStartPost);
        bool IChangedServiceProperties.HasExecStartPostExChanged => IsSet(ServiceProperty.ExecStartPostEx) || IsInvalidated(ServiceProperty.ExecStartPostEx);
        /// <summary>
        /// ExecReload and ExecReloadEx follow the same split; nothing here merges the two forms.
        /// </summary>
        bool IChangedServiceProperties.HasExecReloadChanged => IsSet(ServiceProperty.ExecReload) || IsInvalidated(ServiceProperty.ExecReload);
        bool IChangedServiceProperties.HasExecReloadExChanged => IsSet(ServiceProperty.ExecReloadEx) || IsInvalidated(ServiceProperty.ExecReloadEx);
        bool IChangedServiceProperties.HasExecStopChanged => IsSet(ServiceProperty.ExecStop) || IsInvalidated(ServiceProperty.ExecStop);
        bool IChangedServiceProperties.HasExecStopExChanged => IsSet(ServiceProperty.ExecStopEx) || IsInvalidated(ServiceProperty.ExecStopEx);
        /// <summary>
        /// ExecStopPost closes the run of Exec pairs: seven commands from ExecCondition to
        /// ExecStopPost, each with a plain and an Ex flag, fourteen flags in all.
        /// </summary>
        bool IChangedServiceProperties.HasExecStopPostChanged => IsSet(ServiceProperty.ExecStopPost) || IsInvalidated(ServiceProperty.ExecStopPost);
        bool IChangedServiceProperties.HasExecStopPostExChanged => IsSet(ServiceProperty.ExecStopPostEx) || IsInvalidated(ServiceProperty.ExecStopPostEx);
        /// <summary>
        /// Slice and ControlGroup are independent keys; a reported Slice does not make
        /// HasControlGroupChanged true.
        /// </summary>
        bool IChangedServiceProperties.HasSliceChanged => IsSet(ServiceProperty.Slice) || IsInvalidated(ServiceProperty.Slice);
        bool IChangedServiceProperties.HasControlGroupChanged => IsSet(ServiceProperty.ControlGroup) || IsInvalidated(ServiceProperty.ControlGroup);
        /// <summary>
        /// MemoryCurrent and MemoryAvailable are separate keys, so their flags can differ on the
        /// same instance.
        /// </summary>
        bool IChangedServiceProperties.HasMemoryCurrentChanged => IsSet(ServiceProperty.MemoryCurrent) || IsInvalidated(ServiceProperty.MemoryCurrent);
        bool IChangedServiceProperties.HasMemoryAvailableChanged => IsSet(ServiceProperty.MemoryAvailable) || IsInvalidated(ServiceProperty.MemoryAvailable);
        /// <summary>
        /// CPUUsageNSec goes through the same two calls. The flag is only a yes/no and carries no
        /// usage value.
        /// </summary>
        bool IChangedServiceProperties.HasCPUUsageNSecChanged => IsSet(ServiceProperty.CPUUsageNSec) || IsInvalidated(ServiceProperty.CPUUsageNSec);
        /// <summary>
        /// EffectiveCPUs and the AllowedCPUs flag further down are separate keys, as are
        /// EffectiveMemoryNodes and AllowedMemoryNodes.
        /// </summary>
        bool IChangedServiceProperties.HasEffectiveCPUsChanged => IsSet(ServiceProperty.EffectiveCPUs) || IsInvalidated(ServiceProperty.EffectiveCPUs);
        bool IChangedServiceProperties.HasEffectiveMemoryNodesChanged => IsSet(ServiceProperty.EffectiveMemoryNodes) || IsInvalidated(ServiceProperty.EffectiveMemoryNodes);
        bool IChangedServiceProperties.HasTasksCurrentChanged => IsSet(ServiceProperty.TasksCurrent) || IsInvalidated(ServiceProperty.TasksCurrent);
        /// <summary>
        /// The four IP counters, split by ingress or egress and by bytes or packets, each have
        /// their own key. A report for IPIngressBytes alone makes only this one of the four flags
        /// true.
        /// </summary>
        bool IChangedServiceProperties.HasIPIngressBytesChanged => IsSet(ServiceProperty.IPIngressBytes) || IsInvalidated(ServiceProperty.IPIngressBytes);
        bool IChangedServiceProperties.HasIPIngressPacketsChanged => IsSet(ServiceProperty.IPIngressPackets) || IsInvalidated(ServiceProperty.IPIngressPackets);
        bool IChangedServiceProperties.HasIPEgressBytesChanged => IsSet(ServiceProperty.IPEgressBytes) || IsInvalidated(ServiceProperty.IPEgressBytes);
        bool IChangedServiceProperties.HasIPEgressPacketsChanged => IsSet(ServiceProperty.IPEgressPackets) || IsInvalidated(ServiceProperty.IPEgressPackets);
        /// <summary>
        /// The four IO counters split the same way, by read or write and by bytes or operations.
        /// </summary>
        bool IChangedServiceProperties.HasIOReadBytesChanged => IsSet(ServiceProperty.IOReadBytes) || IsInvalidated(ServiceProperty.IOReadBytes);
        bool IChangedServiceProperties.HasIOReadOperationsChanged => IsSet(ServiceProperty.IOReadOperations) || IsInvalidated(ServiceProperty.IOReadOperations);
        bool IChangedServiceProperties.HasIOWriteBytesChanged => IsSet(ServiceProperty.IOWriteBytes) || IsInvalidated(ServiceProperty.IOWriteBytes);
        bool IChangedServiceProperties.HasIOWriteOperationsChanged => IsSet(ServiceProperty.IOWriteOperations) || IsInvalidated(ServiceProperty.IOWriteOperations);
        /// <summary>
        /// Delegate and DelegateControllers are separate keys, so HasDelegateControllersChanged can
        /// be true while HasDelegateChanged is false.
        /// </summary>
        bool IChangedServiceProperties.HasDelegateChanged => IsSet(ServiceProperty.Delegate) || IsInvalidated(ServiceProperty.Delegate);
        bool IChangedServiceProperties.HasDelegateControllersChanged => IsSet(ServiceProperty.DelegateControllers) || IsInvalidated(ServiceProperty.DelegateControllers);
        /// <summary>
        /// CPUAccounting, CPUWeight and StartupCPUWeight are each checked under their own key.
        /// </summary>
        bool IChangedServiceProperties.HasCPUAccountingChanged => IsSet(ServiceProperty.CPUAccounting) || IsInvalidated(ServiceProperty.CPUAccounting);
        bool IChangedServiceProperties.HasCPUWeightChanged => IsSet(ServiceProperty.CPUWeight) || IsInvalidated(ServiceProperty.CPUWeight);
        bool IChangedServiceProperties.HasStartupCPUWeightChanged => IsSet(ServiceProperty.StartupCPUWeight) || IsInvalidated(ServiceProperty.StartupCPUWeight);
        /// <summary>
        /// CPUShares and StartupCPUShares have flags distinct from CPUWeight and StartupCPUWeight
        /// above. Code watching CPU weighting in both forms needs to read all four.
        /// </summary>
        bool IChangedServiceProperties.HasCPUSharesChanged => IsSet(ServiceProperty.CPUShares) || IsInvalidated(ServiceProperty.CPUShares);
        bool IChangedServiceProperties.HasStartupCPUSharesChanged => IsSet(ServiceProperty.StartupCPUShares) || IsInvalidated(ServiceProperty.StartupCPUShares);
        /// <summary>
        /// CPUQuotaPerSecUSec and CPUQuotaPeriodUSec are separate keys despite the shared prefix.
        /// </summary>
        bool IChangedServiceProperties.HasCPUQuotaPerSecUSecChanged => IsSet(ServiceProperty.CPUQuotaPerSecUSec) || IsInvalidated(ServiceProperty.CPUQuotaPerSecUSec);
        bool IChangedServiceProperties.HasCPUQuotaPeriodUSecChanged => IsSet(ServiceProperty.CPUQuotaPeriodUSec) || IsInvalidated(ServiceProperty.CPUQuotaPeriodUSec);
        bool IChangedServiceProperties.HasAllowedCPUsChanged => IsSet(ServiceProperty.AllowedCPUs) || IsInvalidated(ServiceProperty.AllowedCPUs);
        bool IChangedServiceProperties.HasAllowedMemoryNodesChanged => IsSet(ServiceProperty.AllowedMemoryNodes) || IsInvalidated(ServiceProperty.AllowedMemoryNodes);
        /// <summary>
        /// IOAccounting, IOWeight, StartupIOWeight and IODeviceWeight each map to their own key.
        /// </summary>
        bool IChangedServiceProperties.HasIOAccountingChanged => IsSet(ServiceProperty.IOAccounting) || IsInvalidated(ServiceProperty.IOAccounting);
        bool IChangedServiceProperties.HasIOWeightChanged => IsSet(ServiceProperty.IOWeight) || IsInvalidated(ServiceProperty.IOWeight);
        bool IChangedServiceProperties.HasStartupIOWeightChanged => IsSet(ServiceProperty.StartupIOWeight) || IsInvalidated(ServiceProperty.StartupIOWeight);
        bool IChangedServiceProperties.HasIODeviceWeightChanged => IsSet(ServiceProperty.IODeviceWeight) || IsInvalidated(ServiceProperty.IODeviceWeight);
        /// <summary>
        /// The four IO limits are separate keys, split by read or write and by bandwidth or IOPS.
        /// For example, a report for IOReadIOPSMax leaves HasIOReadBandwidthMaxChanged false.
        /// </summary>
        bool IChangedServiceProperties.HasIOReadBandwidthMaxChanged => IsSet(ServiceProperty.IOReadBandwidthMax) || IsInvalidated(ServiceProperty.IOReadBandwidthMax);
        bool IChangedServiceProperties.HasIOWriteBandwidthMaxChanged => IsSet(ServiceProperty.IOWriteBandwidthMax) || IsInvalidated(ServiceProperty.IOWriteBandwidthMax);
        bool IChangedServiceProperties.HasIOReadIOPSMaxChanged => IsSet(ServiceProperty.IOReadIOPSMax) || IsInvalidated(ServiceProperty.IOReadIOPSMax);
        bool IChangedServiceProperties.HasIOWriteIOPSMaxChanged => IsSet(ServiceProperty.IOWriteIOPSMax) || IsInvalidated(ServiceProperty.IOWriteIOPSMax);
        bool IChangedServiceProperties.HasIODeviceLatencyTargetUSecChanged => IsSet(ServiceProperty.IODeviceLatencyTargetUSec) || IsInvalidated(ServiceProperty.IODeviceLatencyTargetUSec);
        /// <summary>
        /// The BlockIO keys are distinct from the IO keys above. A report for IOWeight does not
        /// make HasBlockIOWeightChanged true, and the reverse also holds.
        /// </summary>
        bool IChangedServiceProperties.HasBlockIOAccountingChanged => IsSet(ServiceProperty.BlockIOAccounting) || IsInvalidated(ServiceProperty.BlockIOAccounting);
        bool IChangedServiceProperties.HasBlockIOWeightChanged => IsSet(ServiceProperty.BlockIOWeight) || IsInvalidated(ServiceProperty.BlockIOWeight);
        bool IChangedServiceProperties.HasStartupBlockIOWeightChanged => IsSet(ServiceProperty.StartupBlockIOWeight) || IsInvalidated(ServiceProperty.StartupBlockIOWeight);
        bool IChangedServiceProperties.HasBlockIODeviceWeightChanged => IsSet(ServiceProperty.BlockIODeviceWeight) || IsInvalidated(ServiceProperty.BlockIODeviceWeight);
        bool IChangedServiceProperties.HasBlockIOReadBandwidthChanged => IsSet(ServiceProperty.BlockIOReadBandwidth) || IsInvalidated(ServiceProperty.BlockIOReadBandwidth);
        bool IChangedServiceProperties.HasBlockIOWriteBandwidthChanged => IsSet(ServiceProperty.BlockIOWriteBandwidth) || IsInvalidated(ServiceProperty.BlockIOWriteBandwidth);
        /// <summary>
        /// MemoryAccounting heads the memory flags. DefaultMemoryLow and DefaultMemoryMin are keys
        /// distinct from MemoryLow and MemoryMin.
        /// </summary>
        bool IChangedServiceProperties.HasMemoryAccountingChanged => IsSet(ServiceProperty.MemoryAccounting) || IsInvalidated(ServiceProperty.MemoryAccounting);
        bool IChangedServiceProperties.HasDefaultMemoryLowChanged => IsSet(ServiceProperty.DefaultMemoryLow) || IsInvalidated(ServiceProperty.DefaultMemoryLow);
        bool IChangedServiceProperties.HasDefaultMemoryMinChanged => IsSet(ServiceProperty.DefaultMemoryMin) || IsInvalidated(ServiceProperty.DefaultMemoryMin);
        /// <summary>
        /// MemoryMin, MemoryLow, MemoryHigh and MemoryMax are four separate keys, and each flag
        /// reports just its own.
        /// </summary>
        bool IChangedServiceProperties.HasMemoryMinChanged => IsSet(ServiceProperty.MemoryMin) || IsInvalidated(ServiceProperty.MemoryMin);
        bool IChangedServiceProperties.HasMemoryLowChanged => IsSet(ServiceProperty.MemoryLow) || IsInvalidated(ServiceProperty.MemoryLow);
        bool IChangedServiceProperties.HasMemoryHighChanged => IsSet(ServiceProperty.MemoryHigh) || IsInvalidated(ServiceProperty.MemoryHigh);
        bool IChangedServiceProperties.HasMemoryMaxChanged => IsSet(ServiceProperty.MemoryMax) || IsInvalidated(ServiceProperty.MemoryMax);
        bool IChangedServiceProperties.HasMemorySwapMaxChanged => IsSet(ServiceProperty.MemorySwapMax) || IsInvalidated(ServiceProperty.MemorySwapMax);
        /// <summary>
        /// MemoryLimit is checked under its own key, apart from MemoryMax and MemorySwapMax above.
        /// </summary>
        bool IChangedServiceProperties.HasMemoryLimitChanged => IsSet(ServiceProperty.MemoryLimit) || IsInvalidated(ServiceProperty.MemoryLimit);
        /// <summary>
        /// DevicePolicy and DeviceAllow are checked independently.
        /// </summary>
        bool IChangedServiceProperties.HasDevicePolicyChanged => IsSet(ServiceProperty.DevicePolicy) || IsInvalidated(ServiceProperty.DevicePolicy);
        bool IChangedServiceProperties.HasDeviceAllowChanged => IsSet(ServiceProperty.DeviceAllow) || IsInvalidated(ServiceProperty.DeviceAllow);
        /// <summary>
        /// TasksAccounting and TasksMax are separate keys, as is TasksCurrent higher up.
        /// </summary>
        bool IChangedServiceProperties.HasTasksAccountingChanged => IsSet(ServiceProperty.TasksAccounting) || IsInvalidated(ServiceProperty.TasksAccounting);
        bool IChangedServiceProperties.HasTasksMaxChanged => IsSet(ServiceProperty.TasksMax) || IsInvalidated(ServiceProperty.TasksMax);
        /// <summary>
        /// IPAccounting, IPAddressAllow and IPAddressDeny are three keys, so the allow and deny
        /// lists are tracked apart.
        /// </summary>
        bool IChangedServiceProperties.HasIPAccountingChanged => IsSet(ServiceProperty.IPAccounting) || IsInvalidated(ServiceProperty.IPAccounting);
        bool IChangedServiceProperties.HasIPAddressAllowChanged => IsSet(ServiceProperty.IPAddressAllow) || IsInvalidated(ServiceProperty.IPAddressAllow);
        bool IChangedServiceProperties.HasIPAddressDenyChanged => IsSet(ServiceProperty.IPAddressDeny) || IsInvalidated(ServiceProperty.IPAddressDeny);
        /// <summary>
        /// IPIngressFilterPath and IPEgressFilterPath have separate keys, so one direction can be
        /// reported without the other.
        /// </summary>
        bool IChangedServiceProperties.HasIPIngressFilterPathChanged => IsSet(ServiceProperty.IPIngressFilterPath) || IsInvalidated(ServiceProperty.IPIngressFilterPath);
        bool IChangedServiceProperties.HasIPEgressFilterPathChanged => IsSet(ServiceProperty.IPEgressFilterPath) || IsInvalidated(ServiceProperty.IPEgressFilterPath);
        bool IChangedServiceProperties.HasDisableControllersChanged => IsSet(ServiceProperty.DisableControllers) || IsInvalidated(ServiceProperty.DisableControllers);
        /// <summary>
        /// The four ManagedOOM keys are checked one by one. ManagedOOMMemoryPressure and
        /// ManagedOOMMemoryPressureLimit are distinct even though one name extends the other.
        /// </summary>
        bool IChangedServiceProperties.HasManagedOOMSwapChanged => IsSet(ServiceProperty.ManagedOOMSwap) || IsInvalidated(ServiceProperty.ManagedOOMSwap);
        bool IChangedServiceProperties.HasManagedOOMMemoryPressureChanged => IsSet(ServiceProperty.ManagedOOMMemoryPressure) || IsInvalidated(ServiceProperty.ManagedOOMMemoryPressure);
        bool IChangedServiceProperties.HasManagedOOMMemoryPressureLimitChanged => IsSet(ServiceProperty.ManagedOOMMemoryPressureLimit) || IsInvalidated(ServiceProperty.ManagedOOMMemoryPressureLimit);
        bool IChangedServiceProperties.HasManagedOOMPreferenceChanged => IsSet(ServiceProperty.ManagedOOMPreference) || IsInvalidated(ServiceProperty.ManagedOOMPreference);
        bool IChangedServiceProperties.HasBPFProgramChanged => IsSet(ServiceProperty.BPFProgram) || IsInvalidated(ServiceProperty.BPFProgram);
        /// <summary>
        /// SocketBindAllow and SocketBindDeny are separate keys, like the IP allow and deny pair.
        /// </summary>
        bool IChangedServiceProperties.HasSocketBindAllowChanged => IsSet(ServiceProperty.SocketBindAllow) || IsInvalidated(ServiceProperty.SocketBindAllow);
        bool IChangedServiceProperties.HasSocketBindDenyChanged => IsSet(ServiceProperty.SocketBindDeny) || IsInvalidated(ServiceProperty.SocketBindDeny);
        /// <summary>
        /// Environment, EnvironmentFiles, PassEnvironment and UnsetEnvironment each have their own
        /// key.
        /// </summary>
        bool IChangedServiceProperties.HasEnvironmentChanged => IsSet(ServiceProperty.Environment) || IsInvalidated(ServiceProperty.Environment);
        bool IChangedServiceProperties.HasEnvironmentFilesChanged => IsSet(ServiceProperty.EnvironmentFiles) || IsInvalidated(ServiceProperty.EnvironmentFiles);
        bool IChangedServiceProperties.HasPassEnvironmentChanged => IsSet(ServiceProperty.PassEnvironment) || IsInvalidated(ServiceProperty.PassEnvironment);
        bool IChangedServiceProperties.HasUnsetEnvironmentChanged => IsSet(ServiceProperty.UnsetEnvironment) || IsInvalidated(ServiceProperty.UnsetEnvironment);
        /// <summary>
        /// UMask follows the same two-check rule on its own key.
        /// </summary>
        bool IChangedServiceProperties.HasUMaskChanged => IsSet(ServiceProperty.UMask) || IsInvalidated(ServiceProperty.UMask);
        /// <summary>
        /// From here on, each resource limit has a plain key and a Soft key, checked independently.
        /// Example: IsSet(LimitCPUSoft) returns true and both checks return false for LimitCPU, so
        /// HasLimitCPUSoftChanged is true and HasLimitCPUChanged is false.
        /// </summary>
        bool IChangedServiceProperties.HasLimitCPUChanged => IsSet(ServiceProperty.LimitCPU) || IsInvalidated(ServiceProperty.LimitCPU);
        bool IChangedServiceProperties.HasLimitCPUSoftChanged => IsSet(ServiceProperty.LimitCPUSoft) || IsInvalidated(ServiceProperty.LimitCPUSoft);
        bool IChangedServiceProperties.HasLimitFSIZEChanged => IsSet(ServiceProperty.LimitFSIZE) || IsInvalidated(ServiceProperty.LimitFSIZE);
        bool IChangedServiceProperties.HasLimitFSIZESoftChanged => IsSet(ServiceProperty.LimitFSIZESoft) || IsInvalidated(ServiceProperty.LimitFSIZESoft);
        bool IChangedServiceProperties.HasLimitDATAChanged => IsSet(ServiceProperty.LimitDATA) || IsInvalidated(ServiceProperty.LimitDATA);
        bool IChangedServiceProperties.HasLimitDATASoftChanged => IsSet(ServiceProperty.LimitDATASoft) || IsInvalidated(ServiceProperty.LimitDATASoft);
        bool IChangedServiceProperties.HasLimitSTACKChanged => IsSet(ServiceProperty.LimitSTACK) || IsInvalidated(ServiceProperty.LimitSTACK);
        bool IChangedServiceProperties.HasLimitSTACKSoftChanged => IsSet(ServiceProperty.LimitSTACKSoft) || IsInvalidated(ServiceProperty.LimitSTACKSoft);
        bool IChangedServiceProperties.HasLimitCOREChanged => IsSet(ServiceProperty.LimitCORE) || IsInvalidated(ServiceProperty.LimitCORE);
        bool IChangedServiceProperties.HasLimitCORESoftChanged => IsSet(ServiceProperty.LimitCORESoft) || IsInvalidated(ServiceProperty.LimitCORESoft);
        bool IChangedServiceProperties.HasLimitRSSChanged => IsSet(ServiceProperty.LimitRSS) || IsInvalidated(ServiceProperty.LimitRSS);
        bool IChangedServiceProperties.HasLimitRSSSoftChanged => IsSet(ServiceProperty.LimitRSSSoft) || IsInvalidated(ServiceProperty.LimitRSSSoft);
        /// <summary>
        /// LimitNOFILE pairs the same way; watching both bounds of a limit means reading the plain
        /// and Soft flags together.
        /// </summary>
        bool IChangedServiceProperties.HasLimitNOFILEChanged => IsSet(ServiceProperty.LimitNOFILE) || IsInvalidated(ServiceProperty.LimitNOFILE);
        bool IChangedServiceProperties.HasLimitNOFILESoftChanged => IsSet(ServiceProperty.LimitNOFILESoft) || IsInvalidated(ServiceProperty.LimitNOFILESoft);
        bool IChangedServiceProperties.HasLimitASChanged => IsSet(ServiceProperty.LimitAS) || IsInvalidated(ServiceProperty.LimitAS);
        bool IChangedServiceProperties.HasLimitASSoftChanged => IsSet(ServiceProperty.LimitASSoft) || IsInvalidated(ServiceProperty.LimitASSoft);
        bool IChangedServiceProperties.HasLimitNPROCChanged => IsSet(ServiceProperty.LimitNPROC) || IsInvalidated(ServiceProperty.LimitNPROC);
        bool IChangedServiceProperties.HasLimitNPROCSoftChanged => IsSet(ServiceProperty.LimitNPROCSoft) || IsInvalidated(ServiceProperty.LimitNPROCSoft);
        bool IChangedServiceProperties.HasLimitMEMLOCKChanged => IsSet(ServiceProperty.LimitMEMLOCK) || IsInvalidated(ServiceProperty.LimitMEMLOCK);
        bool IChangedServiceProperties.HasLimitMEMLOCKSoftChanged => IsSet(ServiceProperty.LimitMEMLOCKSoft) || IsInvalidated(ServiceProperty.LimitMEMLOCKSoft);
        bool IChangedServiceProperties.HasLimitLOCKSChanged => IsSet(ServiceProperty.LimitLOCKS) || IsInvalidated(ServiceProperty.LimitLOCKS);
        bool IChangedServiceProperties.HasLimitLOCKSSoftChanged => IsSet(ServiceProperty.LimitLOCKSSoft) || IsInvalidated(ServiceProperty.LimitLOCKSSoft);
        bool IChangedServiceProperties.HasLimitSIGPENDINGChanged => IsSet(ServiceProperty.LimitSIGPENDING) || IsInvalidated(ServiceProperty.LimitSIGPENDING);
        bool IChangedServiceProperties.HasLimitSIGPENDINGSoftChanged => IsSet(ServiceProperty.LimitSIGPENDINGSoft) || IsInvalidated(ServiceProperty.LimitSIGPENDINGSoft);
        bool IChangedServiceProperties.HasLimitMSGQUEUEChanged => IsSet(ServiceProperty.LimitMSGQUEUE) || IsInvalidated(ServiceProperty.LimitMSGQUEUE);
        bool IChangedServiceProperties.HasLimitMSGQUEUESoftChanged => IsSet(ServiceProperty.LimitMSGQUEUESoft) || IsInvalidated(ServiceProperty.LimitMSGQUEUESoft);
        /// <summary>
        /// LimitNICE and LimitNICESoft are separate keys, like the other limits.
        /// </summary>
        bool IChangedServiceProperties.HasLimitNICEChanged => IsSet(ServiceProperty.LimitNICE) || IsInvalidated(ServiceProperty.LimitNICE);
        bool IChangedServiceProperties.HasLimitNICESoftChanged => IsSet(ServiceProperty.LimitNICESoft) || IsInvalidated(ServiceProperty.LimitNICESoft);
        /// <summary>
        /// The last flag. Like every flag above, it is true exactly when IsSet or IsInvalidated
        /// returns true for its key, and false otherwise.
        /// </summary>
        bool IChangedServiceProperties.HasLimitRTPRIOChanged => IsSet(ServiceProperty.LimitRTPRIO) || IsInvalidated(ServiceProperty.LimitRTPRIO);
    }
}
