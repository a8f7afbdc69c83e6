/*
 * Defines the shapes that a D-Bus client proxy for the systemd manager interface works with, and
 * builds the messages for part of its method calls. The shapes are a mutable bag of the manager's
 * properties, a static table of typed reply readers, and per-call structs that bundle arguments.
 * Each Create…Message method gets a writer from the proxy's connection. It writes a method-call
 * header naming the proxy's destination, path and interface, the member and, when the call has
 * arguments, their signature, then the arguments in signature order. The writer becomes a
 * MessageBuffer before it is disposed, and the caller receives that buffer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Tmds.DBus.Protocol;

namespace Tmds.DBus.SourceGenerator;

internal partial class OrgFreedesktopSystemd1ManagerProxy
{
    /// <summary>
    /// A mutable snapshot of the manager's properties. Every member starts as default!, so string
    /// and array members hold null and numeric and bool members hold zero or false until assigned,
    /// even though their declared types are non-nullable. Code that reads a member before it is
    /// filled must expect those values. PropertyChangesReader below is typed on this class.
    /// </summary>
    public class OrgFreedesktopSystemd1ManagerProperties
    {
        public string Version { get;set; } = default!;
        public string Features { get;set; } = default!;
        public string Virtualization { get;set; } = default!;
        public string Architecture { get;set; } = default!;
        public string Tainted { get;set; } = default!;
        /// <summary>
        /// Each wall-clock timestamp here is followed by a matching …Monotonic member. The two are
        /// stored independently, and nothing in this class derives one from the other.
        /// </summary>
        public ulong FirmwareTimestamp { get;set; } = default!;
        public ulong FirmwareTimestampMonotonic { get;set; } = default!;
        public ulong LoaderTimestamp { get;set; } = default!;
        public ulong LoaderTimestampMonotonic { get;set; } = default!;
        public ulong KernelTimestamp { get;set; } = default!;
        public ulong KernelTimestampMonotonic { get;set; } = default!;
        public ulong InitRDTimestamp { get;set; } = default!;
        public ulong InitRDTimestampMonotonic { get;set; } = default!;
        public ulong UserspaceTimestamp { get;set; } = default!;
        public ulong UserspaceTimestampMonotonic { get;set; } = default!;
        public ulong FinishTimestamp { get;set; } = default!;
        public ulong FinishTimestampMonotonic { get;set; } = default!;
        public ulong SecurityStartTimestamp { get;set; } = default!;
        public ulong SecurityStartTimestampMonotonic { get;set; } = default!;
        public ulong SecurityFinishTimestamp { get;set; } = default!;
        public ulong SecurityFinishTimestampMonotonic { get;set; } = default!;
        public ulong GeneratorsStartTimestamp { get;set; } = default!;
        public ulong GeneratorsStartTimestampMonotonic { get;set; } = default!;
        public ulong GeneratorsFinishTimestamp { get;set; } = default!;
        public ulong GeneratorsFinishTimestampMonotonic { get;set; } = default!;
        public ulong UnitsLoadStartTimestamp { get;set; } = default!;
        public ulong UnitsLoadStartTimestampMonotonic { get;set; } = default!;
        public ulong UnitsLoadFinishTimestamp { get;set; } = default!;
        public ulong UnitsLoadFinishTimestampMonotonic { get;set; } = default!;
        public ulong InitRDSecurityStartTimestamp { get;set; } = default!;
        public ulong InitRDSecurityStartTimestampMonotonic { get;set; } = default!;
        public ulong InitRDSecurityFinishTimestamp { get;set; } = default!;
        public ulong InitRDSecurityFinishTimestampMonotonic { get;set; } = default!;
        public ulong InitRDGeneratorsStartTimestamp { get;set; } = default!;
        public ulong InitRDGeneratorsStartTimestampMonotonic { get;set; } = default!;
        public ulong InitRDGeneratorsFinishTimestamp { get;set; } = default!;
        public ulong InitRDGeneratorsFinishTimestampMonotonic { get;set; } = default!;
        public ulong InitRDUnitsLoadStartTimestamp { get;set; } = default!;
        public ulong InitRDUnitsLoadStartTimestampMonotonic { get;set; } = default!;
        public ulong InitRDUnitsLoadFinishTimestamp { get;set; } = default!;
        public ulong InitRDUnitsLoadFinishTimestampMonotonic { get;set; } = default!;
        /// <summary>
        /// Strings such as LogLevel and LogTarget are held exactly as received, with no parsing or
        /// validation in this class.
        /// </summary>
        public string LogLevel { get;set; } = default!;
        public string LogTarget { get;set; } = default!;
        /// <summary>
        /// The counters use uint, which lines up with the D-Bus 'u' type. The ulong, byte, double
        /// and bool members likewise line up with 't', 'y', 'd' and 'b'.
        /// </summary>
        public uint NNames { get;set; } = default!;
        public uint NFailedUnits { get;set; } = default!;
        public uint NJobs { get;set; } = default!;
        public uint NInstalledJobs { get;set; } = default!;
        public uint NFailedJobs { get;set; } = default!;
        public double Progress { get;set; } = default!;
        /// <summary>
        /// String-array members hold D-Bus 'as' values. An empty array and null are different
        /// states here: null means the member was never assigned.
        /// </summary>
        public string[] Environment { get;set; } = default!;
        public bool ConfirmSpawn { get;set; } = default!;
        public bool ShowStatus { get;set; } = default!;
        public string[] UnitPath { get;set; } = default!;
        public string DefaultStandardOutput { get;set; } = default!;
        public string DefaultStandardError { get;set; } = default!;
        public ulong RuntimeWatchdogUSec { get;set; } = default!;
        public ulong RebootWatchdogUSec { get;set; } = default!;
        public ulong KExecWatchdogUSec { get;set; } = default!;
        public bool ServiceWatchdogs { get;set; } = default!;
        public string ControlGroup { get;set; } = default!;
        public string SystemState { get;set; } = default!;
        /// <summary>
        /// A single byte, so only values 0 to 255 fit. CreateSetExitCodeMessage sends the same
        /// one-byte 'y' type.
        /// </summary>
        public byte ExitCode { get;set; } = default!;
        public ulong DefaultTimerAccuracyUSec { get;set; } = default!;
        public ulong DefaultTimeoutStartUSec { get;set; } = default!;
        public ulong DefaultTimeoutStopUSec { get;set; } = default!;
        public ulong DefaultTimeoutAbortUSec { get;set; } = default!;
        public ulong DefaultRestartUSec { get;set; } = default!;
        public ulong DefaultStartLimitIntervalUSec { get;set; } = default!;
        public uint DefaultStartLimitBurst { get;set; } = default!;
        public bool DefaultCPUAccounting { get;set; } = default!;
        public bool DefaultBlockIOAccounting { get;set; } = default!;
        public bool DefaultMemoryAccounting { get;set; } = default!;
        public bool DefaultTasksAccounting { get;set; } = default!;
        /// <summary>
        /// Each resource limit comes as a pair: a plain value followed by its …Soft counterpart,
        /// both ulong.
        /// </summary>
        public ulong DefaultLimitCPU { get;set; } = default!;
        public ulong DefaultLimitCPUSoft { get;set; } = default!;
        public ulong DefaultLimitFSIZE { get;set; } = default!;
        public ulong DefaultLimitFSIZESoft { get;set; } = default!;
        public ulong DefaultLimitDATA { get;set; } = default!;
        public ulong DefaultLimitDATASoft { get;set; } = default!;
        public ulong DefaultLimitSTACK { get;set; } = default!;
        public ulong DefaultLimitSTACKSoft { get;set; } = default!;
        public ulong DefaultLimitCORE { get;set; } = default!;
        public ulong DefaultLimitCORESoft { get;set; } = default!;
        public ulong DefaultLimitRSS { get;set; } = default!;
        public ulong DefaultLimitRSSSoft { get;set; } = default!;
        public ulong DefaultLimitNOFILE { get;set; } = default!;
        public ulong DefaultLimitNOFILESoft { get;set; } = default!;
        public ulong DefaultLimitAS { get;set; } = default!;
        public ulong DefaultLimitASSoft { get;set; } = default!;
        public ulong DefaultLimitNPROC { get;set; } = default!;
        public ulong DefaultLimitNPROCSoft { get;set; } = default!;
        public ulong DefaultLimitMEMLOCK { get;set; } = default!;
        public ulong DefaultLimitMEMLOCKSoft { get;set; } = default!;
        public ulong DefaultLimitLOCKS { get;set; } = default!;
        public ulong DefaultLimitLOCKSSoft { get;set; } = default!;
        public ulong DefaultLimitSIGPENDING { get;set; } = default!;
        public ulong DefaultLimitSIGPENDINGSoft { get;set; } = default!;
        public ulong DefaultLimitMSGQUEUE { get;set; } = default!;
        public ulong DefaultLimitMSGQUEUESoft { get;set; } = default!;
        public ulong DefaultLimitNICE { get;set; } = default!;
        public ulong DefaultLimitNICESoft { get;set; } = default!;
        public ulong DefaultLimitRTPRIO { get;set; } = default!;
        public ulong DefaultLimitRTPRIOSoft { get;set; } = default!;
        public ulong DefaultLimitRTTIME { get;set; } = default!;
        public ulong DefaultLimitRTTIMESoft { get;set; } = default!;
        public ulong DefaultTasksMax { get;set; } = default!;
        public ulong TimerSlackNSec { get;set; } = default!;
        public string DefaultOOMPolicy { get;set; } = default!;
        public string CtrlAltDelBurstAction { get;set; } = default!;
    }

    /// <summary>
    /// A static holder with one field per value or reply shape the proxy decodes. Each field's
    /// generic argument spells out the exact tuple or array shape it yields.
    /// </summary>
    private static class Readers
    {
        public static MessageValueReader<string> StringReader;
        public static MessageValueReader<ulong> UInt64Reader;
        public static MessageValueReader<uint> UInt32Reader;
        public static MessageValueReader<double> DoubleReader;
        public static MessageValueReader<string[]> StringArrayReader;
        public static MessageValueReader<bool> BoolReader;
        public static MessageValueReader<byte> ByteReader;
        /// <summary>
        /// Decodes property-change notifications into the properties class above, so its shape must
        /// follow that class.
        /// </summary>
        public static MessageValueReader<PropertyChanges<global::Tmds.DBus.SourceGenerator.OrgFreedesktopSystemd1ManagerProxy.OrgFreedesktopSystemd1ManagerProperties>> PropertyChangesReader;
        public static MessageValueReader<ObjectPath> ObjectPathReader;
        /// <summary>
        /// A five-element tuple followed by an array whose elements are themselves five-element
        /// tuples of the same types.
        /// </summary>
        public static MessageValueReader<(uint, ObjectPath, string, ObjectPath, string, (uint, ObjectPath, string, ObjectPath, string)[])> EnqueueUnitJobResultReader;
        public static MessageValueReader<(string, uint, string)[]> UnitProcessListReader;
        public static MessageValueReader<(uint, string, string, string, ObjectPath, ObjectPath)[]> JobListReader;
        /// <summary>
        /// An array of eight-element tuples whose last element is a nested three-element tuple.
        /// </summary>
        public static MessageValueReader<(string, string, string, string, string, string, ObjectPath, (uint, string, ObjectPath))[]> UnitListReader;
        /// <summary>
        /// StringResultReader shares its string type with StringReader, and other fields likewise
        /// share types: string[], uint and bool. Choose among them by field name, because the type
        /// alone does not tell them apart.
        /// </summary>
        public static MessageValueReader<string> StringResultReader;
        /// <summary>
        /// Yields a SafeFileHandle, so whoever receives the handle owns it and must dispose it to
        /// release the descriptor.
        /// </summary>
        public static MessageValueReader<SafeFileHandle> UnixFdReader;
        public static MessageValueReader<ObjectPath[]> ObjectPathArrayReader;
        public static MessageValueReader<(string, string)[]> UnitFileListReader;
        /// <summary>
        /// A bool followed by an array of string triples, the same triple shape that
        /// UnitFileChangeListReader decodes on its own.
        /// </summary>
        public static MessageValueReader<(bool, (string, string, string)[])> UnitFileInstallResultReader;
        public static MessageValueReader<(string, string, string)[]> UnitFileChangeListReader;
        public static MessageValueReader<string[]> StringArrayResultReader;
        public static MessageValueReader<uint> UInt32ResultReader;
        public static MessageValueReader<(uint, string)[]> DynamicUserListReader;
        public static MessageValueReader<(string, ObjectPath)> StringObjectPathReader;
        public static MessageValueReader<(uint, ObjectPath, string)> UInt32ObjectPathStringReader;
        public static MessageValueReader<(uint, ObjectPath, string, string)> UInt32ObjectPathTwoStringsReader;
        /// <summary>
        /// Six ulong values returned together as one tuple.
        /// </summary>
        public static MessageValueReader<(ulong, ulong, ulong, ulong, ulong, ulong)> SixUInt64Reader;
        public static MessageValueReader<bool> BoolResultReader;
    };

    /// <summary>
    /// Auto layout lets the runtime order and pack the fields as it sees fit. No code may depend on
    /// field offsets or hand these structs to native code expecting sequential layout.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct GetUnitArgs
    {
        /// <summary>
        /// Each …Args struct pairs the proxy instance with the call's arguments, so the whole call
        /// can travel as one value.
        /// </summary>
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct GetUnitByPIDArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public uint pid;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct GetUnitByInvocationIDArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        /// <summary>
        /// The invocation ID travels as raw bytes, and nothing in this struct checks its length.
        /// </summary>
        public byte[] invocationId;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct GetUnitByControlGroupArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string cgroup;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct LoadUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct StartUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        /// <summary>
        /// The mode is carried as a plain string with no validation here, which holds for every
        /// mode field below.
        /// </summary>
        public string mode;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct StartUnitReplaceArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string oldUnit;
        public string newUnit;
        public string mode;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct StopUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        public string mode;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ReloadUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        public string mode;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct RestartUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        public string mode;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct TryRestartUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        public string mode;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ReloadOrRestartUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        public string mode;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ReloadOrTryRestartUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        public string mode;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct EnqueueUnitJobArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        public string jobType;
        /// <summary>
        /// The job type and the job mode are two separate strings, in that order.
        /// </summary>
        public string jobMode;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct KillUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        public string whom;
        /// <summary>
        /// The signal number is a signed int, so negative values are representable here.
        /// </summary>
        public int signal;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct CleanUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        /// <summary>
        /// The mask is a string array that may be empty, and it is kept as given.
        /// </summary>
        public string[] mask;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct FreezeUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ThawUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ResetFailedUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct SetUnitPropertiesArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        /// <summary>
        /// A bool that travels next to the name, ahead of the property list.
        /// </summary>
        public bool runtime;
        /// <summary>
        /// Key and variant pairs kept in array order. A key may appear more than once, since
        /// nothing here deduplicates.
        /// </summary>
        public (string Key, VariantValue Value)[] properties;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct BindMountUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        public string source;
        public string destination;
        public bool readOnly;
        /// <summary>
        /// The bind-mount arguments end in two bools: readOnly comes before mkdir.
        /// </summary>
        public bool mkdir;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct MountImageUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        public string source;
        public string destination;
        public bool readOnly;
        public bool mkdir;
        /// <summary>
        /// The same leading fields as BindMountUnitArgs, plus an array of Type and Options string
        /// pairs.
        /// </summary>
        public (string Type, string Options)[] options;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct RefUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct UnrefUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct StartTransientUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
        public string mode;
        public (string Key, VariantValue Value)[] properties;
        /// <summary>
        /// Auxiliary units, each with its own key and variant list, sent alongside the main unit's
        /// properties.
        /// </summary>
        public (string Unit, (string Key, VariantValue Value)[] Properties)[] aux;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct GetUnitProcessesArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct AttachProcessesToUnitArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string unitName;
        public string subcgroup;
        /// <summary>
        /// Process IDs as uint, together with the target unit and a sub-cgroup string.
        /// </summary>
        public uint[] pids;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct AbandonScopeArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string name;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct GetJobArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        /// <summary>
        /// Job lookups and cancellation take a single uint job id.
        /// </summary>
        public uint id;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct GetJobAfterArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public uint id;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct GetJobBeforeArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public uint id;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct CancelJobArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public uint id;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct SetShowStatusArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string mode;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ListUnitsFilteredArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        /// <summary>
        /// The state filter used when listing units. ListUnitsByPatternsArgs adds a patterns array
        /// next to it.
        /// </summary>
        public string[] states;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ListUnitsByPatternsArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] states;
        public string[] patterns;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ListUnitsByNamesArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] names;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct SwitchRootArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string newRoot;
        public string init;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct SetEnvironmentArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] assignments;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct UnsetEnvironmentArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] names;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct UnsetAndSetEnvironmentArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] names;
        /// <summary>
        /// Carries both the names to unset and the assignments to set in one call.
        /// </summary>
        public string[] assignments;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ListUnitFilesByPatternsArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] states;
        public string[] patterns;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct GetUnitFileStateArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string file;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct EnableUnitFilesArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] files;
        public bool runtime;
        public bool force;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct DisableUnitFilesArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] files;
        public bool runtime;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct EnableUnitFilesWithFlagsArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] files;
        /// <summary>
        /// A single ulong flags value takes the place of the runtime and force booleans used by
        /// EnableUnitFilesArgs.
        /// </summary>
        public ulong flags;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct DisableUnitFilesWithFlagsArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] files;
        public ulong flags;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ReenableUnitFilesArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] files;
        public bool runtime;
        public bool force;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct LinkUnitFilesArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] files;
        public bool runtime;
        public bool force;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct PresetUnitFilesArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] files;
        public bool runtime;
        public bool force;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct PresetUnitFilesWithModeArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] files;
        public string mode;
        public bool runtime;
        /// <summary>
        /// The mode string comes after the files and before the runtime and force booleans.
        /// </summary>
        public bool force;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct MaskUnitFilesArgs
    {
        public OrgFreedesktopSystemd1ManagerProxy proxy;
        public string[] files;
        public bool runtime;
        public bool force;
    }

    /// <summary>
    /// Holds mode, runtime and force, which CreatePresetAllUnitFilesMessage writes as "sbb". Unlike
    /// the …Args structs, this and the structs below hold no proxy field, because the Create
    /// methods read the proxy's own members.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct bv { public string mode; public bool runtime; public bool force; }
    /// <summary>
    /// Holds files, target, type, runtime and force, matching the "asssbb" order of
    /// CreateAddDependencyUnitFilesMessage.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct bw { public string[] files; public string target; public string type; public bool runtime; public bool force; }
    /// <summary>
    /// Holds a name and a runtime flag, written as "sb".
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct bx { public string name; public bool runtime; }
    /// <summary>
    /// Holds a single byte, written as "y".
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct bz { public byte number; }
    /// <summary>
    /// Holds a single name string, written as "s".
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct ca { public string name; }
    /// <summary>
    /// Holds a single uid, written as "u".
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct cb { public uint uid; }

    /// <summary>
    /// Takes the struct by ref to avoid copying it. The method only reads args and never changes
    /// the caller's value.
    /// </summary>
    private MessageBuffer CreatePresetAllUnitFilesMessage(ref bv args)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        // The signature "sbb" declares a string and two bools. The writes below must follow that
        // exact order and those exact types, or the message body will not match its header.
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "PresetAllUnitFiles",
            signature: "sbb");
        // The mode is written first, for the 's', then runtime and force fill the two 'b' slots in
        // that order.
        writer.WriteNullableString(args.mode);
        writer.WriteBool(args.runtime);
        writer.WriteBool(args.force);
        // The buffer is taken from the writer before Dispose, because the writer's content is no
        // longer available once it has been disposed.
        MessageBuffer message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Serializes five arguments against "asssbb": 'as' takes files, the two 's' slots take target
    /// then type, and the two 'b' slots take runtime then force.
    /// </summary>
    private MessageBuffer CreateAddDependencyUnitFilesMessage(ref bw args)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "AddDependencyUnitFiles",
            signature: "asssbb");
        // Writes the whole string array as one 'as' value, count included, so an empty array is
        // still a valid argument.
        writer.WriteArray_as(args.files);
        writer.WriteNullableString(args.target);
        writer.WriteNullableString(args.type);
        writer.WriteBool(args.runtime);
        writer.WriteBool(args.force);
        MessageBuffer message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    private MessageBuffer CreateGetUnitFileLinksMessage(ref bx args)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        // The signature "sb" means a name followed by a runtime bool.
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "GetUnitFileLinks",
            signature: "sb");
        writer.WriteNullableString(args.name);
        writer.WriteBool(args.runtime);
        MessageBuffer message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Writes exactly one 'y' byte. For example, a number of 3 goes out as the single byte 3.
    /// </summary>
    private MessageBuffer CreateSetExitCodeMessage(ref bz args)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "SetExitCode",
            signature: "y");
        writer.WriteByte(args.number);
        MessageBuffer message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Sends a one-string body under the signature "s".
    /// </summary>
    private MessageBuffer CreateLookupDynamicUserByNameMessage(ref ca args)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "LookupDynamicUserByName",
            signature: "s");
        writer.WriteNullableString(args.name);
        MessageBuffer message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Sends a one-uint body under the signature "u". For example, a uid of 1000 is written as a
    /// 32-bit unsigned value.
    /// </summary>
    private MessageBuffer CreateLookupDynamicUserByUIDMessage(ref cb args)
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "LookupDynamicUserByUID",
            signature: "u");
        writer.WriteUInt32(args.uid);
        MessageBuffer message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }

    /// <summary>
    /// Takes no arguments. The header is written without a signature and no body values follow.
    /// </summary>
    private MessageBuffer CreateGetDynamicUsersMessage()
    {
        MessageWriter writer = _connection.GetMessageWriter();
        writer.WriteMethodCallHeader(
            destination: _destination,
            path: _path,
            @interface: Interface,
            member: "GetDynamicUsers");
        // Even with an empty body, the same CreateMessage-then-Dispose order applies.
        MessageBuffer message = writer.CreateMessage();
        writer.Dispose();
        return message;
    }
}
