/*
 * Declares a get-only contract for the properties of one service, mapped onto plain CLR types:
 * strings, booleans, signed and unsigned integers, byte arrays, string arrays and value tuples
 * that take the place of D-Bus structures. The interface holds no state and sets no order of
 * calls. Each getter stands alone, and the implementing type decides how values are fetched or
 * cached. Structured values are named tuples, so callers read fields by name at compile time while
 * the runtime type is still a ValueTuple. Many members come in families of one shape, which keeps
 * the list regular when a member is added or changed.
 */
using System;
using Tmds.DBus.Protocol;

namespace Dratavo.Connect.Common.Dbus;

/// <summary>
/// Every member is get-only, so code that holds only this interface can read values but can never
/// assign them through it.
/// </summary>
internal interface IServiceProperties
{
    string Type { get; }
    string Restart { get; }
    string PIDFile { get; }
    string NotifyAccess { get; }
    /// <summary>
    /// The members suffixed USec are ulong, so subtracting a larger reading from a smaller one in
    /// unchecked code wraps around to a huge positive number instead of going negative.
    /// </summary>
    ulong RestartUSec { get; }
    ulong TimeoutStartUSec { get; }
    ulong TimeoutStopUSec { get; }
    ulong TimeoutAbortUSec { get; }
    string TimeoutStartFailureMode { get; }
    string TimeoutStopFailureMode { get; }
    ulong RuntimeMaxUSec { get; }
    ulong WatchdogUSec { get; }
    /// <summary>
    /// Timestamps appear as pairs, a plain member and a Monotonic-suffixed twin of the same ulong
    /// type, kept side by side as separate readings.
    /// </summary>
    ulong WatchdogTimestamp { get; }
    ulong WatchdogTimestampMonotonic { get; }
    bool RootDirectoryStartOnly { get; }
    bool RemainAfterExit { get; }
    /// <summary>
    /// The three exit-status members that follow are unnamed-shape tuples of two int arrays,
    /// cond_mask and status, with no check here that the two arrays line up.
    /// </summary>
    bool GuessMainPID { get; }
    (int[] cond_mask, int[] status) RestartPreventExitStatus { get; }
    (int[] cond_mask, int[] status) RestartForceExitStatus { get; }
    (int[] cond_mask, int[] status) SuccessExitStatus { get; }
    uint MainPID { get; }
    uint ControlPID { get; }
    string BusName { get; }
    uint FileDescriptorStoreMax { get; }
    uint NFileDescriptorStore { get; }
    string StatusText { get; }
    /// <summary>
    /// StatusErrno is a signed int, unlike the unsigned counters around it.
    /// </summary>
    int StatusErrno { get; }
    string Result { get; }
    string ReloadResult { get; }
    string CleanResult { get; }
    string USBFunctionDescriptors { get; }
    string USBFunctionStrings { get; }
    uint UID { get; }
    uint GID { get; }
    uint NRestarts { get; }
    string OOMPolicy { get; }
    ulong ExecMainStartTimestamp { get; }
    ulong ExecMainStartTimestampMonotonic { get; }
    ulong ExecMainExitTimestamp { get; }
    ulong ExecMainExitTimestampMonotonic { get; }
    uint ExecMainPID { get; }
    int ExecMainCode { get; }
    /// <summary>
    /// After this int come the Exec members, arrays of eight-field tuples where each plain name has
    /// an Ex twin that replaces bool ignore_failure with string[] flags. A tuple of eight elements
    /// is a ValueTuple whose eighth item, status, sits in the nested Rest field, so reflection and
    /// serializers see Rest.Item1 rather than status. Status itself is an unnamed (uint, int, int)
    /// read as Item1 to Item3.
    /// </summary>
    int ExecMainStatus { get; }
    (string path, string[] args, bool ignore_failure, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecCondition { get; }
    (string path, string[] args, string[] flags, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecConditionEx { get; }
    (string path, string[] args, bool ignore_failure, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStartPre { get; }
    (string path, string[] args, string[] flags, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStartPreEx { get; }
    (string path, string[] args, bool ignore_failure, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStart { get; }
    (string path, string[] args, string[] flags, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStartEx { get; }
    (string path, string[] args, bool ignore_failure, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStartPost { get; }
    (string path, string[] args, string[] flags, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStartPostEx { get; }
    (string path, string[] args, bool ignore_failure, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecReload { get; }
    (string path, string[] args, string[] flags, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecReloadEx { get; }
    (string path, string[] args, bool ignore_failure, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStop { get; }
    (string path, string[] args, string[] flags, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStopEx { get; }
    (string path, string[] args, bool ignore_failure, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStopPost { get; }
    (string path, string[] args, string[] flags, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStopPostEx { get; }
    string Slice { get; }
    string ControlGroup { get; }
    /// <summary>
    /// Resource counters from here on are raw ulong readings, passed through with no unit
    /// conversion in this contract.
    /// </summary>
    ulong MemoryCurrent { get; }
    ulong MemoryAvailable { get; }
    ulong CPUUsageNSec { get; }
    /// <summary>
    /// CPU and memory-node sets arrive as raw byte arrays that this contract does not decode;
    /// AllowedCPUs, AllowedMemoryNodes, CPUAffinity and NUMAMask share the same type.
    /// </summary>
    byte[] EffectiveCPUs { get; }
    byte[] EffectiveMemoryNodes { get; }
    ulong TasksCurrent { get; }
    ulong IPIngressBytes { get; }
    ulong IPIngressPackets { get; }
    ulong IPEgressBytes { get; }
    ulong IPEgressPackets { get; }
    ulong IOReadBytes { get; }
    ulong IOReadOperations { get; }
    ulong IOWriteBytes { get; }
    ulong IOWriteOperations { get; }
    bool Delegate { get; }
    string[] DelegateControllers { get; }
    bool CPUAccounting { get; }
    ulong CPUWeight { get; }
    ulong StartupCPUWeight { get; }
    ulong CPUShares { get; }
    ulong StartupCPUShares { get; }
    ulong CPUQuotaPerSecUSec { get; }
    ulong CPUQuotaPeriodUSec { get; }
    byte[] AllowedCPUs { get; }
    byte[] AllowedMemoryNodes { get; }
    bool IOAccounting { get; }
    ulong IOWeight { get; }
    /// <summary>
    /// The IO device lists that follow are (string, ulong) tuple arrays whose second element is
    /// named weight, bandwidth, iops or latency. Tuple names exist only at compile time, so all six
    /// have the same CLR type and the compiler will not stop one from being assigned to another.
    /// </summary>
    ulong StartupIOWeight { get; }
    (string path, ulong weight)[] IODeviceWeight { get; }
    (string path, ulong bandwidth)[] IOReadBandwidthMax { get; }
    (string path, ulong bandwidth)[] IOWriteBandwidthMax { get; }
    (string path, ulong iops)[] IOReadIOPSMax { get; }
    (string path, ulong iops)[] IOWriteIOPSMax { get; }
    (string path, ulong latency)[] IODeviceLatencyTargetUSec { get; }
    bool BlockIOAccounting { get; }
    ulong BlockIOWeight { get; }
    /// <summary>
    /// The BlockIO lists below reuse that same (string path, ulong) shape.
    /// </summary>
    ulong StartupBlockIOWeight { get; }
    (string path, ulong weight)[] BlockIODeviceWeight { get; }
    (string path, ulong bandwidth)[] BlockIOReadBandwidth { get; }
    (string path, ulong bandwidth)[] BlockIOWriteBandwidth { get; }
    bool MemoryAccounting { get; }
    ulong DefaultMemoryLow { get; }
    ulong DefaultMemoryMin { get; }
    ulong MemoryMin { get; }
    ulong MemoryLow { get; }
    ulong MemoryHigh { get; }
    ulong MemoryMax { get; }
    ulong MemorySwapMax { get; }
    ulong MemoryLimit { get; }
    /// <summary>
    /// DeviceAllow, next, pairs each path with a string named rwm rather than a number.
    /// </summary>
    string DevicePolicy { get; }
    (string path, string rwm)[] DeviceAllow { get; }
    bool TasksAccounting { get; }
    ulong TasksMax { get; }
    /// <summary>
    /// IPAddressAllow and IPAddressDeny hold an int family, the prefix as raw bytes and a separate
    /// uint prefixlen, so the byte count and the stated length are two independent values.
    /// </summary>
    bool IPAccounting { get; }
    (int family, byte[] prefix, uint prefixlen)[] IPAddressAllow { get; }
    (int family, byte[] prefix, uint prefixlen)[] IPAddressDeny { get; }
    string[] IPIngressFilterPath { get; }
    string[] IPEgressFilterPath { get; }
    string[] DisableControllers { get; }
    string ManagedOOMSwap { get; }
    string ManagedOOMMemoryPressure { get; }
    uint ManagedOOMMemoryPressureLimit { get; }
    /// <summary>
    /// In the SocketBind tuples below, port_min and port_max are ushort, so each bound lies in 0 to
    /// 65535.
    /// </summary>
    string ManagedOOMPreference { get; }
    (string type, string path)[] BPFProgram { get; }
    (int ip_protocol, int nr_ports, ushort port_min, ushort port_max)[] SocketBindAllow { get; }
    (int ip_protocol, int nr_ports, ushort port_min, ushort port_max)[] SocketBindDeny { get; }
    /// <summary>
    /// EnvironmentFiles, next, pairs each path with a bool named graceful.
    /// </summary>
    string[] Environment { get; }
    (string path, bool graceful)[] EnvironmentFiles { get; }
    string[] PassEnvironment { get; }
    string[] UnsetEnvironment { get; }
    uint UMask { get; }
    /// <summary>
    /// Each Limit member is followed by a Soft-suffixed twin of the same ulong type, and
    /// ManagerProperty repeats the same list with a Default prefix, so the two files stay parallel.
    /// </summary>
    ulong LimitCPU { get; }
    ulong LimitCPUSoft { get; }
    ulong LimitFSIZE { get; }
    ulong LimitFSIZESoft { get; }
    ulong LimitDATA { get; }
    ulong LimitDATASoft { get; }
    ulong LimitSTACK { get; }
    ulong LimitSTACKSoft { get; }
    ulong LimitCORE { get; }
    ulong LimitCORESoft { get; }
    ulong LimitRSS { get; }
    ulong LimitRSSSoft { get; }
    ulong LimitNOFILE { get; }
    ulong LimitNOFILESoft { get; }
    ulong LimitAS { get; }
    ulong LimitASSoft { get; }
    ulong LimitNPROC { get; }
    ulong LimitNPROCSoft { get; }
    ulong LimitMEMLOCK { get; }
    ulong LimitMEMLOCKSoft { get; }
    ulong LimitLOCKS { get; }
    ulong LimitLOCKSSoft { get; }
    ulong LimitSIGPENDING { get; }
    ulong LimitSIGPENDINGSoft { get; }
    ulong LimitMSGQUEUE { get; }
    ulong LimitMSGQUEUESoft { get; }
    ulong LimitNICE { get; }
    ulong LimitNICESoft { get; }
    ulong LimitRTPRIO { get; }
    ulong LimitRTPRIOSoft { get; }
    ulong LimitRTTIME { get; }
    ulong LimitRTTIMESoft { get; }
    string WorkingDirectory { get; }
    string RootDirectory { get; }
    /// <summary>
    /// RootImageOptions, below, is an array of (partition_designator, options) string pairs. The
    /// same shape is nested inside each element of ExtensionImages and MountImages.
    /// </summary>
    string RootImage { get; }
    (string partition_designator, string options)[] RootImageOptions { get; }
    /// <summary>
    /// RootHash and RootHashSignature are raw bytes, each next to a string Path member.
    /// </summary>
    byte[] RootHash { get; }
    string RootHashPath { get; }
    byte[] RootHashSignature { get; }
    string RootHashSignaturePath { get; }
    /// <summary>
    /// ExtensionImages and MountImages nest a tuple array inside each tuple, so reading one option
    /// means indexing the outer array and then the inner mount_options array.
    /// </summary>
    string RootVerity { get; }
    (string path, bool ignore_enoent, (string partition_designator, string options)[] mount_options)[] ExtensionImages { get; }
    (string source, string destination, bool ignore_enoent, (string partition_designator, string options)[] mount_options)[] MountImages { get; }
    /// <summary>
    /// OOMScoreAdjust and Nice are signed ints, so negative values are representable.
    /// </summary>
    int OOMScoreAdjust { get; }
    ulong CoredumpFilter { get; }
    int Nice { get; }
    int IOSchedulingClass { get; }
    int IOSchedulingPriority { get; }
    int CPUSchedulingPolicy { get; }
    int CPUSchedulingPriority { get; }
    byte[] CPUAffinity { get; }
    bool CPUAffinityFromNUMA { get; }
    int NUMAPolicy { get; }
    byte[] NUMAMask { get; }
    ulong TimerSlackNSec { get; }
    bool CPUSchedulingResetOnFork { get; }
    bool NonBlocking { get; }
    string StandardInput { get; }
    string StandardInputFileDescriptorName { get; }
    /// <summary>
    /// StandardInputData carries raw bytes, unlike the string-typed StandardOutput and
    /// StandardError settings.
    /// </summary>
    byte[] StandardInputData { get; }
    string StandardOutput { get; }
    string StandardOutputFileDescriptorName { get; }
    string StandardError { get; }
    string StandardErrorFileDescriptorName { get; }
    string TTYPath { get; }
    bool TTYReset { get; }
    bool TTYVHangup { get; }
    bool TTYVTDisallocate { get; }
    int SyslogPriority { get; }
    string SyslogIdentifier { get; }
    bool SyslogLevelPrefix { get; }
    int SyslogLevel { get; }
    int SyslogFacility { get; }
    int LogLevelMax { get; }
    ulong LogRateLimitIntervalUSec { get; }
    uint LogRateLimitBurst { get; }
    /// <summary>
    /// LogExtraFields is a jagged array: each entry is its own byte array of any length.
    /// </summary>
    byte[][] LogExtraFields { get; }
    string LogNamespace { get; }
    int SecureBits { get; }
    ulong CapabilityBoundingSet { get; }
    ulong AmbientCapabilities { get; }
    string User { get; }
    string Group { get; }
    bool DynamicUser { get; }
    /// <summary>
    /// SetCredential, below, keeps the credential payload as bytes next to a string id, while
    /// LoadCredential holds two path strings.
    /// </summary>
    bool RemoveIPC { get; }
    (string id, byte[] data)[] SetCredential { get; }
    (string relative_path, string absolute_path)[] LoadCredential { get; }
    string[] SupplementaryGroups { get; }
    string PAMName { get; }
    string[] ReadWritePaths { get; }
    string[] ReadOnlyPaths { get; }
    string[] InaccessiblePaths { get; }
    string[] ExecPaths { get; }
    string[] NoExecPaths { get; }
    ulong MountFlags { get; }
    bool PrivateTmp { get; }
    bool PrivateDevices { get; }
    bool ProtectClock { get; }
    bool ProtectKernelTunables { get; }
    bool ProtectKernelModules { get; }
    bool ProtectKernelLogs { get; }
    bool ProtectControlGroups { get; }
    bool PrivateNetwork { get; }
    bool PrivateUsers { get; }
    bool PrivateMounts { get; }
    bool PrivateIPC { get; }
    string ProtectHome { get; }
    string ProtectSystem { get; }
    bool SameProcessGroup { get; }
    string UtmpIdentifier { get; }
    /// <summary>
    /// The next three members are unnamed (bool, string) tuples, read as Item1 and Item2.
    /// </summary>
    string UtmpMode { get; }
    (bool, string) SELinuxContext { get; }
    (bool, string) AppArmorProfile { get; }
    (bool, string) SmackProcessLabel { get; }
    bool IgnoreSIGPIPE { get; }
    /// <summary>
    /// SystemCallFilter, next, is an unnamed (bool, string[]) tuple, as are SystemCallLog and
    /// RestrictAddressFamilies.
    /// </summary>
    bool NoNewPrivileges { get; }
    (bool, string[]) SystemCallFilter { get; }
    string[] SystemCallArchitectures { get; }
    int SystemCallErrorNumber { get; }
    (bool, string[]) SystemCallLog { get; }
    string Personality { get; }
    bool LockPersonality { get; }
    (bool, string[]) RestrictAddressFamilies { get; }
    string RuntimeDirectoryPreserve { get; }
    /// <summary>
    /// Each Directory string array is paired with a Mode member of type uint.
    /// </summary>
    uint RuntimeDirectoryMode { get; }
    string[] RuntimeDirectory { get; }
    uint StateDirectoryMode { get; }
    string[] StateDirectory { get; }
    uint CacheDirectoryMode { get; }
    string[] CacheDirectory { get; }
    uint LogsDirectoryMode { get; }
    string[] LogsDirectory { get; }
    uint ConfigurationDirectoryMode { get; }
    string[] ConfigurationDirectory { get; }
    ulong TimeoutCleanUSec { get; }
    bool MemoryDenyWriteExecute { get; }
    bool RestrictRealtime { get; }
    bool RestrictSUIDSGID { get; }
    /// <summary>
    /// BindPaths and BindReadOnlyPaths, below, share one four-field shape, ending in a bool
    /// recursive_read_only and a ulong flags.
    /// </summary>
    ulong RestrictNamespaces { get; }
    (string source_path, string destination_path, bool recursive_read_only, ulong flags)[] BindPaths { get; }
    (string source_path, string destination_path, bool recursive_read_only, ulong flags)[] BindReadOnlyPaths { get; }
    (string path, string options)[] TemporaryFileSystem { get; }
    bool MountAPIVFS { get; }
    string KeyringMode { get; }
    string ProtectProc { get; }
    string ProcSubset { get; }
    bool ProtectHostname { get; }
    string NetworkNamespacePath { get; }
    string IPCNamespacePath { get; }
    /// <summary>
    /// The kill and watchdog signal members are plain ints, with the KillMode setting kept as a
    /// string.
    /// </summary>
    string KillMode { get; }
    int KillSignal { get; }
    int RestartKillSignal { get; }
    int FinalKillSignal { get; }
    bool SendSIGKILL { get; }
    bool SendSIGHUP { get; }
    int WatchdogSignal { get; }
}
