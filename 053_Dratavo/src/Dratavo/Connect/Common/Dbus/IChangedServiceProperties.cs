/*
 * Declares a read-only contract over INullableServiceProperties with one boolean getter per
 * service property name, so an implementer carries the inherited members plus a flag for each
 * property. The interface is pure declaration: it neither sets nor derives any flag, and every
 * implementer must provide all of the getters or it will not compile. Some names also occur in
 * IChangedManagerProperties, which matters only for a type that implements both interfaces.
 */
namespace Dratavo.Connect.Common.Dbus
{
	/// <summary>
	/// Internal, so it is visible only inside this assembly; inheriting INullableServiceProperties
	/// means an implementer must also supply all of that interface's members.
	/// </summary>
	internal interface IChangedServiceProperties : INullableServiceProperties
	{
		/// <summary>
		/// Every flag is a get-only bool, so through this interface a caller can only read whether
		/// a property is flagged, never set or clear it.
		/// </summary>
		bool HasTypeChanged { get; }
		bool HasRestartChanged { get; }
		bool HasPIDFileChanged { get; }
		bool HasNotifyAccessChanged { get; }
		/// <summary>
		/// A flag holds no old or new value, only whether that one property is marked, so a
		/// consumer that needs the actual value must obtain it separately.
		/// </summary>
		bool HasRestartUSecChanged { get; }
		bool HasTimeoutStartUSecChanged { get; }
		bool HasTimeoutStopUSecChanged { get; }
		bool HasTimeoutAbortUSecChanged { get; }
		bool HasTimeoutStartFailureModeChanged { get; }
		bool HasTimeoutStopFailureModeChanged { get; }
		bool HasRuntimeMaxUSecChanged { get; }
		bool HasWatchdogUSecChanged { get; }
		/// <summary>
		/// The watchdog timestamp and its Monotonic form have separate flags; code that reacts to
		/// either must check both members.
		/// </summary>
		bool HasWatchdogTimestampChanged { get; }
		bool HasWatchdogTimestampMonotonicChanged { get; }
		bool HasRootDirectoryStartOnlyChanged { get; }
		bool HasRemainAfterExitChanged { get; }
		bool HasGuessMainPIDChanged { get; }
		/// <summary>
		/// The three exit-status flags are independent members, so a change reported for one says
		/// nothing about the other two.
		/// </summary>
		bool HasRestartPreventExitStatusChanged { get; }
		bool HasRestartForceExitStatusChanged { get; }
		bool HasSuccessExitStatusChanged { get; }
		/// <summary>
		/// MainPID here and ExecMainPID further down are distinct flags; reading one does not cover
		/// the other.
		/// </summary>
		bool HasMainPIDChanged { get; }
		bool HasControlPIDChanged { get; }
		bool HasBusNameChanged { get; }
		bool HasFileDescriptorStoreMaxChanged { get; }
		bool HasNFileDescriptorStoreChanged { get; }
		bool HasStatusTextChanged { get; }
		bool HasStatusErrnoChanged { get; }
		bool HasResultChanged { get; }
		bool HasReloadResultChanged { get; }
		bool HasCleanResultChanged { get; }
		bool HasUSBFunctionDescriptorsChanged { get; }
		bool HasUSBFunctionStringsChanged { get; }
		bool HasUIDChanged { get; }
		bool HasGIDChanged { get; }
		bool HasNRestartsChanged { get; }
		bool HasOOMPolicyChanged { get; }
		/// <summary>
		/// ExecMain start and exit timestamps each come as a plain and Monotonic pair, giving four
		/// separate flags to check when any of those times matters.
		/// </summary>
		bool HasExecMainStartTimestampChanged { get; }
		bool HasExecMainStartTimestampMonotonicChanged { get; }
		bool HasExecMainExitTimestampChanged { get; }
		bool HasExecMainExitTimestampMonotonicChanged { get; }
		bool HasExecMainPIDChanged { get; }
		bool HasExecMainCodeChanged { get; }
		bool HasExecMainStatusChanged { get; }
		bool HasExecConditionChanged { get; }
		bool HasExecConditionExChanged { get; }
		/// <summary>
		/// Each Exec command list has its own plain flag and a separate Ex-suffixed flag; the two
		/// are independent members, so code watching one command list must test both.
		/// </summary>
		bool HasExecStartPreChanged { get; }
		bool HasExecStartPreExChanged { get; }
		bool HasExecStartChanged { get; }
		bool HasExecStartExChanged { get; }
		bool HasExecStartPostChanged { get; }
		bool HasExecStartPostExChanged { get; }
		bool HasExecReloadChanged { get; }
		bool HasExecReloadExChanged { get; }
		bool HasExecStopChanged { get; }
		bool HasExecStopExChanged { get; }
		bool HasExecStopPostChanged { get; }
		bool HasExecStopPostExChanged { get; }
		bool HasSliceChanged { get; }
		/// <summary>
		/// HasControlGroupChanged also exists on IChangedManagerProperties; one public bool
		/// property of this name satisfies both interfaces on a type that implements them together,
		/// unless they are implemented explicitly.
		/// </summary>
		bool HasControlGroupChanged { get; }
		bool HasMemoryCurrentChanged { get; }
		bool HasMemoryAvailableChanged { get; }
		bool HasCPUUsageNSecChanged { get; }
		bool HasEffectiveCPUsChanged { get; }
		bool HasEffectiveMemoryNodesChanged { get; }
		bool HasTasksCurrentChanged { get; }
		bool HasIPIngressBytesChanged { get; }
		bool HasIPIngressPacketsChanged { get; }
		bool HasIPEgressBytesChanged { get; }
		bool HasIPEgressPacketsChanged { get; }
		bool HasIOReadBytesChanged { get; }
		bool HasIOReadOperationsChanged { get; }
		bool HasIOWriteBytesChanged { get; }
		bool HasIOWriteOperationsChanged { get; }
		bool HasDelegateChanged { get; }
		bool HasDelegateControllersChanged { get; }
		bool HasCPUAccountingChanged { get; }
		/// <summary>
		/// CPUWeight, StartupCPUWeight, CPUShares and StartupCPUShares are four separate flags;
		/// none of them implies another.
		/// </summary>
		bool HasCPUWeightChanged { get; }
		bool HasStartupCPUWeightChanged { get; }
		bool HasCPUSharesChanged { get; }
		bool HasStartupCPUSharesChanged { get; }
		bool HasCPUQuotaPerSecUSecChanged { get; }
		bool HasCPUQuotaPeriodUSecChanged { get; }
		bool HasAllowedCPUsChanged { get; }
		bool HasAllowedMemoryNodesChanged { get; }
		/// <summary>
		/// The IO family and the BlockIO family below are flagged independently, so a consumer
		/// covering both must test members from each group.
		/// </summary>
		bool HasIOAccountingChanged { get; }
		bool HasIOWeightChanged { get; }
		bool HasStartupIOWeightChanged { get; }
		bool HasIODeviceWeightChanged { get; }
		bool HasIOReadBandwidthMaxChanged { get; }
		bool HasIOWriteBandwidthMaxChanged { get; }
		bool HasIOReadIOPSMaxChanged { get; }
		bool HasIOWriteIOPSMaxChanged { get; }
		bool HasIODeviceLatencyTargetUSecChanged { get; }
		bool HasBlockIOAccountingChanged { get; }
		bool HasBlockIOWeightChanged { get; }
		bool HasStartupBlockIOWeightChanged { get; }
		bool HasBlockIODeviceWeightChanged { get; }
		bool HasBlockIOReadBandwidthChanged { get; }
		bool HasBlockIOWriteBandwidthChanged { get; }
		bool HasMemoryAccountingChanged { get; }
		/// <summary>
		/// The Default-prefixed memory flags are separate from the plain MemoryMin and MemoryLow
		/// flags that follow; each pair must be checked on its own.
		/// </summary>
		bool HasDefaultMemoryLowChanged { get; }
		bool HasDefaultMemoryMinChanged { get; }
		bool HasMemoryMinChanged { get; }
		bool HasMemoryLowChanged { get; }
		bool HasMemoryHighChanged { get; }
		bool HasMemoryMaxChanged { get; }
		bool HasMemorySwapMaxChanged { get; }
		bool HasMemoryLimitChanged { get; }
		bool HasDevicePolicyChanged { get; }
		bool HasDeviceAllowChanged { get; }
		bool HasTasksAccountingChanged { get; }
		bool HasTasksMaxChanged { get; }
		bool HasIPAccountingChanged { get; }
		bool HasIPAddressAllowChanged { get; }
		bool HasIPAddressDenyChanged { get; }
		bool HasIPIngressFilterPathChanged { get; }
		bool HasIPEgressFilterPathChanged { get; }
		bool HasDisableControllersChanged { get; }
		bool HasManagedOOMSwapChanged { get; }
		bool HasManagedOOMMemoryPressureChanged { get; }
		bool HasManagedOOMMemoryPressureLimitChanged { get; }
		bool HasManagedOOMPreferenceChanged { get; }
		bool HasBPFProgramChanged { get; }
		bool HasSocketBindAllowChanged { get; }
		bool HasSocketBindDenyChanged { get; }
		/// <summary>
		/// HasEnvironmentChanged is shared by name with IChangedManagerProperties, while
		/// EnvironmentFiles, PassEnvironment and UnsetEnvironment each have their own flag here.
		/// </summary>
		bool HasEnvironmentChanged { get; }
		bool HasEnvironmentFilesChanged { get; }
		bool HasPassEnvironmentChanged { get; }
		bool HasUnsetEnvironmentChanged { get; }
		bool HasUMaskChanged { get; }
		/// <summary>
		/// Limit flags come in hard and Soft pairs, each its own member, so code that reacts to a
		/// limit must read both flags of the pair.
		/// </summary>
		bool HasLimitCPUChanged { get; }
		bool HasLimitCPUSoftChanged { get; }
		bool HasLimitFSIZEChanged { get; }
		bool HasLimitFSIZESoftChanged { get; }
		bool HasLimitDATAChanged { get; }
		bool HasLimitDATASoftChanged { get; }
		bool HasLimitSTACKChanged { get; }
		bool HasLimitSTACKSoftChanged { get; }
		bool HasLimitCOREChanged { get; }
		bool HasLimitCORESoftChanged { get; }
		bool HasLimitRSSChanged { get; }
		bool HasLimitRSSSoftChanged { get; }
		bool HasLimitNOFILEChanged { get; }
		bool HasLimitNOFILESoftChanged { get; }
		bool HasLimitASChanged { get; }
		bool HasLimitASSoftChanged { get; }
		bool HasLimitNPROCChanged { get; }
		bool HasLimitNPROCSoftChanged { get; }
		bool HasLimitMEMLOCKChanged { get; }
		bool HasLimitMEMLOCKSoftChanged { get; }
		bool HasLimitLOCKSChanged { get; }
		bool HasLimitLOCKSSoftChanged { get; }
		bool HasLimitSIGPENDINGChanged { get; }
		bool HasLimitSIGPENDINGSoftChanged { get; }
		bool HasLimitMSGQUEUEChanged { get; }
		bool HasLimitMSGQUEUESoftChanged { get; }
		bool HasLimitNICEChanged { get; }
		bool HasLimitNICESoftChanged { get; }
		bool HasLimitRTPRIOChanged { get; }
		bool HasLimitRTPRIOSoftChanged { get; }
		bool HasLimitRTTIMEChanged { get; }
		bool HasLimitRTTIMESoftChanged { get; }
		bool HasWorkingDirectoryChanged { get; }
		bool HasRootDirectoryChanged { get; }
		bool HasRootImageChanged { get; }
		bool HasRootImageOptionsChanged { get; }
		/// <summary>
		/// RootHash and RootHashPath, and RootHashSignature and its Path form, are four distinct
		/// flags; a value and its path variant are never combined into one.
		/// </summary>
		bool HasRootHashChanged { get; }
		bool HasRootHashPathChanged { get; }
		bool HasRootHashSignatureChanged { get; }
		bool HasRootHashSignaturePathChanged { get; }
		bool HasRootVerityChanged { get; }
		bool HasExtensionImagesChanged { get; }
		bool HasMountImagesChanged { get; }
		bool HasOOMScoreAdjustChanged { get; }
		bool HasCoredumpFilterChanged { get; }
		bool HasNiceChanged { get; }
		bool HasIOSchedulingClassChanged { get; }
		bool HasIOSchedulingPriorityChanged { get; }
		bool HasCPUSchedulingPolicyChanged { get; }
		bool HasCPUSchedulingPriorityChanged { get; }
		bool HasCPUAffinityChanged { get; }
		bool HasCPUAffinityFromNUMAChanged { get; }
		bool HasNUMAPolicyChanged { get; }
		bool HasNUMAMaskChanged { get; }
		/// <summary>
		/// HasTimerSlackNSecChanged is also declared on IChangedManagerProperties, so one
		/// implementation can serve both interfaces on a type that implements them together.
		/// </summary>
		bool HasTimerSlackNSecChanged { get; }
		bool HasCPUSchedulingResetOnForkChanged { get; }
		bool HasNonBlockingChanged { get; }
		/// <summary>
		/// Each standard stream has a flag for the stream itself and a separate one for its
		/// FileDescriptorName; StandardInputData adds a third for input.
		/// </summary>
		bool HasStandardInputChanged { get; }
		bool HasStandardInputFileDescriptorNameChanged { get; }
		bool HasStandardInputDataChanged { get; }
		bool HasStandardOutputChanged { get; }
		bool HasStandardOutputFileDescriptorNameChanged { get; }
		bool HasStandardErrorChanged { get; }
		bool HasStandardErrorFileDescriptorNameChanged { get; }
		bool HasTTYPathChanged { get; }
		bool HasTTYResetChanged { get; }
		bool HasTTYVHangupChanged { get; }
		bool HasTTYVTDisallocateChanged { get; }
		/// <summary>
		/// The Syslog flags are independent of one another and of the Log flags that follow, so no
		/// single member covers logging as a whole.
		/// </summary>
		bool HasSyslogPriorityChanged { get; }
		bool HasSyslogIdentifierChanged { get; }
		bool HasSyslogLevelPrefixChanged { get; }
		bool HasSyslogLevelChanged { get; }
		bool HasSyslogFacilityChanged { get; }
		bool HasLogLevelMaxChanged { get; }
		bool HasLogRateLimitIntervalUSecChanged { get; }
		bool HasLogRateLimitBurstChanged { get; }
		bool HasLogExtraFieldsChanged { get; }
		bool HasLogNamespaceChanged { get; }
		bool HasSecureBitsChanged { get; }
		bool HasCapabilityBoundingSetChanged { get; }
		bool HasAmbientCapabilitiesChanged { get; }
		bool HasUserChanged { get; }
		bool HasGroupChanged { get; }
		bool HasDynamicUserChanged { get; }
		bool HasRemoveIPCChanged { get; }
		bool HasSetCredentialChanged { get; }
		bool HasLoadCredentialChanged { get; }
		bool HasSupplementaryGroupsChanged { get; }
		bool HasPAMNameChanged { get; }
		bool HasReadWritePathsChanged { get; }
		bool HasReadOnlyPathsChanged { get; }
		bool HasInaccessiblePathsChanged { get; }
		bool HasExecPathsChanged { get; }
		bool HasNoExecPathsChanged { get; }
		bool HasMountFlagsChanged { get; }
		bool HasPrivateTmpChanged { get; }
		bool HasPrivateDevicesChanged { get; }
		bool HasProtectClockChanged { get; }
		bool HasProtectKernelTunablesChanged { get; }
		bool HasProtectKernelModulesChanged { get; }
		bool HasProtectKernelLogsChanged { get; }
		bool HasProtectControlGroupsChanged { get; }
		bool HasPrivateNetworkChanged { get; }
		bool HasPrivateUsersChanged { get; }
		bool HasPrivateMountsChanged { get; }
		bool HasPrivateIPCChanged { get; }
		bool HasProtectHomeChanged { get; }
		bool HasProtectSystemChanged { get; }
		bool HasSameProcessGroupChanged { get; }
		bool HasUtmpIdentifierChanged { get; }
		bool HasUtmpModeChanged { get; }
		bool HasSELinuxContextChanged { get; }
		bool HasAppArmorProfileChanged { get; }
		bool HasSmackProcessLabelChanged { get; }
		bool HasIgnoreSIGPIPEChanged { get; }
		bool HasNoNewPrivilegesChanged { get; }
		bool HasSystemCallFilterChanged { get; }
		bool HasSystemCallArchitecturesChanged { get; }
		bool HasSystemCallErrorNumberChanged { get; }
		bool HasSystemCallLogChanged { get; }
		bool HasPersonalityChanged { get; }
		bool HasLockPersonalityChanged { get; }
		bool HasRestrictAddressFamiliesChanged { get; }
		bool HasRuntimeDirectoryPreserveChanged { get; }
		/// <summary>
		/// Each runtime, state, cache, logs and configuration directory has a flag for the
		/// directory list and a separate one for its Mode.
		/// </summary>
		bool HasRuntimeDirectoryModeChanged { get; }
		bool HasRuntimeDirectoryChanged { get; }
		bool HasStateDirectoryModeChanged { get; }
		bool HasStateDirectoryChanged { get; }
		bool HasCacheDirectoryModeChanged { get; }
		bool HasCacheDirectoryChanged { get; }
		bool HasLogsDirectoryModeChanged { get; }
		bool HasLogsDirectoryChanged { get; }
		bool HasConfigurationDirectoryModeChanged { get; }
		bool HasConfigurationDirectoryChanged { get; }
		bool HasTimeoutCleanUSecChanged { get; }
		bool HasMemoryDenyWriteExecuteChanged { get; }
		bool HasRestrictRealtimeChanged { get; }
		bool HasRestrictSUIDSGIDChanged { get; }
		bool HasRestrictNamespacesChanged { get; }
		bool HasBindPathsChanged { get; }
		bool HasBindReadOnlyPathsChanged { get; }
		bool HasTemporaryFileSystemChanged { get; }
		bool HasMountAPIVFSChanged { get; }
		bool HasKeyringModeChanged { get; }
		bool HasProtectProcChanged { get; }
		bool HasProcSubsetChanged { get; }
		bool HasProtectHostnameChanged { get; }
		bool HasNetworkNamespacePathChanged { get; }
		bool HasIPCNamespacePathChanged { get; }
		/// <summary>
		/// The kill and signal flags are separate members; a consumer watching how a unit is
		/// stopped must check each one it relies on.
		/// </summary>
		bool HasKillModeChanged { get; }
		bool HasKillSignalChanged { get; }
		bool HasRestartKillSignalChanged { get; }
		bool HasFinalKillSignalChanged { get; }
		bool HasSendSIGKILLChanged { get; }
		bool HasSendSIGHUPChanged { get; }
		/// <summary>
		/// Last flag of the set; a member added to INullableServiceProperties gains no flag here
		/// automatically, so it needs a new getter here and in every implementer.
		/// </summary>
		bool HasWatchdogSignalChanged { get; }
	}
}
