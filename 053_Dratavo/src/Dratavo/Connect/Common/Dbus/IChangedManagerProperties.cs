/*
 * Declares a read-only contract that extends INullableManagerProperties with one boolean getter
 * per manager property name, so an implementer exposes the inherited members plus a separate flag
 * for each property. Nothing here sets, clears or computes a flag; the values come entirely from
 * the implementing type. Every implementer must supply every getter or it will not compile, so
 * adding or renaming a flag means touching each implementing class as well.
 */
namespace Dratavo.Connect.Common.Dbus
{
	/// <summary>
	/// Internal, so only code in this assembly can implement or consume it; because it inherits
	/// INullableManagerProperties, an implementer must also provide every member of that interface.
	/// </summary>
	internal interface IChangedManagerProperties : INullableManagerProperties
	{
		/// <summary>
		/// Each flag is get-only, so callers holding this interface can read a flag but never reset
		/// it; any clearing has to happen on the implementing type itself.
		/// </summary>
		bool HasVersionChanged { get; }
		bool HasFeaturesChanged { get; }
		bool HasVirtualizationChanged { get; }
		bool HasArchitectureChanged { get; }
		bool HasTaintedChanged { get; }
		/// <summary>
		/// Timestamp flags come in pairs, one for the plain value and one for its Monotonic
		/// counterpart; they are independent members, so a consumer that reacts to a change in
		/// either form must test both.
		/// </summary>
		bool HasFirmwareTimestampChanged { get; }
		bool HasFirmwareTimestampMonotonicChanged { get; }
		bool HasLoaderTimestampChanged { get; }
		bool HasLoaderTimestampMonotonicChanged { get; }
		bool HasKernelTimestampChanged { get; }
		bool HasKernelTimestampMonotonicChanged { get; }
		bool HasInitRDTimestampChanged { get; }
		bool HasInitRDTimestampMonotonicChanged { get; }
		bool HasUserspaceTimestampChanged { get; }
		bool HasUserspaceTimestampMonotonicChanged { get; }
		bool HasFinishTimestampChanged { get; }
		bool HasFinishTimestampMonotonicChanged { get; }
		bool HasSecurityStartTimestampChanged { get; }
		bool HasSecurityStartTimestampMonotonicChanged { get; }
		bool HasSecurityFinishTimestampChanged { get; }
		bool HasSecurityFinishTimestampMonotonicChanged { get; }
		bool HasGeneratorsStartTimestampChanged { get; }
		bool HasGeneratorsStartTimestampMonotonicChanged { get; }
		bool HasGeneratorsFinishTimestampChanged { get; }
		bool HasGeneratorsFinishTimestampMonotonicChanged { get; }
		bool HasUnitsLoadStartTimestampChanged { get; }
		bool HasUnitsLoadStartTimestampMonotonicChanged { get; }
		bool HasUnitsLoadFinishTimestampChanged { get; }
		bool HasUnitsLoadFinishTimestampMonotonicChanged { get; }
		bool HasInitRDSecurityStartTimestampChanged { get; }
		bool HasInitRDSecurityStartTimestampMonotonicChanged { get; }
		bool HasInitRDSecurityFinishTimestampChanged { get; }
		bool HasInitRDSecurityFinishTimestampMonotonicChanged { get; }
		bool HasInitRDGeneratorsStartTimestampChanged { get; }
		bool HasInitRDGeneratorsStartTimestampMonotonicChanged { get; }
		bool HasInitRDGeneratorsFinishTimestampChanged { get; }
		bool HasInitRDGeneratorsFinishTimestampMonotonicChanged { get; }
		bool HasInitRDUnitsLoadStartTimestampChanged { get; }
		bool HasInitRDUnitsLoadStartTimestampMonotonicChanged { get; }
		bool HasInitRDUnitsLoadFinishTimestampChanged { get; }
		bool HasInitRDUnitsLoadFinishTimestampMonotonicChanged { get; }
		/// <summary>
		/// A flag carries no old or new value, only a yes or no, so code that needs the changed
		/// value has to read it from somewhere other than this member.
		/// </summary>
		bool HasLogLevelChanged { get; }
		bool HasLogTargetChanged { get; }
		bool HasNNamesChanged { get; }
		bool HasNFailedUnitsChanged { get; }
		bool HasNJobsChanged { get; }
		bool HasNInstalledJobsChanged { get; }
		bool HasNFailedJobsChanged { get; }
		bool HasProgressChanged { get; }
		/// <summary>
		/// HasEnvironmentChanged, HasControlGroupChanged and HasTimerSlackNSecChanged also appear
		/// in IChangedServiceProperties; a class implementing both interfaces satisfies each pair
		/// with a single public bool property of that name unless it implements them explicitly.
		/// </summary>
		bool HasEnvironmentChanged { get; }
		bool HasConfirmSpawnChanged { get; }
		bool HasShowStatusChanged { get; }
		bool HasUnitPathChanged { get; }
		bool HasDefaultStandardOutputChanged { get; }
		bool HasDefaultStandardErrorChanged { get; }
		bool HasRuntimeWatchdogUSecChanged { get; }
		bool HasRebootWatchdogUSecChanged { get; }
		bool HasKExecWatchdogUSecChanged { get; }
		bool HasServiceWatchdogsChanged { get; }
		bool HasControlGroupChanged { get; }
		bool HasSystemStateChanged { get; }
		bool HasExitCodeChanged { get; }
		bool HasDefaultTimerAccuracyUSecChanged { get; }
		bool HasDefaultTimeoutStartUSecChanged { get; }
		bool HasDefaultTimeoutStopUSecChanged { get; }
		bool HasDefaultTimeoutAbortUSecChanged { get; }
		bool HasDefaultRestartUSecChanged { get; }
		bool HasDefaultStartLimitIntervalUSecChanged { get; }
		bool HasDefaultStartLimitBurstChanged { get; }
		bool HasDefaultCPUAccountingChanged { get; }
		bool HasDefaultBlockIOAccountingChanged { get; }
		bool HasDefaultMemoryAccountingChanged { get; }
		bool HasDefaultTasksAccountingChanged { get; }
		/// <summary>
		/// Resource-limit flags come in hard and Soft pairs, each its own member, so the two can
		/// hold different values and code that cares about a limit must read both flags.
		/// </summary>
		bool HasDefaultLimitCPUChanged { get; }
		bool HasDefaultLimitCPUSoftChanged { get; }
		bool HasDefaultLimitFSIZEChanged { get; }
		bool HasDefaultLimitFSIZESoftChanged { get; }
		bool HasDefaultLimitDATAChanged { get; }
		bool HasDefaultLimitDATASoftChanged { get; }
		bool HasDefaultLimitSTACKChanged { get; }
		bool HasDefaultLimitSTACKSoftChanged { get; }
		bool HasDefaultLimitCOREChanged { get; }
		bool HasDefaultLimitCORESoftChanged { get; }
		bool HasDefaultLimitRSSChanged { get; }
		bool HasDefaultLimitRSSSoftChanged { get; }
		bool HasDefaultLimitNOFILEChanged { get; }
		bool HasDefaultLimitNOFILESoftChanged { get; }
		bool HasDefaultLimitASChanged { get; }
		bool HasDefaultLimitASSoftChanged { get; }
		bool HasDefaultLimitNPROCChanged { get; }
		bool HasDefaultLimitNPROCSoftChanged { get; }
		bool HasDefaultLimitMEMLOCKChanged { get; }
		bool HasDefaultLimitMEMLOCKSoftChanged { get; }
		bool HasDefaultLimitLOCKSChanged { get; }
		bool HasDefaultLimitLOCKSSoftChanged { get; }
		bool HasDefaultLimitSIGPENDINGChanged { get; }
		bool HasDefaultLimitSIGPENDINGSoftChanged { get; }
		bool HasDefaultLimitMSGQUEUEChanged { get; }
		bool HasDefaultLimitMSGQUEUESoftChanged { get; }
		bool HasDefaultLimitNICEChanged { get; }
		bool HasDefaultLimitNICESoftChanged { get; }
		bool HasDefaultLimitRTPRIOChanged { get; }
		bool HasDefaultLimitRTPRIOSoftChanged { get; }
		bool HasDefaultLimitRTTIMEChanged { get; }
		bool HasDefaultLimitRTTIMESoftChanged { get; }
		bool HasDefaultTasksMaxChanged { get; }
		bool HasTimerSlackNSecChanged { get; }
		bool HasDefaultOOMPolicyChanged { get; }
		/// <summary>
		/// Last flag of the set; a member added to INullableManagerProperties gains no flag here
		/// automatically, so it needs a new getter here and in every implementer.
		/// </summary>
		bool HasCtrlAltDelBurstActionChanged { get; }
	}
}
