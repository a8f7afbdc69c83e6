using System;

namespace Dratavo.Connect.Common.Dbus;

/// <summary>
/// The members of ServiceProperties that none of its other pieces holds:
/// written in the pieces' own pattern from IServiceProperties, INullableServiceProperties and
/// IChangedServiceProperties, so that every property ReadFrom assigns has its field, its checked
/// getter, its nullable view and its changed flag.
/// </summary>
internal sealed partial class ServiceProperties
{
    // Fields of the properties that ServiceProperties.cs does not declare.

    public required (string path, string[] args, string[] flags, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStartPostEx { get { EnsureSet(ServiceProperty.ExecStartPostEx); return _execStartPostEx; } set { _execStartPostEx = value; __set[FlagIndex(ServiceProperty.ExecStartPostEx)] |= FlagMask(ServiceProperty.ExecStartPostEx); } }
    /// <summary>
    /// Every setter in this file works in one order: store the field, then OR the property's mask
    /// into its element of __set. The OR keeps the bits of other properties that share that
    /// element. If an element holds 0b0101 and the mask is 0b0010, the element becomes 0b0111; a
    /// plain assignment would leave 0b0010 and lose two properties. The setter only adds the bit
    /// and never clears it, so a second assignment replaces the value and the property stays set. A
    /// null assigned to a reference-typed property still marks it set.
    /// </summary>
    public required (string path, string[] args, bool ignore_failure, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecReload { get { EnsureSet(ServiceProperty.ExecReload); return _execReload; } set { _execReload = value; __set[FlagIndex(ServiceProperty.ExecReload)] |= FlagMask(ServiceProperty.ExecReload); } }
    /// <summary>
    /// The Ex entries carry a string[] in third place where ExecReload carries a bool, so the two
    /// arrays are not interchangeable even though the other elements line up. The view of this
    /// property also reads its elements by position.
    /// </summary>
    public required (string path, string[] args, string[] flags, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecReloadEx { get { EnsureSet(ServiceProperty.ExecReloadEx); return _execReloadEx; } set { _execReloadEx = value; __set[FlagIndex(ServiceProperty.ExecReloadEx)] |= FlagMask(ServiceProperty.ExecReloadEx); } }
    /// <summary>
    /// Element names are not part of a tuple type. The nullable view hands out this same array
    /// under its own element names, and the two sets of names match by position, not by spelling.
    /// The inner (uint, int, int) has no names here and gets names only through the view.
    /// </summary>
    public required (string path, string[] args, bool ignore_failure, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStop { get { EnsureSet(ServiceProperty.ExecStop); return _execStop; } set { _execStop = value; __set[FlagIndex(ServiceProperty.ExecStop)] |= FlagMask(ServiceProperty.ExecStop); } }
    public required (string path, string[] args, string[] flags, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStopEx { get { EnsureSet(ServiceProperty.ExecStopEx); return _execStopEx; } set { _execStopEx = value; __set[FlagIndex(ServiceProperty.ExecStopEx)] |= FlagMask(ServiceProperty.ExecStopEx); } }
    public required (string path, string[] args, bool ignore_failure, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStopPost { get { EnsureSet(ServiceProperty.ExecStopPost); return _execStopPost; } set { _execStopPost = value; __set[FlagIndex(ServiceProperty.ExecStopPost)] |= FlagMask(ServiceProperty.ExecStopPost); } }
    public required (string path, string[] args, string[] flags, ulong start_time, ulong stop_time, ulong pid, ulong code, (uint, int, int) status)[] ExecStopPostEx { get { EnsureSet(ServiceProperty.ExecStopPostEx); return _execStopPostEx; } set { _execStopPostEx = value; __set[FlagIndex(ServiceProperty.ExecStopPostEx)] |= FlagMask(ServiceProperty.ExecStopPostEx); } }
    /// <summary>
    /// Only the flag records whether a value was set. An assigned string is returned as it is, and
    /// the getter adds no check on its content.
    /// </summary>
    public required string Slice { get { EnsureSet(ServiceProperty.Slice); return _slice; } set { _slice = value; __set[FlagIndex(ServiceProperty.Slice)] |= FlagMask(ServiceProperty.Slice); } }
    public required string ControlGroup { get { EnsureSet(ServiceProperty.ControlGroup); return _controlGroup; } set { _controlGroup = value; __set[FlagIndex(ServiceProperty.ControlGroup)] |= FlagMask(ServiceProperty.ControlGroup); } }
    /// <summary>
    /// The counters from here through IOWriteOperations are plain ulong fields. An unset one still
    /// holds 0 in the field, which only the nullable view hides behind null.
    /// </summary>
    public required ulong MemoryCurrent { get { EnsureSet(ServiceProperty.MemoryCurrent); return _memoryCurrent; } set { _memoryCurrent = value; __set[FlagIndex(ServiceProperty.MemoryCurrent)] |= FlagMask(ServiceProperty.MemoryCurrent); } }
    public required ulong MemoryAvailable { get { EnsureSet(ServiceProperty.MemoryAvailable); return _memoryAvailable; } set { _memoryAvailable = value; __set[FlagIndex(ServiceProperty.MemoryAvailable)] |= FlagMask(ServiceProperty.MemoryAvailable); } }
    /// <summary>
    /// A ulong counter. Zero that was set and zero from an unset field read the same through the
    /// plain getter once EnsureSet returns.
    /// </summary>
    public required ulong CPUUsageNSec { get { EnsureSet(ServiceProperty.CPUUsageNSec); return _cPUUsageNSec; } set { _cPUUsageNSec = value; __set[FlagIndex(ServiceProperty.CPUUsageNSec)] |= FlagMask(ServiceProperty.CPUUsageNSec); } }
    /// <summary>
    /// The getter returns the stored array itself, not a copy. A caller that writes into it changes
    /// what this object holds, and that write does not touch the flag. The same applies to every
    /// array-typed property and view in this file.
    /// </summary>
    public required byte[] EffectiveCPUs { get { EnsureSet(ServiceProperty.EffectiveCPUs); return _effectiveCPUs; } set { _effectiveCPUs = value; __set[FlagIndex(ServiceProperty.EffectiveCPUs)] |= FlagMask(ServiceProperty.EffectiveCPUs); } }
    public required byte[] EffectiveMemoryNodes { get { EnsureSet(ServiceProperty.EffectiveMemoryNodes); return _effectiveMemoryNodes; } set { _effectiveMemoryNodes = value; __set[FlagIndex(ServiceProperty.EffectiveMemoryNodes)] |= FlagMask(ServiceProperty.EffectiveMemoryNodes); } }
    /// <summary>
    /// TasksCurrent and TasksMax have separate flags. A reader comparing them has to test both for
    /// a value.
    /// </summary>
    public required ulong TasksCurrent { get { EnsureSet(ServiceProperty.TasksCurrent); return _tasksCurrent; } set { _tasksCurrent = value; __set[FlagIndex(ServiceProperty.TasksCurrent)] |= FlagMask(ServiceProperty.TasksCurrent); } }
    public required ulong IPIngressBytes { get { EnsureSet(ServiceProperty.IPIngressBytes); return _iPIngressBytes; } set { _iPIngressBytes = value; __set[FlagIndex(ServiceProperty.IPIngressBytes)] |= FlagMask(ServiceProperty.IPIngressBytes); } }
    public required ulong IPIngressPackets { get { EnsureSet(ServiceProperty.IPIngressPackets); return _iPIngressPackets; } set { _iPIngressPackets = value; __set[FlagIndex(ServiceProperty.IPIngressPackets)] |= FlagMask(ServiceProperty.IPIngressPackets); } }
    public required ulong IPEgressBytes { get { EnsureSet(ServiceProperty.IPEgressBytes); return _iPEgressBytes; } set { _iPEgressBytes = value; __set[FlagIndex(ServiceProperty.IPEgressBytes)] |= FlagMask(ServiceProperty.IPEgressBytes); } }
    public required ulong IPEgressPackets { get { EnsureSet(ServiceProperty.IPEgressPackets); return _iPEgressPackets; } set { _iPEgressPackets = value; __set[FlagIndex(ServiceProperty.IPEgressPackets)] |= FlagMask(ServiceProperty.IPEgressPackets); } }
    public required ulong IOReadBytes { get { EnsureSet(ServiceProperty.IOReadBytes); return _iOReadBytes; } set { _iOReadBytes = value; __set[FlagIndex(ServiceProperty.IOReadBytes)] |= FlagMask(ServiceProperty.IOReadBytes); } }
    public required ulong IOReadOperations { get { EnsureSet(ServiceProperty.IOReadOperations); return _iOReadOperations; } set { _iOReadOperations = value; __set[FlagIndex(ServiceProperty.IOReadOperations)] |= FlagMask(ServiceProperty.IOReadOperations); } }
    public required ulong IOWriteBytes { get { EnsureSet(ServiceProperty.IOWriteBytes); return _iOWriteBytes; } set { _iOWriteBytes = value; __set[FlagIndex(ServiceProperty.IOWriteBytes)] |= FlagMask(ServiceProperty.IOWriteBytes); } }
    public required ulong IOWriteOperations { get { EnsureSet(ServiceProperty.IOWriteOperations); return _iOWriteOperations; } set { _iOWriteOperations = value; __set[FlagIndex(ServiceProperty.IOWriteOperations)] |= FlagMask(ServiceProperty.IOWriteOperations); } }
    /// <summary>
    /// The boolean properties start as false in their fields. The flag, not the value, records
    /// whether false was actually set.
    /// </summary>
    public required bool Delegate { get { EnsureSet(ServiceProperty.Delegate); return _delegate; } set { _delegate = value; __set[FlagIndex(ServiceProperty.Delegate)] |= FlagMask(ServiceProperty.Delegate); } }
    /// <summary>
    /// The list is stored as passed. It is not checked against Delegate, so either property can be
    /// set without the other.
    /// </summary>
    public required string[] DelegateControllers { get { EnsureSet(ServiceProperty.DelegateControllers); return _delegateControllers; } set { _delegateControllers = value; __set[FlagIndex(ServiceProperty.DelegateControllers)] |= FlagMask(ServiceProperty.DelegateControllers); } }
    public required bool CPUAccounting { get { EnsureSet(ServiceProperty.CPUAccounting); return _cPUAccounting; } set { _cPUAccounting = value; __set[FlagIndex(ServiceProperty.CPUAccounting)] |= FlagMask(ServiceProperty.CPUAccounting); } }
    /// <summary>
    /// The weight and its Startup counterpart are flagged apart, like the resource limits.
    /// </summary>
    public required ulong CPUWeight { get { EnsureSet(ServiceProperty.CPUWeight); return _cPUWeight; } set { _cPUWeight = value; __set[FlagIndex(ServiceProperty.CPUWeight)] |= FlagMask(ServiceProperty.CPUWeight); } }
    public required ulong StartupCPUWeight { get { EnsureSet(ServiceProperty.StartupCPUWeight); return _startupCPUWeight; } set { _startupCPUWeight = value; __set[FlagIndex(ServiceProperty.StartupCPUWeight)] |= FlagMask(ServiceProperty.StartupCPUWeight); } }
    public required ulong CPUShares { get { EnsureSet(ServiceProperty.CPUShares); return _cPUShares; } set { _cPUShares = value; __set[FlagIndex(ServiceProperty.CPUShares)] |= FlagMask(ServiceProperty.CPUShares); } }
    public required ulong StartupCPUShares { get { EnsureSet(ServiceProperty.StartupCPUShares); return _startupCPUShares; } set { _startupCPUShares = value; __set[FlagIndex(ServiceProperty.StartupCPUShares)] |= FlagMask(ServiceProperty.StartupCPUShares); } }
    /// <summary>
    /// CPUQuotaPerSecUSec and CPUQuotaPeriodUSec are independent fields. Nothing here derives one
    /// from the other.
    /// </summary>
    public required ulong CPUQuotaPerSecUSec { get { EnsureSet(ServiceProperty.CPUQuotaPerSecUSec); return _cPUQuotaPerSecUSec; } set { _cPUQuotaPerSecUSec = value; __set[FlagIndex(ServiceProperty.CPUQuotaPerSecUSec)] |= FlagMask(ServiceProperty.CPUQuotaPerSecUSec); } }
    public required ulong CPUQuotaPeriodUSec { get { EnsureSet(ServiceProperty.CPUQuotaPeriodUSec); return _cPUQuotaPeriodUSec; } set { _cPUQuotaPeriodUSec = value; __set[FlagIndex(ServiceProperty.CPUQuotaPeriodUSec)] |= FlagMask(ServiceProperty.CPUQuotaPeriodUSec); } }
    public required byte[] AllowedCPUs { get { EnsureSet(ServiceProperty.AllowedCPUs); return _allowedCPUs; } set { _allowedCPUs = value; __set[FlagIndex(ServiceProperty.AllowedCPUs)] |= FlagMask(ServiceProperty.AllowedCPUs); } }
    public required byte[] AllowedMemoryNodes { get { EnsureSet(ServiceProperty.AllowedMemoryNodes); return _allowedMemoryNodes; } set { _allowedMemoryNodes = value; __set[FlagIndex(ServiceProperty.AllowedMemoryNodes)] |= FlagMask(ServiceProperty.AllowedMemoryNodes); } }
    public required bool IOAccounting { get { EnsureSet(ServiceProperty.IOAccounting); return _iOAccounting; } set { _iOAccounting = value; __set[FlagIndex(ServiceProperty.IOAccounting)] |= FlagMask(ServiceProperty.IOAccounting); } }
    public required ulong IOWeight { get { EnsureSet(ServiceProperty.IOWeight); return _iOWeight; } set { _iOWeight = value; __set[FlagIndex(ServiceProperty.IOWeight)] |= FlagMask(ServiceProperty.IOWeight); } }
    public required ulong StartupIOWeight { get { EnsureSet(ServiceProperty.StartupIOWeight); return _startupIOWeight; } set { _startupIOWeight = value; __set[FlagIndex(ServiceProperty.StartupIOWeight)] |= FlagMask(ServiceProperty.StartupIOWeight); } }
    /// <summary>
    /// Each entry pairs a path with a ulong. Duplicate paths are kept as given, because the setter
    /// stores the array without looking into it.
    /// </summary>
    public required (string path, ulong weight)[] IODeviceWeight { get { EnsureSet(ServiceProperty.IODeviceWeight); return _iODeviceWeight; } set { _iODeviceWeight = value; __set[FlagIndex(ServiceProperty.IODeviceWeight)] |= FlagMask(ServiceProperty.IODeviceWeight); } }
    public required (string path, ulong bandwidth)[] IOReadBandwidthMax { get { EnsureSet(ServiceProperty.IOReadBandwidthMax); return _iOReadBandwidthMax; } set { _iOReadBandwidthMax = value; __set[FlagIndex(ServiceProperty.IOReadBandwidthMax)] |= FlagMask(ServiceProperty.IOReadBandwidthMax); } }
    public required (string path, ulong bandwidth)[] IOWriteBandwidthMax { get { EnsureSet(ServiceProperty.IOWriteBandwidthMax); return _iOWriteBandwidthMax; } set { _iOWriteBandwidthMax = value; __set[FlagIndex(ServiceProperty.IOWriteBandwidthMax)] |= FlagMask(ServiceProperty.IOWriteBandwidthMax); } }
    public required (string path, ulong iops)[] IOReadIOPSMax { get { EnsureSet(ServiceProperty.IOReadIOPSMax); return _iOReadIOPSMax; } set { _iOReadIOPSMax = value; __set[FlagIndex(ServiceProperty.IOReadIOPSMax)] |= FlagMask(ServiceProperty.IOReadIOPSMax); } }
    public required (string path, ulong iops)[] IOWriteIOPSMax { get { EnsureSet(ServiceProperty.IOWriteIOPSMax); return _iOWriteIOPSMax; } set { _iOWriteIOPSMax = value; __set[FlagIndex(ServiceProperty.IOWriteIOPSMax)] |= FlagMask(ServiceProperty.IOWriteIOPSMax); } }
    /// <summary>
    /// Through the nullable view the second element is read by position, just like the other
    /// path-and-number tuples.
    /// </summary>
    public required (string path, ulong latency)[] IODeviceLatencyTargetUSec { get { EnsureSet(ServiceProperty.IODeviceLatencyTargetUSec); return _iODeviceLatencyTargetUSec; } set { _iODeviceLatencyTargetUSec = value; __set[FlagIndex(ServiceProperty.IODeviceLatencyTargetUSec)] |= FlagMask(ServiceProperty.IODeviceLatencyTargetUSec); } }
    public required bool BlockIOAccounting { get { EnsureSet(ServiceProperty.BlockIOAccounting); return _blockIOAccounting; } set { _blockIOAccounting = value; __set[FlagIndex(ServiceProperty.BlockIOAccounting)] |= FlagMask(ServiceProperty.BlockIOAccounting); } }
    public required ulong BlockIOWeight { get { EnsureSet(ServiceProperty.BlockIOWeight); return _blockIOWeight; } set { _blockIOWeight = value; __set[FlagIndex(ServiceProperty.BlockIOWeight)] |= FlagMask(ServiceProperty.BlockIOWeight); } }
    public required ulong StartupBlockIOWeight { get { EnsureSet(ServiceProperty.StartupBlockIOWeight); return _startupBlockIOWeight; } set { _startupBlockIOWeight = value; __set[FlagIndex(ServiceProperty.StartupBlockIOWeight)] |= FlagMask(ServiceProperty.StartupBlockIOWeight); } }
    public required (string path, ulong weight)[] BlockIODeviceWeight { get { EnsureSet(ServiceProperty.BlockIODeviceWeight); return _blockIODeviceWeight; } set { _blockIODeviceWeight = value; __set[FlagIndex(ServiceProperty.BlockIODeviceWeight)] |= FlagMask(ServiceProperty.BlockIODeviceWeight); } }
    public required (string path, ulong bandwidth)[] BlockIOReadBandwidth { get { EnsureSet(ServiceProperty.BlockIOReadBandwidth); return _blockIOReadBandwidth; } set { _blockIOReadBandwidth = value; __set[FlagIndex(ServiceProperty.BlockIOReadBandwidth)] |= FlagMask(ServiceProperty.BlockIOReadBandwidth); } }
    public required (string path, ulong bandwidth)[] BlockIOWriteBandwidth { get { EnsureSet(ServiceProperty.BlockIOWriteBandwidth); return _blockIOWriteBandwidth; } set { _blockIOWriteBandwidth = value; __set[FlagIndex(ServiceProperty.BlockIOWriteBandwidth)] |= FlagMask(ServiceProperty.BlockIOWriteBandwidth); } }
    /// <summary>
    /// MemoryAccounting and the memory limits below are flagged apart. A limit can be present while
    /// the accounting switch is not.
    /// </summary>
    public required bool MemoryAccounting { get { EnsureSet(ServiceProperty.MemoryAccounting); return _memoryAccounting; } set { _memoryAccounting = value; __set[FlagIndex(ServiceProperty.MemoryAccounting)] |= FlagMask(ServiceProperty.MemoryAccounting); } }
    public required ulong DefaultMemoryLow { get { EnsureSet(ServiceProperty.DefaultMemoryLow); return _defaultMemoryLow; } set { _defaultMemoryLow = value; __set[FlagIndex(ServiceProperty.DefaultMemoryLow)] |= FlagMask(ServiceProperty.DefaultMemoryLow); } }
    public required ulong DefaultMemoryMin { get { EnsureSet(ServiceProperty.DefaultMemoryMin); return _defaultMemoryMin; } set { _defaultMemoryMin = value; __set[FlagIndex(ServiceProperty.DefaultMemoryMin)] |= FlagMask(ServiceProperty.DefaultMemoryMin); } }
    public required ulong MemoryMin { get { EnsureSet(ServiceProperty.MemoryMin); return _memoryMin; } set { _memoryMin = value; __set[FlagIndex(ServiceProperty.MemoryMin)] |= FlagMask(ServiceProperty.MemoryMin); } }
    public required ulong MemoryLow { get { EnsureSet(ServiceProperty.MemoryLow); return _memoryLow; } set { _memoryLow = value; __set[FlagIndex(ServiceProperty.MemoryLow)] |= FlagMask(ServiceProperty.MemoryLow); } }
    public required ulong MemoryHigh { get { EnsureSet(ServiceProperty.MemoryHigh); return _memoryHigh; } set { _memoryHigh = value; __set[FlagIndex(ServiceProperty.MemoryHigh)] |= FlagMask(ServiceProperty.MemoryHigh); } }
    public required ulong MemoryMax { get { EnsureSet(ServiceProperty.MemoryMax); return _memoryMax; } set { _memoryMax = value; __set[FlagIndex(ServiceProperty.MemoryMax)] |= FlagMask(ServiceProperty.MemoryMax); } }
    public required ulong MemorySwapMax { get { EnsureSet(ServiceProperty.MemorySwapMax); return _memorySwapMax; } set { _memorySwapMax = value; __set[FlagIndex(ServiceProperty.MemorySwapMax)] |= FlagMask(ServiceProperty.MemorySwapMax); } }
    public required ulong MemoryLimit { get { EnsureSet(ServiceProperty.MemoryLimit); return _memoryLimit; } set { _memoryLimit = value; __set[FlagIndex(ServiceProperty.MemoryLimit)] |= FlagMask(ServiceProperty.MemoryLimit); } }
    public required string DevicePolicy { get { EnsureSet(ServiceProperty.DevicePolicy); return _devicePolicy; } set { _devicePolicy = value; __set[FlagIndex(ServiceProperty.DevicePolicy)] |= FlagMask(ServiceProperty.DevicePolicy); } }
    /// <summary>
    /// The array is stored as passed. Its entries are not parsed, deduplicated or sorted on
    /// assignment.
    /// </summary>
    public required (string path, string rwm)[] DeviceAllow { get { EnsureSet(ServiceProperty.DeviceAllow); return _deviceAllow; } set { _deviceAllow = value; __set[FlagIndex(ServiceProperty.DeviceAllow)] |= FlagMask(ServiceProperty.DeviceAllow); } }
    public required bool TasksAccounting { get { EnsureSet(ServiceProperty.TasksAccounting); return _tasksAccounting; } set { _tasksAccounting = value; __set[FlagIndex(ServiceProperty.TasksAccounting)] |= FlagMask(ServiceProperty.TasksAccounting); } }
    public required ulong TasksMax { get { EnsureSet(ServiceProperty.TasksMax); return _tasksMax; } set { _tasksMax = value; __set[FlagIndex(ServiceProperty.TasksMax)] |= FlagMask(ServiceProperty.TasksMax); } }
    public required bool IPAccounting { get { EnsureSet(ServiceProperty.IPAccounting); return _iPAccounting; } set { _iPAccounting = value; __set[FlagIndex(ServiceProperty.IPAccounting)] |= FlagMask(ServiceProperty.IPAccounting); } }
    /// <summary>
    /// The prefix is a byte[] inside each tuple. Its length and prefixlen are stored independently,
    /// and nothing here checks that they agree.
    /// </summary>
    public required (int family, byte[] prefix, uint prefixlen)[] IPAddressAllow { get { EnsureSet(ServiceProperty.IPAddressAllow); return _iPAddressAllow; } set { _iPAddressAllow = value; __set[FlagIndex(ServiceProperty.IPAddressAllow)] |= FlagMask(ServiceProperty.IPAddressAllow); } }
    public required (int family, byte[] prefix, uint prefixlen)[] IPAddressDeny { get { EnsureSet(ServiceProperty.IPAddressDeny); return _iPAddressDeny; } set { _iPAddressDeny = value; __set[FlagIndex(ServiceProperty.IPAddressDeny)] |= FlagMask(ServiceProperty.IPAddressDeny); } }
    public required string[] IPIngressFilterPath { get { EnsureSet(ServiceProperty.IPIngressFilterPath); return _iPIngressFilterPath; } set { _iPIngressFilterPath = value; __set[FlagIndex(ServiceProperty.IPIngressFilterPath)] |= FlagMask(ServiceProperty.IPIngressFilterPath); } }
    public required string[] IPEgressFilterPath { get { EnsureSet(ServiceProperty.IPEgressFilterPath); return _iPEgressFilterPath; } set { _iPEgressFilterPath = value; __set[FlagIndex(ServiceProperty.IPEgressFilterPath)] |= FlagMask(ServiceProperty.IPEgressFilterPath); } }
    public required string[] DisableControllers { get { EnsureSet(ServiceProperty.DisableControllers); return _disableControllers; } set { _disableControllers = value; __set[FlagIndex(ServiceProperty.DisableControllers)] |= FlagMask(ServiceProperty.DisableControllers); } }
    public required string ManagedOOMSwap { get { EnsureSet(ServiceProperty.ManagedOOMSwap); return _managedOOMSwap; } set { _managedOOMSwap = value; __set[FlagIndex(ServiceProperty.ManagedOOMSwap)] |= FlagMask(ServiceProperty.ManagedOOMSwap); } }
    public required string ManagedOOMMemoryPressure { get { EnsureSet(ServiceProperty.ManagedOOMMemoryPressure); return _managedOOMMemoryPressure; } set { _managedOOMMemoryPressure = value; __set[FlagIndex(ServiceProperty.ManagedOOMMemoryPressure)] |= FlagMask(ServiceProperty.ManagedOOMMemoryPressure); } }
    /// <summary>
    /// ManagedOOMMemoryPressureLimit is a uint, unlike the string properties around it.
    /// </summary>
    public required uint ManagedOOMMemoryPressureLimit { get { EnsureSet(ServiceProperty.ManagedOOMMemoryPressureLimit); return _managedOOMMemoryPressureLimit; } set { _managedOOMMemoryPressureLimit = value; __set[FlagIndex(ServiceProperty.ManagedOOMMemoryPressureLimit)] |= FlagMask(ServiceProperty.ManagedOOMMemoryPressureLimit); } }
    public required string ManagedOOMPreference { get { EnsureSet(ServiceProperty.ManagedOOMPreference); return _managedOOMPreference; } set { _managedOOMPreference = value; __set[FlagIndex(ServiceProperty.ManagedOOMPreference)] |= FlagMask(ServiceProperty.ManagedOOMPreference); } }
    public required (string type, string path)[] BPFProgram { get { EnsureSet(ServiceProperty.BPFProgram); return _bPFProgram; } set { _bPFProgram = value; __set[FlagIndex(ServiceProperty.BPFProgram)] |= FlagMask(ServiceProperty.BPFProgram); } }
    /// <summary>
    /// Two ushort port bounds sit next to two ints. The setter stores each entry without comparing
    /// port_min with port_max.
    /// </summary>
    public required (int ip_protocol, int nr_ports, ushort port_min, ushort port_max)[] SocketBindAllow { get { EnsureSet(ServiceProperty.SocketBindAllow); return _socketBindAllow; } set { _socketBindAllow = value; __set[FlagIndex(ServiceProperty.SocketBindAllow)] |= FlagMask(ServiceProperty.SocketBindAllow); } }
    public required (int ip_protocol, int nr_ports, ushort port_min, ushort port_max)[] SocketBindDeny { get { EnsureSet(ServiceProperty.SocketBindDeny); return _socketBindDeny; } set { _socketBindDeny = value; __set[FlagIndex(ServiceProperty.SocketBindDeny)] |= FlagMask(ServiceProperty.SocketBindDeny); } }
    public required string[] Environment { get { EnsureSet(ServiceProperty.Environment); return _environment; } set { _environment = value; __set[FlagIndex(ServiceProperty.Environment)] |= FlagMask(ServiceProperty.Environment); } }
    /// <summary>
    /// A one-flag-per-path list. An empty array marks the property set and is returned empty, not
    /// null.
    /// </summary>
    public required (string path, bool graceful)[] EnvironmentFiles { get { EnsureSet(ServiceProperty.EnvironmentFiles); return _environmentFiles; } set { _environmentFiles = value; __set[FlagIndex(ServiceProperty.EnvironmentFiles)] |= FlagMask(ServiceProperty.EnvironmentFiles); } }
    public required string[] PassEnvironment { get { EnsureSet(ServiceProperty.PassEnvironment); return _passEnvironment; } set { _passEnvironment = value; __set[FlagIndex(ServiceProperty.PassEnvironment)] |= FlagMask(ServiceProperty.PassEnvironment); } }
    public required string[] UnsetEnvironment { get { EnsureSet(ServiceProperty.UnsetEnvironment); return _unsetEnvironment; } set { _unsetEnvironment = value; __set[FlagIndex(ServiceProperty.UnsetEnvironment)] |= FlagMask(ServiceProperty.UnsetEnvironment); } }
    /// <summary>
    /// UMask is a uint bit mask. A stored 0 is a set value and is kept apart from an unset one by
    /// the flag, not by the number.
    /// </summary>
    public required uint UMask { get { EnsureSet(ServiceProperty.UMask); return _uMask; } set { _uMask = value; __set[FlagIndex(ServiceProperty.UMask)] |= FlagMask(ServiceProperty.UMask); } }
    /// <summary>
    /// Each limit and its Soft counterpart have separate flags. Setting LimitCPU leaves
    /// LimitCPUSoft unset, and a reader must test each one on its own.
    /// </summary>
    public required ulong LimitCPU { get { EnsureSet(ServiceProperty.LimitCPU); return _limitCPU; } set { _limitCPU = value; __set[FlagIndex(ServiceProperty.LimitCPU)] |= FlagMask(ServiceProperty.LimitCPU); } }
    /// <summary>
    /// The Soft value is stored and flagged apart from LimitCPU. Nothing here compares the two or
    /// keeps one at or below the other.
    /// </summary>
    public required ulong LimitCPUSoft { get { EnsureSet(ServiceProperty.LimitCPUSoft); return _limitCPUSoft; } set { _limitCPUSoft = value; __set[FlagIndex(ServiceProperty.LimitCPUSoft)] |= FlagMask(ServiceProperty.LimitCPUSoft); } }
    public required ulong LimitFSIZE { get { EnsureSet(ServiceProperty.LimitFSIZE); return _limitFSIZE; } set { _limitFSIZE = value; __set[FlagIndex(ServiceProperty.LimitFSIZE)] |= FlagMask(ServiceProperty.LimitFSIZE); } }
    public required ulong LimitFSIZESoft { get { EnsureSet(ServiceProperty.LimitFSIZESoft); return _limitFSIZESoft; } set { _limitFSIZESoft = value; __set[FlagIndex(ServiceProperty.LimitFSIZESoft)] |= FlagMask(ServiceProperty.LimitFSIZESoft); } }
    public required ulong LimitDATA { get { EnsureSet(ServiceProperty.LimitDATA); return _limitDATA; } set { _limitDATA = value; __set[FlagIndex(ServiceProperty.LimitDATA)] |= FlagMask(ServiceProperty.LimitDATA); } }
    public required ulong LimitDATASoft { get { EnsureSet(ServiceProperty.LimitDATASoft); return _limitDATASoft; } set { _limitDATASoft = value; __set[FlagIndex(ServiceProperty.LimitDATASoft)] |= FlagMask(ServiceProperty.LimitDATASoft); } }
    public required ulong LimitSTACK { get { EnsureSet(ServiceProperty.LimitSTACK); return _limitSTACK; } set { _limitSTACK = value; __set[FlagIndex(ServiceProperty.LimitSTACK)] |= FlagMask(ServiceProperty.LimitSTACK); } }
    public required ulong LimitSTACKSoft { get { EnsureSet(ServiceProperty.LimitSTACKSoft); return _limitSTACKSoft; } set { _limitSTACKSoft = value; __set[FlagIndex(ServiceProperty.LimitSTACKSoft)] |= FlagMask(ServiceProperty.LimitSTACKSoft); } }
    public required ulong LimitCORE { get { EnsureSet(ServiceProperty.LimitCORE); return _limitCORE; } set { _limitCORE = value; __set[FlagIndex(ServiceProperty.LimitCORE)] |= FlagMask(ServiceProperty.LimitCORE); } }
    public required ulong LimitCORESoft { get { EnsureSet(ServiceProperty.LimitCORESoft); return _limitCORESoft; } set { _limitCORESoft = value; __set[FlagIndex(ServiceProperty.LimitCORESoft)] |= FlagMask(ServiceProperty.LimitCORESoft); } }
    public required ulong LimitRSS { get { EnsureSet(ServiceProperty.LimitRSS); return _limitRSS; } set { _limitRSS = value; __set[FlagIndex(ServiceProperty.LimitRSS)] |= FlagMask(ServiceProperty.LimitRSS); } }
    public required ulong LimitRSSSoft { get { EnsureSet(ServiceProperty.LimitRSSSoft); return _limitRSSSoft; } set { _limitRSSSoft = value; __set[FlagIndex(ServiceProperty.LimitRSSSoft)] |= FlagMask(ServiceProperty.LimitRSSSoft); } }
    public required ulong LimitNOFILE { get { EnsureSet(ServiceProperty.LimitNOFILE); return _limitNOFILE; } set { _limitNOFILE = value; __set[FlagIndex(ServiceProperty.LimitNOFILE)] |= FlagMask(ServiceProperty.LimitNOFILE); } }
    public required ulong LimitNOFILESoft { get { EnsureSet(ServiceProperty.LimitNOFILESoft); return _limitNOFILESoft; } set { _limitNOFILESoft = value; __set[FlagIndex(ServiceProperty.LimitNOFILESoft)] |= FlagMask(ServiceProperty.LimitNOFILESoft); } }
    public required ulong LimitAS { get { EnsureSet(ServiceProperty.LimitAS); return _limitAS; } set { _limitAS = value; __set[FlagIndex(ServiceProperty.LimitAS)] |= FlagMask(ServiceProperty.LimitAS); } }
    public required ulong LimitASSoft { get { EnsureSet(ServiceProperty.LimitASSoft); return _limitASSoft; } set { _limitASSoft = value; __set[FlagIndex(ServiceProperty.LimitASSoft)] |= FlagMask(ServiceProperty.LimitASSoft); } }
    public required ulong LimitNPROC { get { EnsureSet(ServiceProperty.LimitNPROC); return _limitNPROC; } set { _limitNPROC = value; __set[FlagIndex(ServiceProperty.LimitNPROC)] |= FlagMask(ServiceProperty.LimitNPROC); } }
    public required ulong LimitNPROCSoft { get { EnsureSet(ServiceProperty.LimitNPROCSoft); return _limitNPROCSoft; } set { _limitNPROCSoft = value; __set[FlagIndex(ServiceProperty.LimitNPROCSoft)] |= FlagMask(ServiceProperty.LimitNPROCSoft); } }
    public required ulong LimitMEMLOCK { get { EnsureSet(ServiceProperty.LimitMEMLOCK); return _limitMEMLOCK; } set { _limitMEMLOCK = value; __set[FlagIndex(ServiceProperty.LimitMEMLOCK)] |= FlagMask(ServiceProperty.LimitMEMLOCK); } }
    public required ulong LimitMEMLOCKSoft { get { EnsureSet(ServiceProperty.LimitMEMLOCKSoft); return _limitMEMLOCKSoft; } set { _limitMEMLOCKSoft = value; __set[FlagIndex(ServiceProperty.LimitMEMLOCKSoft)] |= FlagMask(ServiceProperty.LimitMEMLOCKSoft); } }
    public required ulong LimitLOCKS { get { EnsureSet(ServiceProperty.LimitLOCKS); return _limitLOCKS; } set { _limitLOCKS = value; __set[FlagIndex(ServiceProperty.LimitLOCKS)] |= FlagMask(ServiceProperty.LimitLOCKS); } }
    public required ulong LimitLOCKSSoft { get { EnsureSet(ServiceProperty.LimitLOCKSSoft); return _limitLOCKSSoft; } set { _limitLOCKSSoft = value; __set[FlagIndex(ServiceProperty.LimitLOCKSSoft)] |= FlagMask(ServiceProperty.LimitLOCKSSoft); } }
    public required ulong LimitSIGPENDING { get { EnsureSet(ServiceProperty.LimitSIGPENDING); return _limitSIGPENDING; } set { _limitSIGPENDING = value; __set[FlagIndex(ServiceProperty.LimitSIGPENDING)] |= FlagMask(ServiceProperty.LimitSIGPENDING); } }
    public required ulong LimitSIGPENDINGSoft { get { EnsureSet(ServiceProperty.LimitSIGPENDINGSoft); return _limitSIGPENDINGSoft; } set { _limitSIGPENDINGSoft = value; __set[FlagIndex(ServiceProperty.LimitSIGPENDINGSoft)] |= FlagMask(ServiceProperty.LimitSIGPENDINGSoft); } }
    public required ulong LimitMSGQUEUE { get { EnsureSet(ServiceProperty.LimitMSGQUEUE); return _limitMSGQUEUE; } set { _limitMSGQUEUE = value; __set[FlagIndex(ServiceProperty.LimitMSGQUEUE)] |= FlagMask(ServiceProperty.LimitMSGQUEUE); } }
    public required ulong LimitMSGQUEUESoft { get { EnsureSet(ServiceProperty.LimitMSGQUEUESoft); return _limitMSGQUEUESoft; } set { _limitMSGQUEUESoft = value; __set[FlagIndex(ServiceProperty.LimitMSGQUEUESoft)] |= FlagMask(ServiceProperty.LimitMSGQUEUESoft); } }
    public required ulong LimitNICE { get { EnsureSet(ServiceProperty.LimitNICE); return _limitNICE; } set { _limitNICE = value; __set[FlagIndex(ServiceProperty.LimitNICE)] |= FlagMask(ServiceProperty.LimitNICE); } }
    public required ulong LimitNICESoft { get { EnsureSet(ServiceProperty.LimitNICESoft); return _limitNICESoft; } set { _limitNICESoft = value; __set[FlagIndex(ServiceProperty.LimitNICESoft)] |= FlagMask(ServiceProperty.LimitNICESoft); } }
    public required ulong LimitRTPRIO { get { EnsureSet(ServiceProperty.LimitRTPRIO); return _limitRTPRIO; } set { _limitRTPRIO = value; __set[FlagIndex(ServiceProperty.LimitRTPRIO)] |= FlagMask(ServiceProperty.LimitRTPRIO); } }
    public required ulong LimitRTPRIOSoft { get { EnsureSet(ServiceProperty.LimitRTPRIOSoft); return _limitRTPRIOSoft; } set { _limitRTPRIOSoft = value; __set[FlagIndex(ServiceProperty.LimitRTPRIOSoft)] |= FlagMask(ServiceProperty.LimitRTPRIOSoft); } }
    public required ulong LimitRTTIME { get { EnsureSet(ServiceProperty.LimitRTTIME); return _limitRTTIME; } set { _limitRTTIME = value; __set[FlagIndex(ServiceProperty.LimitRTTIME)] |= FlagMask(ServiceProperty.LimitRTTIME); } }
    public required ulong LimitRTTIMESoft { get { EnsureSet(ServiceProperty.LimitRTTIMESoft); return _limitRTTIMESoft; } set { _limitRTTIMESoft = value; __set[FlagIndex(ServiceProperty.LimitRTTIMESoft)] |= FlagMask(ServiceProperty.LimitRTTIMESoft); } }
    public required string WorkingDirectory { get { EnsureSet(ServiceProperty.WorkingDirectory); return _workingDirectory; } set { _workingDirectory = value; __set[FlagIndex(ServiceProperty.WorkingDirectory)] |= FlagMask(ServiceProperty.WorkingDirectory); } }
    public required string RootDirectory { get { EnsureSet(ServiceProperty.RootDirectory); return _rootDirectory; } set { _rootDirectory = value; __set[FlagIndex(ServiceProperty.RootDirectory)] |= FlagMask(ServiceProperty.RootDirectory); } }
    public required string RootImage { get { EnsureSet(ServiceProperty.RootImage); return _rootImage; } set { _rootImage = value; __set[FlagIndex(ServiceProperty.RootImage)] |= FlagMask(ServiceProperty.RootImage); } }
    /// <summary>
    /// The nullable view reads the same pairs by position, so its first element is
    /// partition_designator and its second is options.
    /// </summary>
    public required (string partition_designator, string options)[] RootImageOptions { get { EnsureSet(ServiceProperty.RootImageOptions); return _rootImageOptions; } set { _rootImageOptions = value; __set[FlagIndex(ServiceProperty.RootImageOptions)] |= FlagMask(ServiceProperty.RootImageOptions); } }
    public required byte[] RootHash { get { EnsureSet(ServiceProperty.RootHash); return _rootHash; } set { _rootHash = value; __set[FlagIndex(ServiceProperty.RootHash)] |= FlagMask(ServiceProperty.RootHash); } }
    public required string RootHashPath { get { EnsureSet(ServiceProperty.RootHashPath); return _rootHashPath; } set { _rootHashPath = value; __set[FlagIndex(ServiceProperty.RootHashPath)] |= FlagMask(ServiceProperty.RootHashPath); } }
    public required byte[] RootHashSignature { get { EnsureSet(ServiceProperty.RootHashSignature); return _rootHashSignature; } set { _rootHashSignature = value; __set[FlagIndex(ServiceProperty.RootHashSignature)] |= FlagMask(ServiceProperty.RootHashSignature); } }
    public required string RootHashSignaturePath { get { EnsureSet(ServiceProperty.RootHashSignaturePath); return _rootHashSignaturePath; } set { _rootHashSignaturePath = value; __set[FlagIndex(ServiceProperty.RootHashSignaturePath)] |= FlagMask(ServiceProperty.RootHashSignaturePath); } }
    public required string RootVerity { get { EnsureSet(ServiceProperty.RootVerity); return _rootVerity; } set { _rootVerity = value; __set[FlagIndex(ServiceProperty.RootVerity)] |= FlagMask(ServiceProperty.RootVerity); } }
    /// <summary>
    /// Each entry holds a nested array of (partition_designator, options) pairs. The setter marks
    /// only the outer property as set, and an entry whose inner array is empty or null does not
    /// change that flag.
    /// </summary>
    public required (string path, bool ignore_enoent, (string partition_designator, string options)[] mount_options)[] ExtensionImages { get { EnsureSet(ServiceProperty.ExtensionImages); return _extensionImages; } set { _extensionImages = value; __set[FlagIndex(ServiceProperty.ExtensionImages)] |= FlagMask(ServiceProperty.ExtensionImages); } }
    /// <summary>
    /// Like ExtensionImages but with a destination in second place. Any code that turns one shape
    /// into the other has to shift the later elements by one.
    /// </summary>
    public required (string source, string destination, bool ignore_enoent, (string partition_designator, string options)[] mount_options)[] MountImages { get { EnsureSet(ServiceProperty.MountImages); return _mountImages; } set { _mountImages = value; __set[FlagIndex(ServiceProperty.MountImages)] |= FlagMask(ServiceProperty.MountImages); } }
    /// <summary>
    /// The field is a signed int, so negative values are stored as given. The nullable view keeps
    /// them as well, since only an unset property maps to null.
    /// </summary>
    public required int OOMScoreAdjust { get { EnsureSet(ServiceProperty.OOMScoreAdjust); return _oOMScoreAdjust; } set { _oOMScoreAdjust = value; __set[FlagIndex(ServiceProperty.OOMScoreAdjust)] |= FlagMask(ServiceProperty.OOMScoreAdjust); } }
    public required ulong CoredumpFilter { get { EnsureSet(ServiceProperty.CoredumpFilter); return _coredumpFilter; } set { _coredumpFilter = value; __set[FlagIndex(ServiceProperty.CoredumpFilter)] |= FlagMask(ServiceProperty.CoredumpFilter); } }
    /// <summary>
    /// Like OOMScoreAdjust, this signed int keeps its sign through both getters. Zero is a real
    /// value once set.
    /// </summary>
    public required int Nice { get { EnsureSet(ServiceProperty.Nice); return _nice; } set { _nice = value; __set[FlagIndex(ServiceProperty.Nice)] |= FlagMask(ServiceProperty.Nice); } }
    public required int IOSchedulingClass { get { EnsureSet(ServiceProperty.IOSchedulingClass); return _iOSchedulingClass; } set { _iOSchedulingClass = value; __set[FlagIndex(ServiceProperty.IOSchedulingClass)] |= FlagMask(ServiceProperty.IOSchedulingClass); } }
    public required int IOSchedulingPriority { get { EnsureSet(ServiceProperty.IOSchedulingPriority); return _iOSchedulingPriority; } set { _iOSchedulingPriority = value; __set[FlagIndex(ServiceProperty.IOSchedulingPriority)] |= FlagMask(ServiceProperty.IOSchedulingPriority); } }
    public required int CPUSchedulingPolicy { get { EnsureSet(ServiceProperty.CPUSchedulingPolicy); return _cPUSchedulingPolicy; } set { _cPUSchedulingPolicy = value; __set[FlagIndex(ServiceProperty.CPUSchedulingPolicy)] |= FlagMask(ServiceProperty.CPUSchedulingPolicy); } }
    public required int CPUSchedulingPriority { get { EnsureSet(ServiceProperty.CPUSchedulingPriority); return _cPUSchedulingPriority; } set { _cPUSchedulingPriority = value; __set[FlagIndex(ServiceProperty.CPUSchedulingPriority)] |= FlagMask(ServiceProperty.CPUSchedulingPriority); } }
    /// <summary>
    /// CPUAffinity is a byte[] shared with callers. CPUAffinityFromNUMA on the next line has its
    /// own flag and does not change it.
    /// </summary>
    public required byte[] CPUAffinity { get { EnsureSet(ServiceProperty.CPUAffinity); return _cPUAffinity; } set { _cPUAffinity = value; __set[FlagIndex(ServiceProperty.CPUAffinity)] |= FlagMask(ServiceProperty.CPUAffinity); } }
    public required bool CPUAffinityFromNUMA { get { EnsureSet(ServiceProperty.CPUAffinityFromNUMA); return _cPUAffinityFromNUMA; } set { _cPUAffinityFromNUMA = value; __set[FlagIndex(ServiceProperty.CPUAffinityFromNUMA)] |= FlagMask(ServiceProperty.CPUAffinityFromNUMA); } }
    public required int NUMAPolicy { get { EnsureSet(ServiceProperty.NUMAPolicy); return _nUMAPolicy; } set { _nUMAPolicy = value; __set[FlagIndex(ServiceProperty.NUMAPolicy)] |= FlagMask(ServiceProperty.NUMAPolicy); } }
    public required byte[] NUMAMask { get { EnsureSet(ServiceProperty.NUMAMask); return _nUMAMask; } set { _nUMAMask = value; __set[FlagIndex(ServiceProperty.NUMAMask)] |= FlagMask(ServiceProperty.NUMAMask); } }
    /// <summary>
    /// A plain ulong stored as given. Zero is distinct from unset only through the flag.
    /// </summary>
    public required ulong TimerSlackNSec { get { EnsureSet(ServiceProperty.TimerSlackNSec); return _timerSlackNSec; } set { _timerSlackNSec = value; __set[FlagIndex(ServiceProperty.TimerSlackNSec)] |= FlagMask(ServiceProperty.TimerSlackNSec); } }
    public required bool CPUSchedulingResetOnFork { get { EnsureSet(ServiceProperty.CPUSchedulingResetOnFork); return _cPUSchedulingResetOnFork; } set { _cPUSchedulingResetOnFork = value; __set[FlagIndex(ServiceProperty.CPUSchedulingResetOnFork)] |= FlagMask(ServiceProperty.CPUSchedulingResetOnFork); } }
    public required bool NonBlocking { get { EnsureSet(ServiceProperty.NonBlocking); return _nonBlocking; } set { _nonBlocking = value; __set[FlagIndex(ServiceProperty.NonBlocking)] |= FlagMask(ServiceProperty.NonBlocking); } }
    public required string StandardInput { get { EnsureSet(ServiceProperty.StandardInput); return _standardInput; } set { _standardInput = value; __set[FlagIndex(ServiceProperty.StandardInput)] |= FlagMask(ServiceProperty.StandardInput); } }
    public required string StandardInputFileDescriptorName { get { EnsureSet(ServiceProperty.StandardInputFileDescriptorName); return _standardInputFileDescriptorName; } set { _standardInputFileDescriptorName = value; __set[FlagIndex(ServiceProperty.StandardInputFileDescriptorName)] |= FlagMask(ServiceProperty.StandardInputFileDescriptorName); } }
    /// <summary>
    /// StandardInputData is a byte[] returned without a copy. StandardInput has its own flag, so
    /// either can be set without the other.
    /// </summary>
    public required byte[] StandardInputData { get { EnsureSet(ServiceProperty.StandardInputData); return _standardInputData; } set { _standardInputData = value; __set[FlagIndex(ServiceProperty.StandardInputData)] |= FlagMask(ServiceProperty.StandardInputData); } }
    public required string StandardOutput { get { EnsureSet(ServiceProperty.StandardOutput); return _standardOutput; } set { _standardOutput = value; __set[FlagIndex(ServiceProperty.StandardOutput)] |= FlagMask(ServiceProperty.StandardOutput); } }
    public required string StandardOutputFileDescriptorName { get { EnsureSet(ServiceProperty.StandardOutputFileDescriptorName); return _standardOutputFileDescriptorName; } set { _standardOutputFileDescriptorName = value; __set[FlagIndex(ServiceProperty.StandardOutputFileDescriptorName)] |= FlagMask(ServiceProperty.StandardOutputFileDescriptorName); } }
    public required string StandardError { get { EnsureSet(ServiceProperty.StandardError); return _standardError; } set { _standardError = value; __set[FlagIndex(ServiceProperty.StandardError)] |= FlagMask(ServiceProperty.StandardError); } }
    public required string StandardErrorFileDescriptorName { get { EnsureSet(ServiceProperty.StandardErrorFileDescriptorName); return _standardErrorFileDescriptorName; } set { _standardErrorFileDescriptorName = value; __set[FlagIndex(ServiceProperty.StandardErrorFileDescriptorName)] |= FlagMask(ServiceProperty.StandardErrorFileDescriptorName); } }
    public required string TTYPath { get { EnsureSet(ServiceProperty.TTYPath); return _tTYPath; } set { _tTYPath = value; __set[FlagIndex(ServiceProperty.TTYPath)] |= FlagMask(ServiceProperty.TTYPath); } }
    /// <summary>
    /// The three TTY switches are separate bools with separate flags. An unset one reads as null
    /// only through the nullable view.
    /// </summary>
    public required bool TTYReset { get { EnsureSet(ServiceProperty.TTYReset); return _tTYReset; } set { _tTYReset = value; __set[FlagIndex(ServiceProperty.TTYReset)] |= FlagMask(ServiceProperty.TTYReset); } }
    public required bool TTYVHangup { get { EnsureSet(ServiceProperty.TTYVHangup); return _tTYVHangup; } set { _tTYVHangup = value; __set[FlagIndex(ServiceProperty.TTYVHangup)] |= FlagMask(ServiceProperty.TTYVHangup); } }
    public required bool TTYVTDisallocate { get { EnsureSet(ServiceProperty.TTYVTDisallocate); return _tTYVTDisallocate; } set { _tTYVTDisallocate = value; __set[FlagIndex(ServiceProperty.TTYVTDisallocate)] |= FlagMask(ServiceProperty.TTYVTDisallocate); } }
    /// <summary>
    /// SyslogPriority, SyslogLevel and SyslogFacility are separate ints with separate flags.
    /// Setting one never fills in the others.
    /// </summary>
    public required int SyslogPriority { get { EnsureSet(ServiceProperty.SyslogPriority); return _syslogPriority; } set { _syslogPriority = value; __set[FlagIndex(ServiceProperty.SyslogPriority)] |= FlagMask(ServiceProperty.SyslogPriority); } }
    public required string SyslogIdentifier { get { EnsureSet(ServiceProperty.SyslogIdentifier); return _syslogIdentifier; } set { _syslogIdentifier = value; __set[FlagIndex(ServiceProperty.SyslogIdentifier)] |= FlagMask(ServiceProperty.SyslogIdentifier); } }
    public required bool SyslogLevelPrefix { get { EnsureSet(ServiceProperty.SyslogLevelPrefix); return _syslogLevelPrefix; } set { _syslogLevelPrefix = value; __set[FlagIndex(ServiceProperty.SyslogLevelPrefix)] |= FlagMask(ServiceProperty.SyslogLevelPrefix); } }
    public required int SyslogLevel { get { EnsureSet(ServiceProperty.SyslogLevel); return _syslogLevel; } set { _syslogLevel = value; __set[FlagIndex(ServiceProperty.SyslogLevel)] |= FlagMask(ServiceProperty.SyslogLevel); } }
    public required int SyslogFacility { get { EnsureSet(ServiceProperty.SyslogFacility); return _syslogFacility; } set { _syslogFacility = value; __set[FlagIndex(ServiceProperty.SyslogFacility)] |= FlagMask(ServiceProperty.SyslogFacility); } }
    public required int LogLevelMax { get { EnsureSet(ServiceProperty.LogLevelMax); return _logLevelMax; } set { _logLevelMax = value; __set[FlagIndex(ServiceProperty.LogLevelMax)] |= FlagMask(ServiceProperty.LogLevelMax); } }
    public required ulong LogRateLimitIntervalUSec { get { EnsureSet(ServiceProperty.LogRateLimitIntervalUSec); return _logRateLimitIntervalUSec; } set { _logRateLimitIntervalUSec = value; __set[FlagIndex(ServiceProperty.LogRateLimitIntervalUSec)] |= FlagMask(ServiceProperty.LogRateLimitIntervalUSec); } }
    /// <summary>
    /// A uint burst count stored as given. No range check applies on assignment, so zero and
    /// uint.MaxValue are both kept.
    /// </summary>
    public required uint LogRateLimitBurst { get { EnsureSet(ServiceProperty.LogRateLimitBurst); return _logRateLimitBurst; } set { _logRateLimitBurst = value; __set[FlagIndex(ServiceProperty.LogRateLimitBurst)] |= FlagMask(ServiceProperty.LogRateLimitBurst); } }
    /// <summary>
    /// Both the outer array and every inner byte[] are shared with callers, so a write at either
    /// level changes the stored value. An empty outer array is a set value, and the nullable view
    /// returns it as empty, not null.
    /// </summary>
    public required byte[][] LogExtraFields { get { EnsureSet(ServiceProperty.LogExtraFields); return _logExtraFields; } set { _logExtraFields = value; __set[FlagIndex(ServiceProperty.LogExtraFields)] |= FlagMask(ServiceProperty.LogExtraFields); } }
    public required string LogNamespace { get { EnsureSet(ServiceProperty.LogNamespace); return _logNamespace; } set { _logNamespace = value; __set[FlagIndex(ServiceProperty.LogNamespace)] |= FlagMask(ServiceProperty.LogNamespace); } }
    public required int SecureBits { get { EnsureSet(ServiceProperty.SecureBits); return _secureBits; } set { _secureBits = value; __set[FlagIndex(ServiceProperty.SecureBits)] |= FlagMask(ServiceProperty.SecureBits); } }
    /// <summary>
    /// The capability sets are ulong bit masks. Setting one does not set the other, even though
    /// they are often read together.
    /// </summary>
    public required ulong CapabilityBoundingSet { get { EnsureSet(ServiceProperty.CapabilityBoundingSet); return _capabilityBoundingSet; } set { _capabilityBoundingSet = value; __set[FlagIndex(ServiceProperty.CapabilityBoundingSet)] |= FlagMask(ServiceProperty.CapabilityBoundingSet); } }
    public required ulong AmbientCapabilities { get { EnsureSet(ServiceProperty.AmbientCapabilities); return _ambientCapabilities; } set { _ambientCapabilities = value; __set[FlagIndex(ServiceProperty.AmbientCapabilities)] |= FlagMask(ServiceProperty.AmbientCapabilities); } }
    /// <summary>
    /// User and Group are stored as separate strings, and each is flagged on its own.
    /// </summary>
    public required string User { get { EnsureSet(ServiceProperty.User); return _user; } set { _user = value; __set[FlagIndex(ServiceProperty.User)] |= FlagMask(ServiceProperty.User); } }
    public required string Group { get { EnsureSet(ServiceProperty.Group); return _group; } set { _group = value; __set[FlagIndex(ServiceProperty.Group)] |= FlagMask(ServiceProperty.Group); } }
    public required bool DynamicUser { get { EnsureSet(ServiceProperty.DynamicUser); return _dynamicUser; } set { _dynamicUser = value; __set[FlagIndex(ServiceProperty.DynamicUser)] |= FlagMask(ServiceProperty.DynamicUser); } }
    public required bool RemoveIPC { get { EnsureSet(ServiceProperty.RemoveIPC); return _removeIPC; } set { _removeIPC = value; __set[FlagIndex(ServiceProperty.RemoveIPC)] |= FlagMask(ServiceProperty.RemoveIPC); } }
    /// <summary>
    /// Each tuple carries its own byte[]. Copying the outer array still leaves those byte arrays
    /// shared between the copy and this object.
    /// </summary>
    public required (string id, byte[] data)[] SetCredential { get { EnsureSet(ServiceProperty.SetCredential); return _setCredential; } set { _setCredential = value; __set[FlagIndex(ServiceProperty.SetCredential)] |= FlagMask(ServiceProperty.SetCredential); } }
    /// <summary>
    /// This is a tuple of two strings. The nullable view reads it by position as well.
    /// </summary>
    public required (string relative_path, string absolute_path)[] LoadCredential { get { EnsureSet(ServiceProperty.LoadCredential); return _loadCredential; } set { _loadCredential = value; __set[FlagIndex(ServiceProperty.LoadCredential)] |= FlagMask(ServiceProperty.LoadCredential); } }
    public required string[] SupplementaryGroups { get { EnsureSet(ServiceProperty.SupplementaryGroups); return _supplementaryGroups; } set { _supplementaryGroups = value; __set[FlagIndex(ServiceProperty.SupplementaryGroups)] |= FlagMask(ServiceProperty.SupplementaryGroups); } }
    public required string PAMName { get { EnsureSet(ServiceProperty.PAMName); return _pAMName; } set { _pAMName = value; __set[FlagIndex(ServiceProperty.PAMName)] |= FlagMask(ServiceProperty.PAMName); } }
    /// <summary>
    /// The path lists from here to NoExecPaths are stored as passed. An entry may appear in more
    /// than one list, since no setter looks at the others.
    /// </summary>
    public required string[] ReadWritePaths { get { EnsureSet(ServiceProperty.ReadWritePaths); return _readWritePaths; } set { _readWritePaths = value; __set[FlagIndex(ServiceProperty.ReadWritePaths)] |= FlagMask(ServiceProperty.ReadWritePaths); } }
    public required string[] ReadOnlyPaths { get { EnsureSet(ServiceProperty.ReadOnlyPaths); return _readOnlyPaths; } set { _readOnlyPaths = value; __set[FlagIndex(ServiceProperty.ReadOnlyPaths)] |= FlagMask(ServiceProperty.ReadOnlyPaths); } }
    public required string[] InaccessiblePaths { get { EnsureSet(ServiceProperty.InaccessiblePaths); return _inaccessiblePaths; } set { _inaccessiblePaths = value; __set[FlagIndex(ServiceProperty.InaccessiblePaths)] |= FlagMask(ServiceProperty.InaccessiblePaths); } }
    public required string[] ExecPaths { get { EnsureSet(ServiceProperty.ExecPaths); return _execPaths; } set { _execPaths = value; __set[FlagIndex(ServiceProperty.ExecPaths)] |= FlagMask(ServiceProperty.ExecPaths); } }
    public required string[] NoExecPaths { get { EnsureSet(ServiceProperty.NoExecPaths); return _noExecPaths; } set { _noExecPaths = value; __set[FlagIndex(ServiceProperty.NoExecPaths)] |= FlagMask(ServiceProperty.NoExecPaths); } }
    /// <summary>
    /// MountFlags is stored as a raw ulong and is not split into bits here.
    /// </summary>
    public required ulong MountFlags { get { EnsureSet(ServiceProperty.MountFlags); return _mountFlags; } set { _mountFlags = value; __set[FlagIndex(ServiceProperty.MountFlags)] |= FlagMask(ServiceProperty.MountFlags); } }
    public required bool PrivateTmp { get { EnsureSet(ServiceProperty.PrivateTmp); return _privateTmp; } set { _privateTmp = value; __set[FlagIndex(ServiceProperty.PrivateTmp)] |= FlagMask(ServiceProperty.PrivateTmp); } }
    public required bool PrivateDevices { get { EnsureSet(ServiceProperty.PrivateDevices); return _privateDevices; } set { _privateDevices = value; __set[FlagIndex(ServiceProperty.PrivateDevices)] |= FlagMask(ServiceProperty.PrivateDevices); } }
    public required bool ProtectClock { get { EnsureSet(ServiceProperty.ProtectClock); return _protectClock; } set { _protectClock = value; __set[FlagIndex(ServiceProperty.ProtectClock)] |= FlagMask(ServiceProperty.ProtectClock); } }
    public required bool ProtectKernelTunables { get { EnsureSet(ServiceProperty.ProtectKernelTunables); return _protectKernelTunables; } set { _protectKernelTunables = value; __set[FlagIndex(ServiceProperty.ProtectKernelTunables)] |= FlagMask(ServiceProperty.ProtectKernelTunables); } }
    public required bool ProtectKernelModules { get { EnsureSet(ServiceProperty.ProtectKernelModules); return _protectKernelModules; } set { _protectKernelModules = value; __set[FlagIndex(ServiceProperty.ProtectKernelModules)] |= FlagMask(ServiceProperty.ProtectKernelModules); } }
    public required bool ProtectKernelLogs { get { EnsureSet(ServiceProperty.ProtectKernelLogs); return _protectKernelLogs; } set { _protectKernelLogs = value; __set[FlagIndex(ServiceProperty.ProtectKernelLogs)] |= FlagMask(ServiceProperty.ProtectKernelLogs); } }
    public required bool ProtectControlGroups { get { EnsureSet(ServiceProperty.ProtectControlGroups); return _protectControlGroups; } set { _protectControlGroups = value; __set[FlagIndex(ServiceProperty.ProtectControlGroups)] |= FlagMask(ServiceProperty.ProtectControlGroups); } }
    public required bool PrivateNetwork { get { EnsureSet(ServiceProperty.PrivateNetwork); return _privateNetwork; } set { _privateNetwork = value; __set[FlagIndex(ServiceProperty.PrivateNetwork)] |= FlagMask(ServiceProperty.PrivateNetwork); } }

    (string path, string[] arguments, bool ignoreFailure, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] INullableServiceProperties.ExecReload => IsSet(ServiceProperty.ExecReload) ? _execReload : null;
    (string path, string[] arguments, string[] environment, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] INullableServiceProperties.ExecReloadEx => IsSet(ServiceProperty.ExecReloadEx) ? _execReloadEx : null;
    (string path, string[] arguments, bool ignoreFailure, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] INullableServiceProperties.ExecStop => IsSet(ServiceProperty.ExecStop) ? _execStop : null;
    (string path, string[] arguments, string[] environment, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] INullableServiceProperties.ExecStopEx => IsSet(ServiceProperty.ExecStopEx) ? _execStopEx : null;
    (string path, string[] arguments, bool ignoreFailure, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] INullableServiceProperties.ExecStopPost => IsSet(ServiceProperty.ExecStopPost) ? _execStopPost : null;
    (string path, string[] arguments, string[] environment, ulong startTimestamp, ulong startTimestampMonotonic, ulong exitTimestamp, ulong exitTimestampMonotonic, (uint pid, int code, int status) status)[] INullableServiceProperties.ExecStopPostEx => IsSet(ServiceProperty.ExecStopPostEx) ? _execStopPostEx : null;
    /// <summary>
    /// The nullable view reads the field only when IsSet is true and does not call EnsureSet. A
    /// reference-typed property that was assigned null therefore looks the same here as one never
    /// assigned; only IsSet tells the two apart.
    /// </summary>
    string INullableServiceProperties.Slice => IsSet(ServiceProperty.Slice) ? _slice : null;
    string INullableServiceProperties.ControlGroup => IsSet(ServiceProperty.ControlGroup) ? _controlGroup : null;
    /// <summary>
    /// For value types the view turns "not set" into null, which keeps a stored zero apart from an
    /// absent one. A MemoryCurrent that was set to 0 comes back as 0, and one that was never set
    /// comes back as null. The conditional is target-typed to ulong?, so the field's default is
    /// never returned for an unset property.
    /// </summary>
    ulong? INullableServiceProperties.MemoryCurrent => IsSet(ServiceProperty.MemoryCurrent) ? _memoryCurrent : null;
    ulong? INullableServiceProperties.MemoryAvailable => IsSet(ServiceProperty.MemoryAvailable) ? _memoryAvailable : null;
    ulong? INullableServiceProperties.CPUUsageNSec => IsSet(ServiceProperty.CPUUsageNSec) ? _cPUUsageNSec : null;
    /// <summary>
    /// Returns the same byte[] the getter would return, or null when unset. An empty array that was
    /// set stays empty.
    /// </summary>
    byte[] INullableServiceProperties.EffectiveCPUs => IsSet(ServiceProperty.EffectiveCPUs) ? _effectiveCPUs : null;
    byte[] INullableServiceProperties.EffectiveMemoryNodes => IsSet(ServiceProperty.EffectiveMemoryNodes) ? _effectiveMemoryNodes : null;
    ulong? INullableServiceProperties.TasksCurrent => IsSet(ServiceProperty.TasksCurrent) ? _tasksCurrent : null;
    ulong? INullableServiceProperties.IPIngressBytes => IsSet(ServiceProperty.IPIngressBytes) ? _iPIngressBytes : null;
    ulong? INullableServiceProperties.IPIngressPackets => IsSet(ServiceProperty.IPIngressPackets) ? _iPIngressPackets : null;
    ulong? INullableServiceProperties.IPEgressBytes => IsSet(ServiceProperty.IPEgressBytes) ? _iPEgressBytes : null;
    ulong? INullableServiceProperties.IPEgressPackets => IsSet(ServiceProperty.IPEgressPackets) ? _iPEgressPackets : null;
    ulong? INullableServiceProperties.IOReadBytes => IsSet(ServiceProperty.IOReadBytes) ? _iOReadBytes : null;
    ulong? INullableServiceProperties.IOReadOperations => IsSet(ServiceProperty.IOReadOperations) ? _iOReadOperations : null;
    ulong? INullableServiceProperties.IOWriteBytes => IsSet(ServiceProperty.IOWriteBytes) ? _iOWriteBytes : null;
    ulong? INullableServiceProperties.IOWriteOperations => IsSet(ServiceProperty.IOWriteOperations) ? _iOWriteOperations : null;
    /// <summary>
    /// A bool? view has three states. Null means the property was never set, and false means it was
    /// set to false. A caller that tests the view with == true treats both the same.
    /// </summary>
    bool? INullableServiceProperties.Delegate => IsSet(ServiceProperty.Delegate) ? _delegate : null;
    string[] INullableServiceProperties.DelegateControllers => IsSet(ServiceProperty.DelegateControllers) ? _delegateControllers : null;
    bool? INullableServiceProperties.CPUAccounting => IsSet(ServiceProperty.CPUAccounting) ? _cPUAccounting : null;
    ulong? INullableServiceProperties.CPUWeight => IsSet(ServiceProperty.CPUWeight) ? _cPUWeight : null;
    ulong? INullableServiceProperties.StartupCPUWeight => IsSet(ServiceProperty.StartupCPUWeight) ? _startupCPUWeight : null;
    ulong? INullableServiceProperties.CPUShares => IsSet(ServiceProperty.CPUShares) ? _cPUShares : null;
    ulong? INullableServiceProperties.StartupCPUShares => IsSet(ServiceProperty.StartupCPUShares) ? _startupCPUShares : null;
    ulong? INullableServiceProperties.CPUQuotaPerSecUSec => IsSet(ServiceProperty.CPUQuotaPerSecUSec) ? _cPUQuotaPerSecUSec : null;
    ulong? INullableServiceProperties.CPUQuotaPeriodUSec => IsSet(ServiceProperty.CPUQuotaPeriodUSec) ? _cPUQuotaPeriodUSec : null;
    byte[] INullableServiceProperties.AllowedCPUs => IsSet(ServiceProperty.AllowedCPUs) ? _allowedCPUs : null;
    byte[] INullableServiceProperties.AllowedMemoryNodes => IsSet(ServiceProperty.AllowedMemoryNodes) ? _allowedMemoryNodes : null;
    bool? INullableServiceProperties.IOAccounting => IsSet(ServiceProperty.IOAccounting) ? _iOAccounting : null;
    ulong? INullableServiceProperties.IOWeight => IsSet(ServiceProperty.IOWeight) ? _iOWeight : null;
    ulong? INullableServiceProperties.StartupIOWeight => IsSet(ServiceProperty.StartupIOWeight) ? _startupIOWeight : null;
    (string path, ulong weight)[] INullableServiceProperties.IODeviceWeight => IsSet(ServiceProperty.IODeviceWeight) ? _iODeviceWeight : null;
    (string path, ulong bandwidth)[] INullableServiceProperties.IOReadBandwidthMax => IsSet(ServiceProperty.IOReadBandwidthMax) ? _iOReadBandwidthMax : null;
    (string path, ulong bandwidth)[] INullableServiceProperties.IOWriteBandwidthMax => IsSet(ServiceProperty.IOWriteBandwidthMax) ? _iOWriteBandwidthMax : null;
    (string path, ulong iops)[] INullableServiceProperties.IOReadIOPSMax => IsSet(ServiceProperty.IOReadIOPSMax) ? _iOReadIOPSMax : null;
    (string path, ulong iops)[] INullableServiceProperties.IOWriteIOPSMax => IsSet(ServiceProperty.IOWriteIOPSMax) ? _iOWriteIOPSMax : null;
    (string path, ulong target)[] INullableServiceProperties.IODeviceLatencyTargetUSec => IsSet(ServiceProperty.IODeviceLatencyTargetUSec) ? _iODeviceLatencyTargetUSec : null;
    bool? INullableServiceProperties.BlockIOAccounting => IsSet(ServiceProperty.BlockIOAccounting) ? _blockIOAccounting : null;
    ulong? INullableServiceProperties.BlockIOWeight => IsSet(ServiceProperty.BlockIOWeight) ? _blockIOWeight : null;
    ulong? INullableServiceProperties.StartupBlockIOWeight => IsSet(ServiceProperty.StartupBlockIOWeight) ? _startupBlockIOWeight : null;
    (string path, ulong weight)[] INullableServiceProperties.BlockIODeviceWeight => IsSet(ServiceProperty.BlockIODeviceWeight) ? _blockIODeviceWeight : null;
    (string path, ulong bandwidth)[] INullableServiceProperties.BlockIOReadBandwidth => IsSet(ServiceProperty.BlockIOReadBandwidth) ? _blockIOReadBandwidth : null;
    (string path, ulong bandwidth)[] INullableServiceProperties.BlockIOWriteBandwidth => IsSet(ServiceProperty.BlockIOWriteBandwidth) ? _blockIOWriteBandwidth : null;
    bool? INullableServiceProperties.MemoryAccounting => IsSet(ServiceProperty.MemoryAccounting) ? _memoryAccounting : null;
    ulong? INullableServiceProperties.DefaultMemoryLow => IsSet(ServiceProperty.DefaultMemoryLow) ? _defaultMemoryLow : null;
    ulong? INullableServiceProperties.DefaultMemoryMin => IsSet(ServiceProperty.DefaultMemoryMin) ? _defaultMemoryMin : null;
    ulong? INullableServiceProperties.MemoryMin => IsSet(ServiceProperty.MemoryMin) ? _memoryMin : null;
    ulong? INullableServiceProperties.MemoryLow => IsSet(ServiceProperty.MemoryLow) ? _memoryLow : null;
    ulong? INullableServiceProperties.MemoryHigh => IsSet(ServiceProperty.MemoryHigh) ? _memoryHigh : null;
    ulong? INullableServiceProperties.MemoryMax => IsSet(ServiceProperty.MemoryMax) ? _memoryMax : null;
    ulong? INullableServiceProperties.MemorySwapMax => IsSet(ServiceProperty.MemorySwapMax) ? _memorySwapMax : null;
    ulong? INullableServiceProperties.MemoryLimit => IsSet(ServiceProperty.MemoryLimit) ? _memoryLimit : null;
    string INullableServiceProperties.DevicePolicy => IsSet(ServiceProperty.DevicePolicy) ? _devicePolicy : null;
    (string path, string permissions)[] INullableServiceProperties.DeviceAllow => IsSet(ServiceProperty.DeviceAllow) ? _deviceAllow : null;
    bool? INullableServiceProperties.TasksAccounting => IsSet(ServiceProperty.TasksAccounting) ? _tasksAccounting : null;
    ulong? INullableServiceProperties.TasksMax => IsSet(ServiceProperty.TasksMax) ? _tasksMax : null;
    bool? INullableServiceProperties.IPAccounting => IsSet(ServiceProperty.IPAccounting) ? _iPAccounting : null;
    (int addressFamily, byte[] prefix, uint prefixLength)[] INullableServiceProperties.IPAddressAllow => IsSet(ServiceProperty.IPAddressAllow) ? _iPAddressAllow : null;
    (int addressFamily, byte[] prefix, uint prefixLength)[] INullableServiceProperties.IPAddressDeny => IsSet(ServiceProperty.IPAddressDeny) ? _iPAddressDeny : null;
    /// <summary>
    /// Array views return null only for an unset property, so an empty array here means the
    /// property was set with no entries.
    /// </summary>
    string[] INullableServiceProperties.IPIngressFilterPath => IsSet(ServiceProperty.IPIngressFilterPath) ? _iPIngressFilterPath : null;
    string[] INullableServiceProperties.IPEgressFilterPath => IsSet(ServiceProperty.IPEgressFilterPath) ? _iPEgressFilterPath : null;
    string[] INullableServiceProperties.DisableControllers => IsSet(ServiceProperty.DisableControllers) ? _disableControllers : null;
    string INullableServiceProperties.ManagedOOMSwap => IsSet(ServiceProperty.ManagedOOMSwap) ? _managedOOMSwap : null;
    string INullableServiceProperties.ManagedOOMMemoryPressure => IsSet(ServiceProperty.ManagedOOMMemoryPressure) ? _managedOOMMemoryPressure : null;
    /// <summary>
    /// A uint? view behaves like the ulong? ones: the flag alone decides between null and the
    /// stored number.
    /// </summary>
    uint? INullableServiceProperties.ManagedOOMMemoryPressureLimit => IsSet(ServiceProperty.ManagedOOMMemoryPressureLimit) ? _managedOOMMemoryPressureLimit : null;
    string INullableServiceProperties.ManagedOOMPreference => IsSet(ServiceProperty.ManagedOOMPreference) ? _managedOOMPreference : null;
    (string attachType, string programPath)[] INullableServiceProperties.BPFProgram => IsSet(ServiceProperty.BPFProgram) ? _bPFProgram : null;
    (int family, int protocol, ushort portMin, ushort portMax)[] INullableServiceProperties.SocketBindAllow => IsSet(ServiceProperty.SocketBindAllow) ? _socketBindAllow : null;
    (int family, int protocol, ushort portMin, ushort portMax)[] INullableServiceProperties.SocketBindDeny => IsSet(ServiceProperty.SocketBindDeny) ? _socketBindDeny : null;
    /// <summary>
    /// The view returns the stored string[] without copying it, so entries written by a caller show
    /// up in later reads.
    /// </summary>
    string[] INullableServiceProperties.Environment => IsSet(ServiceProperty.Environment) ? _environment : null;
    (string path, bool ignoreFailure)[] INullableServiceProperties.EnvironmentFiles => IsSet(ServiceProperty.EnvironmentFiles) ? _environmentFiles : null;
    string[] INullableServiceProperties.PassEnvironment => IsSet(ServiceProperty.PassEnvironment) ? _passEnvironment : null;
    string[] INullableServiceProperties.UnsetEnvironment => IsSet(ServiceProperty.UnsetEnvironment) ? _unsetEnvironment : null;
    /// <summary>
    /// A UMask of 0 comes back as 0 through this view, and only an unset UMask comes back as null.
    /// </summary>
    uint? INullableServiceProperties.UMask => IsSet(ServiceProperty.UMask) ? _uMask : null;
    ulong? INullableServiceProperties.LimitCPU => IsSet(ServiceProperty.LimitCPU) ? _limitCPU : null;
    ulong? INullableServiceProperties.LimitCPUSoft => IsSet(ServiceProperty.LimitCPUSoft) ? _limitCPUSoft : null;
    ulong? INullableServiceProperties.LimitFSIZE => IsSet(ServiceProperty.LimitFSIZE) ? _limitFSIZE : null;
    ulong? INullableServiceProperties.LimitFSIZESoft => IsSet(ServiceProperty.LimitFSIZESoft) ? _limitFSIZESoft : null;
    ulong? INullableServiceProperties.LimitDATA => IsSet(ServiceProperty.LimitDATA) ? _limitDATA : null;
    ulong? INullableServiceProperties.LimitDATASoft => IsSet(ServiceProperty.LimitDATASoft) ? _limitDATASoft : null;
    ulong? INullableServiceProperties.LimitSTACK => IsSet(ServiceProperty.LimitSTACK) ? _limitSTACK : null;
    ulong? INullableServiceProperties.LimitSTACKSoft => IsSet(ServiceProperty.LimitSTACKSoft) ? _limitSTACKSoft : null;
    ulong? INullableServiceProperties.LimitCORE => IsSet(ServiceProperty.LimitCORE) ? _limitCORE : null;
    ulong? INullableServiceProperties.LimitCORESoft => IsSet(ServiceProperty.LimitCORESoft) ? _limitCORESoft : null;
    ulong? INullableServiceProperties.LimitRSS => IsSet(ServiceProperty.LimitRSS) ? _limitRSS : null;
    ulong? INullableServiceProperties.LimitRSSSoft => IsSet(ServiceProperty.LimitRSSSoft) ? _limitRSSSoft : null;
    ulong? INullableServiceProperties.LimitNOFILE => IsSet(ServiceProperty.LimitNOFILE) ? _limitNOFILE : null;
    ulong? INullableServiceProperties.LimitNOFILESoft => IsSet(ServiceProperty.LimitNOFILESoft) ? _limitNOFILESoft : null;
    ulong? INullableServiceProperties.LimitAS => IsSet(ServiceProperty.LimitAS) ? _limitAS : null;
    ulong? INullableServiceProperties.LimitASSoft => IsSet(ServiceProperty.LimitASSoft) ? _limitASSoft : null;
    ulong? INullableServiceProperties.LimitNPROC => IsSet(ServiceProperty.LimitNPROC) ? _limitNPROC : null;
    ulong? INullableServiceProperties.LimitNPROCSoft => IsSet(ServiceProperty.LimitNPROCSoft) ? _limitNPROCSoft : null;
    ulong? INullableServiceProperties.LimitMEMLOCK => IsSet(ServiceProperty.LimitMEMLOCK) ? _limitMEMLOCK : null;
    ulong? INullableServiceProperties.LimitMEMLOCKSoft => IsSet(ServiceProperty.LimitMEMLOCKSoft) ? _limitMEMLOCKSoft : null;
    ulong? INullableServiceProperties.LimitLOCKS => IsSet(ServiceProperty.LimitLOCKS) ? _limitLOCKS : null;
    ulong? INullableServiceProperties.LimitLOCKSSoft => IsSet(ServiceProperty.LimitLOCKSSoft) ? _limitLOCKSSoft : null;
    ulong? INullableServiceProperties.LimitSIGPENDING => IsSet(ServiceProperty.LimitSIGPENDING) ? _limitSIGPENDING : null;
    ulong? INullableServiceProperties.LimitSIGPENDINGSoft => IsSet(ServiceProperty.LimitSIGPENDINGSoft) ? _limitSIGPENDINGSoft : null;
    ulong? INullableServiceProperties.LimitMSGQUEUE => IsSet(ServiceProperty.LimitMSGQUEUE) ? _limitMSGQUEUE : null;
    ulong? INullableServiceProperties.LimitMSGQUEUESoft => IsSet(ServiceProperty.LimitMSGQUEUESoft) ? _limitMSGQUEUESoft : null;
    ulong? INullableServiceProperties.LimitNICE => IsSet(ServiceProperty.LimitNICE) ? _limitNICE : null;
    ulong? INullableServiceProperties.LimitNICESoft => IsSet(ServiceProperty.LimitNICESoft) ? _limitNICESoft : null;
    ulong? INullableServiceProperties.LimitRTPRIO => IsSet(ServiceProperty.LimitRTPRIO) ? _limitRTPRIO : null;
    ulong? INullableServiceProperties.LimitRTPRIOSoft => IsSet(ServiceProperty.LimitRTPRIOSoft) ? _limitRTPRIOSoft : null;
    ulong? INullableServiceProperties.LimitRTTIME => IsSet(ServiceProperty.LimitRTTIME) ? _limitRTTIME : null;
    ulong? INullableServiceProperties.LimitRTTIMESoft => IsSet(ServiceProperty.LimitRTTIMESoft) ? _limitRTTIMESoft : null;
    string INullableServiceProperties.WorkingDirectory => IsSet(ServiceProperty.WorkingDirectory) ? _workingDirectory : null;
    string INullableServiceProperties.RootDirectory => IsSet(ServiceProperty.RootDirectory) ? _rootDirectory : null;
    string INullableServiceProperties.RootImage => IsSet(ServiceProperty.RootImage) ? _rootImage : null;
    (string name, string signature)[] INullableServiceProperties.RootImageOptions => IsSet(ServiceProperty.RootImageOptions) ? _rootImageOptions : null;
    byte[] INullableServiceProperties.RootHash => IsSet(ServiceProperty.RootHash) ? _rootHash : null;
    string INullableServiceProperties.RootHashPath => IsSet(ServiceProperty.RootHashPath) ? _rootHashPath : null;
    byte[] INullableServiceProperties.RootHashSignature => IsSet(ServiceProperty.RootHashSignature) ? _rootHashSignature : null;
    string INullableServiceProperties.RootHashSignaturePath => IsSet(ServiceProperty.RootHashSignaturePath) ? _rootHashSignaturePath : null;
    string INullableServiceProperties.RootVerity => IsSet(ServiceProperty.RootVerity) ? _rootVerity : null;
    (string source, bool fsMountFlags, (string name, string signature)[] imageOptions)[] INullableServiceProperties.ExtensionImages => IsSet(ServiceProperty.ExtensionImages) ? _extensionImages : null;
    (string source, string destination, bool fsMountFlags, (string name, string signature)[] imageOptions)[] INullableServiceProperties.MountImages => IsSet(ServiceProperty.MountImages) ? _mountImages : null;
    int? INullableServiceProperties.OOMScoreAdjust => IsSet(ServiceProperty.OOMScoreAdjust) ? _oOMScoreAdjust : null;
    ulong? INullableServiceProperties.CoredumpFilter => IsSet(ServiceProperty.CoredumpFilter) ? _coredumpFilter : null;
    int? INullableServiceProperties.Nice => IsSet(ServiceProperty.Nice) ? _nice : null;
    int? INullableServiceProperties.IOSchedulingClass => IsSet(ServiceProperty.IOSchedulingClass) ? _iOSchedulingClass : null;
    int? INullableServiceProperties.IOSchedulingPriority => IsSet(ServiceProperty.IOSchedulingPriority) ? _iOSchedulingPriority : null;
    int? INullableServiceProperties.CPUSchedulingPolicy => IsSet(ServiceProperty.CPUSchedulingPolicy) ? _cPUSchedulingPolicy : null;
    int? INullableServiceProperties.CPUSchedulingPriority => IsSet(ServiceProperty.CPUSchedulingPriority) ? _cPUSchedulingPriority : null;
    byte[] INullableServiceProperties.CPUAffinity => IsSet(ServiceProperty.CPUAffinity) ? _cPUAffinity : null;
    bool? INullableServiceProperties.CPUAffinityFromNUMA => IsSet(ServiceProperty.CPUAffinityFromNUMA) ? _cPUAffinityFromNUMA : null;
    int? INullableServiceProperties.NUMAPolicy => IsSet(ServiceProperty.NUMAPolicy) ? _nUMAPolicy : null;
    byte[] INullableServiceProperties.NUMAMask => IsSet(ServiceProperty.NUMAMask) ? _nUMAMask : null;
    ulong? INullableServiceProperties.TimerSlackNSec => IsSet(ServiceProperty.TimerSlackNSec) ? _timerSlackNSec : null;
    bool? INullableServiceProperties.CPUSchedulingResetOnFork => IsSet(ServiceProperty.CPUSchedulingResetOnFork) ? _cPUSchedulingResetOnFork : null;
    bool? INullableServiceProperties.NonBlocking => IsSet(ServiceProperty.NonBlocking) ? _nonBlocking : null;
    string INullableServiceProperties.StandardInput => IsSet(ServiceProperty.StandardInput) ? _standardInput : null;
    string INullableServiceProperties.StandardInputFileDescriptorName => IsSet(ServiceProperty.StandardInputFileDescriptorName) ? _standardInputFileDescriptorName : null;
    byte[] INullableServiceProperties.StandardInputData => IsSet(ServiceProperty.StandardInputData) ? _standardInputData : null;
    string INullableServiceProperties.StandardOutput => IsSet(ServiceProperty.StandardOutput) ? _standardOutput : null;
    string INullableServiceProperties.StandardOutputFileDescriptorName => IsSet(ServiceProperty.StandardOutputFileDescriptorName) ? _standardOutputFileDescriptorName : null;
    string INullableServiceProperties.StandardError => IsSet(ServiceProperty.StandardError) ? _standardError : null;
    string INullableServiceProperties.StandardErrorFileDescriptorName => IsSet(ServiceProperty.StandardErrorFileDescriptorName) ? _standardErrorFileDescriptorName : null;
    string INullableServiceProperties.TTYPath => IsSet(ServiceProperty.TTYPath) ? _tTYPath : null;
    bool? INullableServiceProperties.TTYReset => IsSet(ServiceProperty.TTYReset) ? _tTYReset : null;
    bool? INullableServiceProperties.TTYVHangup => IsSet(ServiceProperty.TTYVHangup) ? _tTYVHangup : null;
    bool? INullableServiceProperties.TTYVTDisallocate => IsSet(ServiceProperty.TTYVTDisallocate) ? _tTYVTDisallocate : null;
    int? INullableServiceProperties.SyslogPriority => IsSet(ServiceProperty.SyslogPriority) ? _syslogPriority : null;
    string INullableServiceProperties.SyslogIdentifier => IsSet(ServiceProperty.SyslogIdentifier) ? _syslogIdentifier : null;
    bool? INullableServiceProperties.SyslogLevelPrefix => IsSet(ServiceProperty.SyslogLevelPrefix) ? _syslogLevelPrefix : null;
    int? INullableServiceProperties.SyslogLevel => IsSet(ServiceProperty.SyslogLevel) ? _syslogLevel : null;
    int? INullableServiceProperties.SyslogFacility => IsSet(ServiceProperty.SyslogFacility) ? _syslogFacility : null;
    int? INullableServiceProperties.LogLevelMax => IsSet(ServiceProperty.LogLevelMax) ? _logLevelMax : null;
    ulong? INullableServiceProperties.LogRateLimitIntervalUSec => IsSet(ServiceProperty.LogRateLimitIntervalUSec) ? _logRateLimitIntervalUSec : null;
    uint? INullableServiceProperties.LogRateLimitBurst => IsSet(ServiceProperty.LogRateLimitBurst) ? _logRateLimitBurst : null;
    /// <summary>
    /// Both levels of the jagged array come back as they were stored, and a null here means only
    /// that the property was never set.
    /// </summary>
    byte[][] INullableServiceProperties.LogExtraFields => IsSet(ServiceProperty.LogExtraFields) ? _logExtraFields : null;
    string INullableServiceProperties.LogNamespace => IsSet(ServiceProperty.LogNamespace) ? _logNamespace : null;
    int? INullableServiceProperties.SecureBits => IsSet(ServiceProperty.SecureBits) ? _secureBits : null;
    ulong? INullableServiceProperties.CapabilityBoundingSet => IsSet(ServiceProperty.CapabilityBoundingSet) ? _capabilityBoundingSet : null;
    ulong? INullableServiceProperties.AmbientCapabilities => IsSet(ServiceProperty.AmbientCapabilities) ? _ambientCapabilities : null;
    string INullableServiceProperties.User => IsSet(ServiceProperty.User) ? _user : null;
    string INullableServiceProperties.Group => IsSet(ServiceProperty.Group) ? _group : null;
    bool? INullableServiceProperties.DynamicUser => IsSet(ServiceProperty.DynamicUser) ? _dynamicUser : null;
    bool? INullableServiceProperties.RemoveIPC => IsSet(ServiceProperty.RemoveIPC) ? _removeIPC : null;
    (string id, byte[] data)[] INullableServiceProperties.SetCredential => IsSet(ServiceProperty.SetCredential) ? _setCredential : null;
    (string id, string path)[] INullableServiceProperties.LoadCredential => IsSet(ServiceProperty.LoadCredential) ? _loadCredential : null;
    string[] INullableServiceProperties.SupplementaryGroups => IsSet(ServiceProperty.SupplementaryGroups) ? _supplementaryGroups : null;
    string INullableServiceProperties.PAMName => IsSet(ServiceProperty.PAMName) ? _pAMName : null;
    string[] INullableServiceProperties.ReadWritePaths => IsSet(ServiceProperty.ReadWritePaths) ? _readWritePaths : null;
    string[] INullableServiceProperties.ReadOnlyPaths => IsSet(ServiceProperty.ReadOnlyPaths) ? _readOnlyPaths : null;
    string[] INullableServiceProperties.InaccessiblePaths => IsSet(ServiceProperty.InaccessiblePaths) ? _inaccessiblePaths : null;
    string[] INullableServiceProperties.ExecPaths => IsSet(ServiceProperty.ExecPaths) ? _execPaths : null;
    string[] INullableServiceProperties.NoExecPaths => IsSet(ServiceProperty.NoExecPaths) ? _noExecPaths : null;
    ulong? INullableServiceProperties.MountFlags => IsSet(ServiceProperty.MountFlags) ? _mountFlags : null;
    bool? INullableServiceProperties.PrivateTmp => IsSet(ServiceProperty.PrivateTmp) ? _privateTmp : null;
    bool? INullableServiceProperties.PrivateDevices => IsSet(ServiceProperty.PrivateDevices) ? _privateDevices : null;
    bool? INullableServiceProperties.ProtectClock => IsSet(ServiceProperty.ProtectClock) ? _protectClock : null;
    bool? INullableServiceProperties.ProtectKernelTunables => IsSet(ServiceProperty.ProtectKernelTunables) ? _protectKernelTunables : null;
    bool? INullableServiceProperties.ProtectKernelModules => IsSet(ServiceProperty.ProtectKernelModules) ? _protectKernelModules : null;
    bool? INullableServiceProperties.ProtectKernelLogs => IsSet(ServiceProperty.ProtectKernelLogs) ? _protectKernelLogs : null;
    bool? INullableServiceProperties.ProtectControlGroups => IsSet(ServiceProperty.ProtectControlGroups) ? _protectControlGroups : null;
    bool? INullableServiceProperties.PrivateNetwork => IsSet(ServiceProperty.PrivateNetwork) ? _privateNetwork : null;
    /// <summary>
    /// Same pattern as the views above: the IsSet check runs first, so the field is read only when
    /// the flag is present.
    /// </summary>
    bool? INullableServiceProperties.PrivateUsers => IsSet(ServiceProperty.PrivateUsers) ? _privateUsers : null;
    bool? INullableServiceProperties.PrivateMounts => IsSet(ServiceProperty.PrivateMounts) ? _privateMounts : null;
    bool? INullableServiceProperties.PrivateIPC => IsSet(ServiceProperty.PrivateIPC) ? _privateIPC : null;
    string INullableServiceProperties.ProtectHome => IsSet(ServiceProperty.ProtectHome) ? _protectHome : null;
    string INullableServiceProperties.ProtectSystem => IsSet(ServiceProperty.ProtectSystem) ? _protectSystem : null;
    bool? INullableServiceProperties.SameProcessGroup => IsSet(ServiceProperty.SameProcessGroup) ? _sameProcessGroup : null;
    string INullableServiceProperties.UtmpIdentifier => IsSet(ServiceProperty.UtmpIdentifier) ? _utmpIdentifier : null;
    string INullableServiceProperties.UtmpMode => IsSet(ServiceProperty.UtmpMode) ? _utmpMode : null;
    (bool ignoreFailure, string context)? INullableServiceProperties.SELinuxContext => IsSet(ServiceProperty.SELinuxContext) ? _sELinuxContext : null;
    (bool ignoreFailure, string profile)? INullableServiceProperties.AppArmorProfile => IsSet(ServiceProperty.AppArmorProfile) ? _appArmorProfile : null;
    (bool ignoreFailure, string label)? INullableServiceProperties.SmackProcessLabel => IsSet(ServiceProperty.SmackProcessLabel) ? _smackProcessLabel : null;
    bool? INullableServiceProperties.IgnoreSIGPIPE => IsSet(ServiceProperty.IgnoreSIGPIPE) ? _ignoreSIGPIPE : null;
    bool? INullableServiceProperties.NoNewPrivileges => IsSet(ServiceProperty.NoNewPrivileges) ? _noNewPrivileges : null;
    (bool ignoreFailure, string[] list)? INullableServiceProperties.SystemCallFilter => IsSet(ServiceProperty.SystemCallFilter) ? _systemCallFilter : null;
    string[] INullableServiceProperties.SystemCallArchitectures => IsSet(ServiceProperty.SystemCallArchitectures) ? _systemCallArchitectures : null;
    int? INullableServiceProperties.SystemCallErrorNumber => IsSet(ServiceProperty.SystemCallErrorNumber) ? _systemCallErrorNumber : null;
    (bool ignoreFailure, string[] list)? INullableServiceProperties.SystemCallLog => IsSet(ServiceProperty.SystemCallLog) ? _systemCallLog : null;
    string INullableServiceProperties.Personality => IsSet(ServiceProperty.Personality) ? _personality : null;
    bool? INullableServiceProperties.LockPersonality => IsSet(ServiceProperty.LockPersonality) ? _lockPersonality : null;
    (bool allow, string[] addressFamilies)? INullableServiceProperties.RestrictAddressFamilies => IsSet(ServiceProperty.RestrictAddressFamilies) ? _restrictAddressFamilies : null;
    string INullableServiceProperties.RuntimeDirectoryPreserve => IsSet(ServiceProperty.RuntimeDirectoryPreserve) ? _runtimeDirectoryPreserve : null;
    /// <summary>
    /// A mode of 0 that was set is returned as 0. Callers that need to tell "no mode" from "mode 0"
    /// must use this view or IsSet, not the plain getter's number.
    /// </summary>
    uint? INullableServiceProperties.RuntimeDirectoryMode => IsSet(ServiceProperty.RuntimeDirectoryMode) ? _runtimeDirectoryMode : null;
    string[] INullableServiceProperties.RuntimeDirectory => IsSet(ServiceProperty.RuntimeDirectory) ? _runtimeDirectory : null;
    uint? INullableServiceProperties.StateDirectoryMode => IsSet(ServiceProperty.StateDirectoryMode) ? _stateDirectoryMode : null;
    string[] INullableServiceProperties.StateDirectory => IsSet(ServiceProperty.StateDirectory) ? _stateDirectory : null;
    uint? INullableServiceProperties.CacheDirectoryMode => IsSet(ServiceProperty.CacheDirectoryMode) ? _cacheDirectoryMode : null;
    string[] INullableServiceProperties.CacheDirectory => IsSet(ServiceProperty.CacheDirectory) ? _cacheDirectory : null;
    uint? INullableServiceProperties.LogsDirectoryMode => IsSet(ServiceProperty.LogsDirectoryMode) ? _logsDirectoryMode : null;
    string[] INullableServiceProperties.LogsDirectory => IsSet(ServiceProperty.LogsDirectory) ? _logsDirectory : null;
    uint? INullableServiceProperties.ConfigurationDirectoryMode => IsSet(ServiceProperty.ConfigurationDirectoryMode) ? _configurationDirectoryMode : null;
    string[] INullableServiceProperties.ConfigurationDirectory => IsSet(ServiceProperty.ConfigurationDirectory) ? _configurationDirectory : null;
    ulong? INullableServiceProperties.TimeoutCleanUSec => IsSet(ServiceProperty.TimeoutCleanUSec) ? _timeoutCleanUSec : null;
    bool? INullableServiceProperties.MemoryDenyWriteExecute => IsSet(ServiceProperty.MemoryDenyWriteExecute) ? _memoryDenyWriteExecute : null;
    bool? INullableServiceProperties.RestrictRealtime => IsSet(ServiceProperty.RestrictRealtime) ? _restrictRealtime : null;
    bool? INullableServiceProperties.RestrictSUIDSGID => IsSet(ServiceProperty.RestrictSUIDSGID) ? _restrictSUIDSGID : null;
    /// <summary>
    /// RestrictNamespaces is a ulong, so a set value of 0 is returned as 0, not null.
    /// </summary>
    ulong? INullableServiceProperties.RestrictNamespaces => IsSet(ServiceProperty.RestrictNamespaces) ? _restrictNamespaces : null;
    (string source, string destination, bool recursive, ulong flags)[] INullableServiceProperties.BindPaths => IsSet(ServiceProperty.BindPaths) ? _bindPaths : null;
    (string source, string destination, bool recursive, ulong flags)[] INullableServiceProperties.BindReadOnlyPaths => IsSet(ServiceProperty.BindReadOnlyPaths) ? _bindReadOnlyPaths : null;
    (string path, string options)[] INullableServiceProperties.TemporaryFileSystem => IsSet(ServiceProperty.TemporaryFileSystem) ? _temporaryFileSystem : null;
    bool? INullableServiceProperties.MountAPIVFS => IsSet(ServiceProperty.MountAPIVFS) ? _mountAPIVFS : null;
    string INullableServiceProperties.KeyringMode => IsSet(ServiceProperty.KeyringMode) ? _keyringMode : null;
    string INullableServiceProperties.ProtectProc => IsSet(ServiceProperty.ProtectProc) ? _protectProc : null;
    string INullableServiceProperties.ProcSubset => IsSet(ServiceProperty.ProcSubset) ? _procSubset : null;
    bool? INullableServiceProperties.ProtectHostname => IsSet(ServiceProperty.ProtectHostname) ? _protectHostname : null;
    string INullableServiceProperties.NetworkNamespacePath => IsSet(ServiceProperty.NetworkNamespacePath) ? _networkNamespacePath : null;
    string INullableServiceProperties.IPCNamespacePath => IsSet(ServiceProperty.IPCNamespacePath) ? _iPCNamespacePath : null;
    string INullableServiceProperties.KillMode => IsSet(ServiceProperty.KillMode) ? _killMode : null;
    /// <summary>
    /// The kill signals below are ints returned as stored. Null comes only from an unset flag.
    /// </summary>
    int? INullableServiceProperties.KillSignal => IsSet(ServiceProperty.KillSignal) ? _killSignal : null;
    int? INullableServiceProperties.RestartKillSignal => IsSet(ServiceProperty.RestartKillSignal) ? _restartKillSignal : null;
    int? INullableServiceProperties.FinalKillSignal => IsSet(ServiceProperty.FinalKillSignal) ? _finalKillSignal : null;
    bool? INullableServiceProperties.SendSIGKILL => IsSet(ServiceProperty.SendSIGKILL) ? _sendSIGKILL : null;
    bool? INullableServiceProperties.SendSIGHUP => IsSet(ServiceProperty.SendSIGHUP) ? _sendSIGHUP : null;
    int? INullableServiceProperties.WatchdogSignal => IsSet(ServiceProperty.WatchdogSignal) ? _watchdogSignal : null;

    /// <summary>
    /// A property counts as changed when this object holds a value for it or when it was recorded
    /// as invalidated. The second case comes from the D-Bus PropertiesChanged signal, which can
    /// name a property as invalidated without sending its new value. Only a value sets the bit that
    /// IsSet reads. So a true result here does not mean a value can be read: after an invalidation
    /// alone, IsSet stays false and the nullable view returns null.
    /// </summary>
    bool IChangedServiceProperties.HasTypeChanged => IsSet(ServiceProperty.Type) || IsInvalidated(ServiceProperty.Type);
    /// <summary>
    /// These flags say whether a change happened, not how often. A property that was invalidated
    /// and then assigned still reports a single true.
    /// </summary>
    bool IChangedServiceProperties.HasRestartChanged => IsSet(ServiceProperty.Restart) || IsInvalidated(ServiceProperty.Restart);
    bool IChangedServiceProperties.HasPIDFileChanged => IsSet(ServiceProperty.PIDFile) || IsInvalidated(ServiceProperty.PIDFile);
    bool IChangedServiceProperties.HasNotifyAccessChanged => IsSet(ServiceProperty.NotifyAccess) || IsInvalidated(ServiceProperty.NotifyAccess);
    /// <summary>
    /// The test looks at the flags and never at the stored number. A timeout that was set to zero
    /// counts as changed just like any other value.
    /// </summary>
    bool IChangedServiceProperties.HasRestartUSecChanged => IsSet(ServiceProperty.RestartUSec) || IsInvalidated(ServiceProperty.RestartUSec);
    bool IChangedServiceProperties.HasTimeoutStartUSecChanged => IsSet(ServiceProperty.TimeoutStartUSec) || IsInvalidated(ServiceProperty.TimeoutStartUSec);
    bool IChangedServiceProperties.HasTimeoutStopUSecChanged => IsSet(ServiceProperty.TimeoutStopUSec) || IsInvalidated(ServiceProperty.TimeoutStopUSec);
    bool IChangedServiceProperties.HasTimeoutAbortUSecChanged => IsSet(ServiceProperty.TimeoutAbortUSec) || IsInvalidated(ServiceProperty.TimeoutAbortUSec);
    bool IChangedServiceProperties.HasTimeoutStartFailureModeChanged => IsSet(ServiceProperty.TimeoutStartFailureMode) || IsInvalidated(ServiceProperty.TimeoutStartFailureMode);
    bool IChangedServiceProperties.HasTimeoutStopFailureModeChanged => IsSet(ServiceProperty.TimeoutStopFailureMode) || IsInvalidated(ServiceProperty.TimeoutStopFailureMode);
    bool IChangedServiceProperties.HasRuntimeMaxUSecChanged => IsSet(ServiceProperty.RuntimeMaxUSec) || IsInvalidated(ServiceProperty.RuntimeMaxUSec);
    bool IChangedServiceProperties.HasWatchdogUSecChanged => IsSet(ServiceProperty.WatchdogUSec) || IsInvalidated(ServiceProperty.WatchdogUSec);
    /// <summary>
    /// WatchdogTimestamp and WatchdogTimestampMonotonic are tested through separate keys. One can
    /// report a change while the other does not, so code that needs both in step must test both.
    /// </summary>
    bool IChangedServiceProperties.HasWatchdogTimestampChanged => IsSet(ServiceProperty.WatchdogTimestamp) || IsInvalidated(ServiceProperty.WatchdogTimestamp);
    bool IChangedServiceProperties.HasWatchdogTimestampMonotonicChanged => IsSet(ServiceProperty.WatchdogTimestampMonotonic) || IsInvalidated(ServiceProperty.WatchdogTimestampMonotonic);
}
