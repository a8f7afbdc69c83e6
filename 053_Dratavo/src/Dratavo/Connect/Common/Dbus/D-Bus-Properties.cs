#pragma warning disable CS0105 // Using directive appeared previously in this namespace
using System;
using System.Diagnostics.CodeAnalysis;
using Tmds.DBus.Protocol;
#pragma warning restore CS0105 // Using directive appeared previously in this namespace
namespace Dratavo.Connect.Common.Dbus;

#pragma warning disable CA1715 // The name of generic type parameter should start with T

/// <summary>
/// Read-only view of a unit object's properties in which any member may be unset. Value types use
/// Nullable so that a received 0 or false stays distinct from not received; for example
/// StateChangeTimestamp == 0 and StateChangeTimestamp == null are two different states.
/// </summary>
internal interface INullableUnitProperties
{
    /// <summary>
    /// Unlike the value-typed members further down, these strings and string arrays have no
    /// Nullable wrapper, so nothing in their type separates an unset member from a set one; code
    /// reading them directly should be ready for null.
    /// </summary>
    string Id { get; }
    string[] Names { get; }
    string Following { get; }
    /// <summary>
    /// The dependency lists from here to RequiresMountsFor come in forward and reverse pairs such
    /// as Requires/RequiredBy and Wants/WantedBy. Each is a separate array, and nothing in this
    /// interface ties one list to its counterpart.
    /// </summary>
    string[] Requires { get; }
    string[] Requisite { get; }
    string[] Wants { get; }
    string[] BindsTo { get; }
    string[] PartOf { get; }
    string[] RequiredBy { get; }
    string[] RequisiteOf { get; }
    string[] WantedBy { get; }
    string[] BoundBy { get; }
    string[] ConsistsOf { get; }
    string[] Conflicts { get; }
    string[] ConflictedBy { get; }
    string[] Before { get; }
    string[] After { get; }
    string[] OnFailure { get; }
    string[] OnFailureOf { get; }
    string[] OnSuccess { get; }
    string[] OnSuccessOf { get; }
    string[] Triggers { get; }
    string[] TriggeredBy { get; }
    string[] PropagatesReloadTo { get; }
    string[] ReloadPropagatedFrom { get; }
    string[] PropagatesStopTo { get; }
    string[] StopPropagatedFrom { get; }
    string[] JoinsNamespaceOf { get; }
    string[] SliceOf { get; }
    string[] RequiresMountsFor { get; }
    string[] Documentation { get; }
    string Description { get; }
    /// <summary>
    /// These states are plain strings rather than enums, so the set of possible values is not fixed
    /// by this type and comparisons are string comparisons.
    /// </summary>
    string LoadState { get; }
    string ActiveState { get; }
    string FreezerState { get; }
    string SubState { get; }
    string FragmentPath { get; }
    string SourcePath { get; }
    string[] DropInPaths { get; }
    string UnitFileState { get; }
    string UnitFilePreset { get; }
    /// <summary>
    /// Each timestamp is paired with a Monotonic variant of the same event, both ulong?. The two
    /// are independent Nullables, so one may be set while its partner is still null.
    /// </summary>
    ulong? StateChangeTimestamp { get; }
    ulong? StateChangeTimestampMonotonic { get; }
    ulong? InactiveExitTimestamp { get; }
    ulong? InactiveExitTimestampMonotonic { get; }
    ulong? ActiveEnterTimestamp { get; }
    ulong? ActiveEnterTimestampMonotonic { get; }
    ulong? ActiveExitTimestamp { get; }
    ulong? ActiveExitTimestampMonotonic { get; }
    ulong? InactiveEnterTimestamp { get; }
    ulong? InactiveEnterTimestampMonotonic { get; }
    /// <summary>
    /// bool? gives three states: true, false and null for unknown. A test such as CanStart == true
    /// treats null the same as false, so code that must tell cannot from unknown should check
    /// HasValue first.
    /// </summary>
    bool? CanStart { get; }
    bool? CanStop { get; }
    bool? CanReload { get; }
    bool? CanIsolate { get; }
    /// <summary>
    /// CanClean is a string[] rather than a bool? like its neighbours, so null and an empty array
    /// are the two ways it can show nothing.
    /// </summary>
    string[] CanClean { get; }
    /// <summary>
    /// Job, declared just below, is a nullable tuple of a uint and a Tmds.DBus ObjectPath. The
    /// whole pair is either present or null, so Id and Path cannot be set separately.
    /// </summary>
    bool? CanFreeze { get; }
    (uint Id, ObjectPath Path)? Job { get; }
    bool? StopWhenUnneeded { get; }
    bool? RefuseManualStart { get; }
    bool? RefuseManualStop { get; }
    bool? AllowIsolate { get; }
    bool? DefaultDependencies { get; }
    string OnSuccessJobMode { get; }
    string OnFailureJobMode { get; }
    bool? IgnoreOnIsolate { get; }
    bool? NeedDaemonReload { get; }
    string[] Markers { get; }
    ulong? JobTimeoutUSec { get; }
    ulong? JobRunningTimeoutUSec { get; }
    string JobTimeoutAction { get; }
    string JobTimeoutRebootArgument { get; }
    bool? ConditionResult { get; }
    bool? AssertResult { get; }
    ulong? ConditionTimestamp { get; }
    ulong? ConditionTimestampMonotonic { get; }
    ulong? AssertTimestamp { get; }
    /// <summary>
    /// Conditions and Asserts, declared next, are arrays of five-field tuples (Type, Trigger,
    /// Negate, Parameter, State). Unlike Job and LoadError they carry no Nullable wrapper, since
    /// the array reference itself can be null.
    /// </summary>
    ulong? AssertTimestampMonotonic { get; }
    (string Type, bool Trigger, bool Negate, string Parameter, int State)[] Conditions { get; }
    (string Type, bool Trigger, bool Negate, string Parameter, int State)[] Asserts { get; }
    (string Id, string Path)? LoadError { get; }
    bool? Transient { get; }
    bool? Perpetual { get; }
    ulong? StartLimitIntervalUSec { get; }
    uint? StartLimitBurst { get; }
    string StartLimitAction { get; }
    string FailureAction { get; }
    int? FailureActionExitStatus { get; }
    string SuccessAction { get; }
    int? SuccessActionExitStatus { get; }
    string RebootArgument { get; }
    /// <summary>
    /// InvocationID is a raw byte[]. No length or text form is imposed here, so any conversion to a
    /// string or Guid is left to the caller.
    /// </summary>
    byte[] InvocationID { get; }
    string CollectMode { get; }
    string[] Refs { get; }
    /// <summary>
    /// Returns a single bool for the whole interface. There is no member-by-member report, so a
    /// false result does not say which member is missing.
    /// </summary>
    bool AreAllPropertiesSet();
    /// <summary>
    /// The return type is the non-nullable UnitProperties, and the signature offers no bool or null
    /// result for failure; call AreAllPropertiesSet first when a partly filled set is possible.
    /// </summary>
    UnitProperties EnsureAllPropertiesSet();
}

/// <summary>
/// Same pattern as the unit interface, applied to a service object's properties. Every value-typed
/// member is Nullable, and the interface ends with its own completeness pair returning
/// ServiceProperties. The two interfaces do not inherit from each other, so an object holding both
/// kinds implements them separately.
/// </summary>
internal interface INullableServiceProperties
{
    string Type { get; }
    string Restart { get; }
    string PIDFile { get; }
    string NotifyAccess { get; }
    /// <summary>
    /// These durations are ulong? values; null means unset and stays distinct from a received 0.
    /// </summary>
    ulong? RestartUSec { get; }
    ulong? TimeoutStartUSec { get; }
    ulong? TimeoutStopUSec { get; }
    ulong? TimeoutAbortUSec { get; }
    string TimeoutStartFailureMode { get; }
    string TimeoutStopFailureMode { get; }
    ulong? RuntimeMaxUSec { get; }
    ulong? WatchdogUSec { get; }
    ulong? WatchdogTimestamp { get; }
    ulong? WatchdogTimestampMonotonic { get; }
    bool? RootDirectoryStartOnly { get; }
    bool? RemainAfterExit { get; }
    /// <summary>
    /// The next three members, RestartPreventExitStatus, RestartForceExitStatus and
    /// SuccessExitStatus, are each a nullable pair of two int arrays (val1, val2). The pair is set
    /// or null as a whole, and either array inside a set pair may still be empty.
    /// </summary>
    bool? GuessMainPID { get; }
    (int[] val1, int[] val2)? RestartPreventExitStatus { get; }
    (int[] val1, int[] val2)? RestartForceExitStatus { get; }
    (int[] val1, int[] val2)? SuccessExitStatus { get; }
    /// <summary>
    /// MainPID and ControlPID are unsigned (uint?). Passing them to .NET process APIs that take int
    /// needs an explicit conversion, and a value above int.MaxValue would not fit.
    /// </summary>
    uint? MainPID { get; }
    uint? ControlPID { get; }
    string BusName { get; }
    uint? FileDescriptorStoreMax { get; }
    uint? NFileDescriptorStore { get; }
    string StatusText { get; }
    int? StatusErrno { get; }
    string Result { get; }
    string ReloadResult { get; }
    string CleanResult { get; }
    string USBFunctionDescriptors { get; }
    string USBFunctionStrings { get; }
    uint? UID { get; }
    uint? GID { get; }
    uint? NRestarts { get; }
    string OOMPolicy { get; }
    ulong? ExecMainStartTimestamp { get; }
    ulong? ExecMainStartTimestampMonotonic { get; }
    ulong? ExecMainExitTimestamp { get; }
    ulong? ExecMainExitTimestampMonotonic { get; }
    uint? ExecMainPID { get; }
    int? ExecMainCode { get; }
    /// <summary>
    /// The fourteen Exec* members declared after ExecMainStatus come in plain/Ex pairs. Their
    /// eight-field tuples share the same shape except for the third field: the plain form carries
    /// bool ignoreFailure, the Ex form a string[] environment. Each tuple ends in a nested (pid,
    /// code, status) tuple, so reading an exit status goes two levels deep, as in
    /// ExecStart[0].status.status.
    /// </summary>
    int? ExecMainStatus { get; }
    (string path, string[] arguments, bool ignoreFailure, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecCondition { get; }
    (string path, string[] arguments, string[] environment, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecConditionEx { get; }
    (string path, string[] arguments, bool ignoreFailure, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecStartPre { get; }
    (string path, string[] arguments, string[] environment, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecStartPreEx { get; }
    (string path, string[] arguments, bool ignoreFailure, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecStart { get; }
    (string path, string[] arguments, string[] environment, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecStartEx { get; }
    (string path, string[] arguments, bool ignoreFailure, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecStartPost { get; }
    (string path, string[] arguments, string[] environment, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecStartPostEx { get; }
    (string path, string[] arguments, bool ignoreFailure, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecReload { get; }
    (string path, string[] arguments, string[] environment, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecReloadEx { get; }
    (string path, string[] arguments, bool ignoreFailure, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecStop { get; }
    (string path, string[] arguments, string[] environment, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecStopEx { get; }
    (string path, string[] arguments, bool ignoreFailure, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecStopPost { get; }
    (string path, string[] arguments, string[] environment, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] ExecStopPostEx { get; }
    string Slice { get; }
    string ControlGroup { get; }
    ulong? MemoryCurrent { get; }
    ulong? MemoryAvailable { get; }
    ulong? CPUUsageNSec { get; }
    /// <summary>
    /// EffectiveCPUs and EffectiveMemoryNodes, like AllowedCPUs, CPUAffinity and NUMAMask later,
    /// are raw byte[] values. Nothing in this interface turns them into CPU or node numbers.
    /// </summary>
    byte[] EffectiveCPUs { get; }
    byte[] EffectiveMemoryNodes { get; }
    ulong? TasksCurrent { get; }
    ulong? IPIngressBytes { get; }
    ulong? IPIngressPackets { get; }
    ulong? IPEgressBytes { get; }
    ulong? IPEgressPackets { get; }
    ulong? IOReadBytes { get; }
    ulong? IOReadOperations { get; }
    ulong? IOWriteBytes { get; }
    ulong? IOWriteOperations { get; }
    bool? Delegate { get; }
    string[] DelegateControllers { get; }
    bool? CPUAccounting { get; }
    ulong? CPUWeight { get; }
    ulong? StartupCPUWeight { get; }
    ulong? CPUShares { get; }
    ulong? StartupCPUShares { get; }
    ulong? CPUQuotaPerSecUSec { get; }
    ulong? CPUQuotaPeriodUSec { get; }
    byte[] AllowedCPUs { get; }
    byte[] AllowedMemoryNodes { get; }
    bool? IOAccounting { get; }
    ulong? IOWeight { get; }
    /// <summary>
    /// The IO* limits that follow are arrays of (path, value) tuples, one entry per path. The
    /// value's field name changes (weight, bandwidth, iops, target), but its type is ulong in each
    /// of them, as in the BlockIO* arrays below.
    /// </summary>
    ulong? StartupIOWeight { get; }
    (string path, ulong weight)[] IODeviceWeight { get; }
    (string path, ulong bandwidth)[] IOReadBandwidthMax { get; }
    (string path, ulong bandwidth)[] IOWriteBandwidthMax { get; }
    (string path, ulong iops)[] IOReadIOPSMax { get; }
    (string path, ulong iops)[] IOWriteIOPSMax { get; }
    (string path, ulong target)[] IODeviceLatencyTargetUSec { get; }
    bool? BlockIOAccounting { get; }
    ulong? BlockIOWeight { get; }
    ulong? StartupBlockIOWeight { get; }
    (string path, ulong weight)[] BlockIODeviceWeight { get; }
    (string path, ulong bandwidth)[] BlockIOReadBandwidth { get; }
    (string path, ulong bandwidth)[] BlockIOWriteBandwidth { get; }
    bool? MemoryAccounting { get; }
    ulong? DefaultMemoryLow { get; }
    ulong? DefaultMemoryMin { get; }
    ulong? MemoryMin { get; }
    ulong? MemoryLow { get; }
    ulong? MemoryHigh { get; }
    ulong? MemoryMax { get; }
    ulong? MemorySwapMax { get; }
    ulong? MemoryLimit { get; }
    string DevicePolicy { get; }
    (string path, string permissions)[] DeviceAllow { get; }
    bool? TasksAccounting { get; }
    ulong? TasksMax { get; }
    /// <summary>
    /// IPAddressAllow and IPAddressDeny, just below, hold (addressFamily, prefix, prefixLength)
    /// entries with the prefix as raw bytes. prefixLength is a separate uint and is not implied by
    /// prefix.Length.
    /// </summary>
    bool? IPAccounting { get; }
    (int addressFamily, byte[] prefix, uint prefixLength)[] IPAddressAllow { get; }
    (int addressFamily, byte[] prefix, uint prefixLength)[] IPAddressDeny { get; }
    string[] IPIngressFilterPath { get; }
    string[] IPEgressFilterPath { get; }
    string[] DisableControllers { get; }
    string ManagedOOMSwap { get; }
    string ManagedOOMMemoryPressure { get; }
    uint? ManagedOOMMemoryPressureLimit { get; }
    string ManagedOOMPreference { get; }
    (string attachType, string programPath)[] BPFProgram { get; }
    (int family, int protocol, ushort portMin, ushort portMax)[] SocketBindAllow { get; }
    (int family, int protocol, ushort portMin, ushort portMax)[] SocketBindDeny { get; }
    string[] Environment { get; }
    (string path, bool ignoreFailure)[] EnvironmentFiles { get; }
    string[] PassEnvironment { get; }
    string[] UnsetEnvironment { get; }
    uint? UMask { get; }
    /// <summary>
    /// Each resource limit appears twice, as a plain member and a Soft member, both ulong?. The two
    /// are independent Nullables, so one can be known while the other is still null.
    /// </summary>
    ulong? LimitCPU { get; }
    ulong? LimitCPUSoft { get; }
    ulong? LimitFSIZE { get; }
    ulong? LimitFSIZESoft { get; }
    ulong? LimitDATA { get; }
    ulong? LimitDATASoft { get; }
    ulong? LimitSTACK { get; }
    ulong? LimitSTACKSoft { get; }
    ulong? LimitCORE { get; }
    ulong? LimitCORESoft { get; }
    ulong? LimitRSS { get; }
    ulong? LimitRSSSoft { get; }
    ulong? LimitNOFILE { get; }
    ulong? LimitNOFILESoft { get; }
    ulong? LimitAS { get; }
    ulong? LimitASSoft { get; }
    ulong? LimitNPROC { get; }
    ulong? LimitNPROCSoft { get; }
    ulong? LimitMEMLOCK { get; }
    ulong? LimitMEMLOCKSoft { get; }
    ulong? LimitLOCKS { get; }
    ulong? LimitLOCKSSoft { get; }
    ulong? LimitSIGPENDING { get; }
    ulong? LimitSIGPENDINGSoft { get; }
    ulong? LimitMSGQUEUE { get; }
    ulong? LimitMSGQUEUESoft { get; }
    ulong? LimitNICE { get; }
    ulong? LimitNICESoft { get; }
    ulong? LimitRTPRIO { get; }
    ulong? LimitRTPRIOSoft { get; }
    ulong? LimitRTTIME { get; }
    ulong? LimitRTTIMESoft { get; }
    string WorkingDirectory { get; }
    string RootDirectory { get; }
    string RootImage { get; }
    (string name, string signature)[] RootImageOptions { get; }
    byte[] RootHash { get; }
    string RootHashPath { get; }
    byte[] RootHashSignature { get; }
    string RootHashSignaturePath { get; }
    /// <summary>
    /// ExtensionImages and MountImages, declared next, nest an array of (name, signature) option
    /// tuples inside each entry, the same shape as RootImageOptions above.
    /// </summary>
    string RootVerity { get; }
    (string source, bool fsMountFlags, (string name, string signature)[] imageOptions)[] ExtensionImages { get; }
    (string source, string destination, bool fsMountFlags, (string name, string signature)[] imageOptions)[] MountImages { get; }
    int? OOMScoreAdjust { get; }
    ulong? CoredumpFilter { get; }
    int? Nice { get; }
    int? IOSchedulingClass { get; }
    int? IOSchedulingPriority { get; }
    int? CPUSchedulingPolicy { get; }
    int? CPUSchedulingPriority { get; }
    byte[] CPUAffinity { get; }
    bool? CPUAffinityFromNUMA { get; }
    int? NUMAPolicy { get; }
    byte[] NUMAMask { get; }
    ulong? TimerSlackNSec { get; }
    bool? CPUSchedulingResetOnFork { get; }
    bool? NonBlocking { get; }
    string StandardInput { get; }
    string StandardInputFileDescriptorName { get; }
    byte[] StandardInputData { get; }
    string StandardOutput { get; }
    string StandardOutputFileDescriptorName { get; }
    string StandardError { get; }
    string StandardErrorFileDescriptorName { get; }
    string TTYPath { get; }
    bool? TTYReset { get; }
    bool? TTYVHangup { get; }
    bool? TTYVTDisallocate { get; }
    int? SyslogPriority { get; }
    string SyslogIdentifier { get; }
    bool? SyslogLevelPrefix { get; }
    int? SyslogLevel { get; }
    int? SyslogFacility { get; }
    int? LogLevelMax { get; }
    ulong? LogRateLimitIntervalUSec { get; }
    uint? LogRateLimitBurst { get; }
    /// <summary>
    /// LogExtraFields is a jagged byte[][]: one byte array per field, with no split into name and
    /// value at this level.
    /// </summary>
    byte[][] LogExtraFields { get; }
    string LogNamespace { get; }
    int? SecureBits { get; }
    /// <summary>
    /// These are single ulong? values rather than lists of names.
    /// </summary>
    ulong? CapabilityBoundingSet { get; }
    ulong? AmbientCapabilities { get; }
    string User { get; }
    string Group { get; }
    bool? DynamicUser { get; }
    /// <summary>
    /// SetCredential carries inline byte[] data per id, while LoadCredential, right after it,
    /// carries a path per id instead.
    /// </summary>
    bool? RemoveIPC { get; }
    (string id, byte[] data)[] SetCredential { get; }
    (string id, string path)[] LoadCredential { get; }
    string[] SupplementaryGroups { get; }
    string PAMName { get; }
    string[] ReadWritePaths { get; }
    string[] ReadOnlyPaths { get; }
    string[] InaccessiblePaths { get; }
    string[] ExecPaths { get; }
    string[] NoExecPaths { get; }
    ulong? MountFlags { get; }
    bool? PrivateTmp { get; }
    bool? PrivateDevices { get; }
    bool? ProtectClock { get; }
    bool? ProtectKernelTunables { get; }
    bool? ProtectKernelModules { get; }
    bool? ProtectKernelLogs { get; }
    bool? ProtectControlGroups { get; }
    bool? PrivateNetwork { get; }
    bool? PrivateUsers { get; }
    bool? PrivateMounts { get; }
    bool? PrivateIPC { get; }
    string ProtectHome { get; }
    string ProtectSystem { get; }
    bool? SameProcessGroup { get; }
    string UtmpIdentifier { get; }
    /// <summary>
    /// SELinuxContext, AppArmorProfile and SmackProcessLabel, declared next, are nullable
    /// (ignoreFailure, value) pairs, so the flag and the value are either both present or both
    /// null. SystemCallFilter, SystemCallLog and RestrictAddressFamilies below follow the same
    /// pattern.
    /// </summary>
    string UtmpMode { get; }
    (bool ignoreFailure, string context)? SELinuxContext { get; }
    (bool ignoreFailure, string profile)? AppArmorProfile { get; }
    (bool ignoreFailure, string label)? SmackProcessLabel { get; }
    bool? IgnoreSIGPIPE { get; }
    bool? NoNewPrivileges { get; }
    (bool ignoreFailure, string[] list)? SystemCallFilter { get; }
    string[] SystemCallArchitectures { get; }
    int? SystemCallErrorNumber { get; }
    (bool ignoreFailure, string[] list)? SystemCallLog { get; }
    string Personality { get; }
    bool? LockPersonality { get; }
    (bool allow, string[] addressFamilies)? RestrictAddressFamilies { get; }
    string RuntimeDirectoryPreserve { get; }
    uint? RuntimeDirectoryMode { get; }
    string[] RuntimeDirectory { get; }
    uint? StateDirectoryMode { get; }
    string[] StateDirectory { get; }
    uint? CacheDirectoryMode { get; }
    string[] CacheDirectory { get; }
    uint? LogsDirectoryMode { get; }
    string[] LogsDirectory { get; }
    uint? ConfigurationDirectoryMode { get; }
    string[] ConfigurationDirectory { get; }
    ulong? TimeoutCleanUSec { get; }
    bool? MemoryDenyWriteExecute { get; }
    bool? RestrictRealtime { get; }
    bool? RestrictSUIDSGID { get; }
    /// <summary>
    /// RestrictNamespaces is a single ulong? rather than a list. BindPaths and BindReadOnlyPaths,
    /// declared next, share one four-field tuple shape, so only the member name tells a writable
    /// binding from a read-only one.
    /// </summary>
    ulong? RestrictNamespaces { get; }
    (string source, string destination, bool recursive, ulong flags)[] BindPaths { get; }
    (string source, string destination, bool recursive, ulong flags)[] BindReadOnlyPaths { get; }
    (string path, string options)[] TemporaryFileSystem { get; }
    bool? MountAPIVFS { get; }
    string KeyringMode { get; }
    string ProtectProc { get; }
    string ProcSubset { get; }
    bool? ProtectHostname { get; }
    string NetworkNamespacePath { get; }
    string IPCNamespacePath { get; }
    string KillMode { get; }
    int? KillSignal { get; }
    int? RestartKillSignal { get; }
    int? FinalKillSignal { get; }
    bool? SendSIGKILL { get; }
    bool? SendSIGHUP { get; }
    int? WatchdogSignal { get; }
    /// <summary>
    /// Returns a single bool covering every member above. As with the unit interface, a false
    /// result does not say which member is still missing.
    /// </summary>
    bool AreAllPropertiesSet();
    /// <summary>
    /// Returns the non-nullable ServiceProperties with no failure value in the signature, so check
    /// AreAllPropertiesSet first when the set may still be partial.
    /// </summary>
    ServiceProperties EnsureAllPropertiesSet();
}
