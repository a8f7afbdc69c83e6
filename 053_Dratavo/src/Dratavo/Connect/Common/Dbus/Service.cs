/*
 * Exposes one systemd service unit object over D-Bus through the Tmds.DBus protocol layer, turning
 * C# calls into method-call messages and reply bodies into typed values. Method calls such as
 * BindMount or AttachProcesses, and single-property reads, go through private builders that write
 * a header and arguments with a fresh MessageWriter. The resulting MessageBuffer is handed to the
 * connection's CallMethodAsync together with a static reader for the reply. Bulk reads use
 * Properties.GetAll, and change notifications are subscribed through the connection and parsed by
 * ServiceProperties.ReadFrom. The connection, bus name and object path given to the constructor
 * are shared by all of these paths.
 */
#nullable enable
#pragma warning disable CS1591, IDE1006, IDE1006
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Dratavo.Connect.Common.Dbus
{
    /// <summary>
    /// Auto-generated client proxy class for D-Bus interface Service.
    /// </summary>
    internal sealed class Service : DBusObject
    {
        /// <summary>
        /// The interface name is used in three places: as the interface in the BindMount,
        /// MountImage, GetProcesses and AttachProcesses headers, as the first argument of the
        /// Properties Get and GetAll requests, and as the interface handed to the connection when
        /// watching changes. Editing it moves all three at once, so every request here would then
        /// name the new interface.
        /// </summary>
        public const string DBusInterfaceName = "org.freedesktop.systemd1.Service";
        /// <summary>
        /// Adds nothing beyond forwarding to DBusObject. The base class's Connection, Destination
        /// and Path properties are what every message builder and watch call below reads, so one
        /// instance is bound to exactly one remote object on one connection.
        /// </summary>
        public Service(DBusConnection connection, string destination, ObjectPath path) : base(connection, destination, path)
        {}

        /// <summary>
        /// Sends the BindMount call and completes when the reply arrives. The non-generic
        /// CallMethodAsync reads no return value, so the task carries only completion or the
        /// failure the connection reports. No argument is checked here: empty or relative paths
        /// travel as given, and the remote side decides what to do with them.
        /// </summary>
        public Task BindMountAsync(string source, string destination, bool readOnly, bool mkdir)
            => Connection.CallMethodAsync(CreateBindMountMessage(source, destination, readOnly, mkdir));
        /// <summary>
        /// Works like BindMountAsync but adds a fifth argument, a list of string pairs. The method
        /// is expression-bodied and not async, so CreateMountImageMessage runs before
        /// CallMethodAsync. Any exception raised while writing the options is therefore thrown
        /// directly to the caller rather than stored in the returned task.
        /// </summary>
        public Task MountImageAsync(string source, string destination, bool readOnly, bool mkdir, (string,string)[] options)
            => Connection.CallMethodAsync(CreateMountImageMessage(source, destination, readOnly, mkdir, options));
        /// <summary>
        /// Sends GetProcesses with an empty body and turns the reply into an array of (string,
        /// uint, string) triples through BodyReaders.Read_arsusz. The reader lambda is static and
        /// is passed this instance as its state argument. It builds its result from the message
        /// alone, so the outcome depends on nothing stored in the proxy.
        /// </summary>
        public Task<(string, uint, string)[]> GetProcessesAsync()
            => Connection.CallMethodAsync<(string,uint,string)[]>(CreateGetProcessesMessage(), static (Message m, object? s) => BodyReaders.Read_arsusz(m), this);
        /// <summary>
        /// Attaches the given process IDs under the named sub-group in one request. The uint array
        /// goes on the wire as a single D-Bus array argument, so a list of three PIDs is one
        /// argument, not three. Completion means the remote side replied without error; no per-PID
        /// result comes back.
        /// </summary>
        public Task AttachProcessesAsync(string subcgroup, uint[] pids)
            => Connection.CallMethodAsync(CreateAttachProcessesMessage(subcgroup, pids));
        
        /// <summary>
        /// Reads the Type property with one Properties.Get round trip. Every getter from here down
        /// follows the same pattern. CreateGetPropertyMessage builds Get(DBusInterfaceName,
        /// "Type"), and the reply is handed to a BodyReaders method whose return type matches the
        /// C# return type. That method's result becomes the task value.
        /// </summary>
        public Task<string> GetTypeAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("Type"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// The property name is sent verbatim, so its spelling and case must match the remote
        /// property exactly; no local list of valid names exists.
        /// </summary>
        public Task<string> GetRestartAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("Restart"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetPIDFileAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("PIDFile"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetNotifyAccessAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("NotifyAccess"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// Returns the 64-bit unsigned value exactly as read, with no scaling and no conversion to
        /// TimeSpan. Callers that need another unit must convert it themselves, and the same holds
        /// for the other ulong getters that follow, such as the timeout and watchdog ones.
        /// </summary>
        public Task<ulong> GetRestartUSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("RestartUSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetTimeoutStartUSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("TimeoutStartUSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetTimeoutStopUSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("TimeoutStopUSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetTimeoutAbortUSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("TimeoutAbortUSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// String-valued settings like this come back as raw text. No mapping to an enum or check
        /// against known values happens here; that is left to the caller.
        /// </summary>
        public Task<string> GetTimeoutStartFailureModeAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("TimeoutStartFailureMode"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetTimeoutStopFailureModeAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("TimeoutStopFailureMode"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<ulong> GetRuntimeMaxUSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("RuntimeMaxUSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetWatchdogUSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("WatchdogUSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// This value and its Monotonic counterpart below are fetched by separate requests. Reading
        /// both costs two round trips, and nothing here ties them to the same moment on the service
        /// side.
        /// </summary>
        public Task<ulong> GetWatchdogTimestampAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("WatchdogTimestamp"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetWatchdogTimestampMonotonicAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("WatchdogTimestampMonotonic"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// Boolean settings go through BodyReaders.Read_v_b. No fallback value is supplied here;
        /// the returned bool is whatever that reader produces from the reply.
        /// </summary>
        public Task<bool> GetRootDirectoryStartOnlyAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("RootDirectoryStartOnly"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetRemainAfterExitAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("RemainAfterExit"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetGuessMainPIDAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("GuessMainPID"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        /// <summary>
        /// Returns a pair of int arrays taken from one structure. The same tuple type and
        /// Read_v_raiaiz reader also serve RestartForceExitStatus and SuccessExitStatus below. The
        /// two arrays are separate lists, and nothing here pairs their elements or compares their
        /// lengths.
        /// </summary>
        public Task<(int[],int[])> GetRestartPreventExitStatusAsync()
            => Connection.CallMethodAsync<(int[],int[])>(CreateGetPropertyMessage("RestartPreventExitStatus"), static (Message m, object? s) => BodyReaders.Read_v_raiaiz(m), this);
        
        public Task<(int[],int[])> GetRestartForceExitStatusAsync()
            => Connection.CallMethodAsync<(int[],int[])>(CreateGetPropertyMessage("RestartForceExitStatus"), static (Message m, object? s) => BodyReaders.Read_v_raiaiz(m), this);
        
        public Task<(int[],int[])> GetSuccessExitStatusAsync()
            => Connection.CallMethodAsync<(int[],int[])>(CreateGetPropertyMessage("SuccessExitStatus"), static (Message m, object? s) => BodyReaders.Read_v_raiaiz(m), this);
        
        /// <summary>
        /// Process IDs and counters in this stretch are typed uint to match Read_v_u. A result of 0
        /// is passed through like any other number and is not turned into null or an absent value.
        /// </summary>
        public Task<uint> GetMainPIDAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("MainPID"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<uint> GetControlPIDAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("ControlPID"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<string> GetBusNameAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("BusName"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<uint> GetFileDescriptorStoreMaxAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("FileDescriptorStoreMax"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<uint> GetNFileDescriptorStoreAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("NFileDescriptorStore"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<string> GetStatusTextAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("StatusText"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// StatusErrno is read as a signed int through Read_v_i, unlike the uint PIDs above, so
        /// negative numbers reach the caller unchanged.
        /// </summary>
        public Task<int> GetStatusErrnoAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("StatusErrno"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<string> GetResultAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("Result"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetReloadResultAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("ReloadResult"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetCleanResultAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("CleanResult"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetUSBFunctionDescriptorsAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("USBFunctionDescriptors"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetUSBFunctionStringsAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("USBFunctionStrings"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<uint> GetUIDAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("UID"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<uint> GetGIDAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("GID"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        /// <summary>
        /// Counters such as this one are read on demand and never cached in the proxy. Two calls in
        /// a row can therefore return different numbers if the service updated the value in
        /// between.
        /// </summary>
        public Task<uint> GetNRestartsAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("NRestarts"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<string> GetOOMPolicyAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("OOMPolicy"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// The start and exit timestamps, with their Monotonic variants, are four separate Get
        /// requests. Computing a duration from two of them uses values read at different moments.
        /// </summary>
        public Task<ulong> GetExecMainStartTimestampAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("ExecMainStartTimestamp"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetExecMainStartTimestampMonotonicAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("ExecMainStartTimestampMonotonic"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetExecMainExitTimestampAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("ExecMainExitTimestamp"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetExecMainExitTimestampMonotonicAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("ExecMainExitTimestampMonotonic"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<uint> GetExecMainPIDAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("ExecMainPID"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        /// <summary>
        /// ExecMainCode and ExecMainStatus below are separate requests, both signed ints. Reading
        /// them as a pair is not atomic.
        /// </summary>
        public Task<int> GetExecMainCodeAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("ExecMainCode"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<int> GetExecMainStatusAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("ExecMainStatus"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        /// <summary>
        /// ExecCondition arrives as an array of eight-field tuples: a string, a string array, a
        /// bool, four ulongs and a nested (uint, int, int) triple. The generic type argument and
        /// the type returned by Read_v_arsasbttttuiiz must match, or the lambda does not compile,
        /// so changing one requires changing the other.
        /// </summary>
        public Task<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecConditionAsync()
            => Connection.CallMethodAsync<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecCondition"), static (Message m, object? s) => BodyReaders.Read_v_arsasbttttuiiz(m), this);
        
        /// <summary>
        /// The Ex form differs from the plain one only in its third field, a string array instead
        /// of a bool, which is why it uses Read_v_arsasasttttuiiz. Every Exec property below comes
        /// as such a plain and Ex pair, and each member of a pair costs its own round trip.
        /// </summary>
        public Task<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecConditionExAsync()
            => Connection.CallMethodAsync<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecConditionEx"), static (Message m, object? s) => BodyReaders.Read_v_arsasasttttuiiz(m), this);
        
        public Task<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecStartPreAsync()
            => Connection.CallMethodAsync<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecStartPre"), static (Message m, object? s) => BodyReaders.Read_v_arsasbttttuiiz(m), this);
        
        public Task<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecStartPreExAsync()
            => Connection.CallMethodAsync<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecStartPreEx"), static (Message m, object? s) => BodyReaders.Read_v_arsasasttttuiiz(m), this);
        
        /// <summary>
        /// ExecStart uses the same eight-field shape as ExecCondition. The nested triple is
        /// returned as its own tuple inside each entry, not flattened into the outer tuple.
        /// </summary>
        public Task<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecStartAsync()
            => Connection.CallMethodAsync<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecStart"), static (Message m, object? s) => BodyReaders.Read_v_arsasbttttuiiz(m), this);
        
        public Task<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecStartExAsync()
            => Connection.CallMethodAsync<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecStartEx"), static (Message m, object? s) => BodyReaders.Read_v_arsasasttttuiiz(m), this);
        
        public Task<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecStartPostAsync()
            => Connection.CallMethodAsync<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecStartPost"), static (Message m, object? s) => BodyReaders.Read_v_arsasbttttuiiz(m), this);
        
        public Task<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecStartPostExAsync()
            => Connection.CallMethodAsync<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecStartPostEx"), static (Message m, object? s) => BodyReaders.Read_v_arsasasttttuiiz(m), this);
        
        public Task<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecReloadAsync()
            => Connection.CallMethodAsync<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecReload"), static (Message m, object? s) => BodyReaders.Read_v_arsasbttttuiiz(m), this);
        
        public Task<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecReloadExAsync()
            => Connection.CallMethodAsync<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecReloadEx"), static (Message m, object? s) => BodyReaders.Read_v_arsasasttttuiiz(m), this);
        
        /// <summary>
        /// The stop-side Exec properties repeat the plain and Ex pattern. Switching a caller from
        /// one form to the other changes the third tuple element from bool to string[], so code
        /// that destructures the tuple must change too.
        /// </summary>
        public Task<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecStopAsync()
            => Connection.CallMethodAsync<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecStop"), static (Message m, object? s) => BodyReaders.Read_v_arsasbttttuiiz(m), this);
        
        public Task<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecStopExAsync()
            => Connection.CallMethodAsync<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecStopEx"), static (Message m, object? s) => BodyReaders.Read_v_arsasasttttuiiz(m), this);
        
        public Task<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecStopPostAsync()
            => Connection.CallMethodAsync<(string,string[],bool,ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecStopPost"), static (Message m, object? s) => BodyReaders.Read_v_arsasbttttuiiz(m), this);
        
        public Task<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]> GetExecStopPostExAsync()
            => Connection.CallMethodAsync<(string,string[],string[],ulong,ulong,ulong,ulong,(uint,int,int))[]>(CreateGetPropertyMessage("ExecStopPostEx"), static (Message m, object? s) => BodyReaders.Read_v_arsasasttttuiiz(m), this);
        
        /// <summary>
        /// Slice and ControlGroup are plain strings passed through without any path parsing or
        /// normalisation here.
        /// </summary>
        public Task<string> GetSliceAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("Slice"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetControlGroupAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("ControlGroup"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// Memory figures are returned as raw ulongs. This code translates no special value, so
        /// whatever number the service reports, including one it uses to mean "unset", reaches the
        /// caller as a plain number.
        /// </summary>
        public Task<ulong> GetMemoryCurrentAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("MemoryCurrent"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetMemoryAvailableAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("MemoryAvailable"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetCPUUsageNSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("CPUUsageNSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// Byte-array properties are returned exactly as received. No bit unpacking or other
        /// interpretation of the bytes happens here.
        /// </summary>
        public Task<byte[]> GetEffectiveCPUsAsync()
            => Connection.CallMethodAsync<byte[]>(CreateGetPropertyMessage("EffectiveCPUs"), static (Message m, object? s) => BodyReaders.Read_v_ay(m), this);
        
        public Task<byte[]> GetEffectiveMemoryNodesAsync()
            => Connection.CallMethodAsync<byte[]>(CreateGetPropertyMessage("EffectiveMemoryNodes"), static (Message m, object? s) => BodyReaders.Read_v_ay(m), this);
        
        public Task<ulong> GetTasksCurrentAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("TasksCurrent"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// Each traffic counter is its own Get request, so adding ingress and egress figures takes
        /// several calls whose values are read at slightly different moments. GetPropertiesAsync
        /// fetches the interface's properties in one GetAll reply instead.
        /// </summary>
        public Task<ulong> GetIPIngressBytesAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("IPIngressBytes"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetIPIngressPacketsAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("IPIngressPackets"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetIPEgressBytesAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("IPEgressBytes"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetIPEgressPacketsAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("IPEgressPackets"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetIOReadBytesAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("IOReadBytes"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetIOReadOperationsAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("IOReadOperations"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetIOWriteBytesAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("IOWriteBytes"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetIOWriteOperationsAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("IOWriteOperations"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<bool> GetDelegateAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("Delegate"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        /// <summary>
        /// String lists come back as string[] via Read_v_as. The order of the array is whatever the
        /// reader produces, and this code removes no duplicates.
        /// </summary>
        public Task<string[]> GetDelegateControllersAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("DelegateControllers"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<bool> GetCPUAccountingAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("CPUAccounting"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        /// <summary>
        /// Weights and shares are ulongs with no range check here, so any value the service
        /// reports, large or small, is returned unchanged.
        /// </summary>
        public Task<ulong> GetCPUWeightAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("CPUWeight"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetStartupCPUWeightAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("StartupCPUWeight"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetCPUSharesAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("CPUShares"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetStartupCPUSharesAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("StartupCPUShares"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetCPUQuotaPerSecUSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("CPUQuotaPerSecUSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetCPUQuotaPeriodUSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("CPUQuotaPeriodUSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// AllowedCPUs and AllowedMemoryNodes below are returned as raw bytes like the Effective
        /// variants above. Comparing the allowed and effective forms means comparing byte arrays
        /// the caller fetched with separate calls.
        /// </summary>
        public Task<byte[]> GetAllowedCPUsAsync()
            => Connection.CallMethodAsync<byte[]>(CreateGetPropertyMessage("AllowedCPUs"), static (Message m, object? s) => BodyReaders.Read_v_ay(m), this);
        
        public Task<byte[]> GetAllowedMemoryNodesAsync()
            => Connection.CallMethodAsync<byte[]>(CreateGetPropertyMessage("AllowedMemoryNodes"), static (Message m, object? s) => BodyReaders.Read_v_ay(m), this);
        
        public Task<bool> GetIOAccountingAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("IOAccounting"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<ulong> GetIOWeightAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("IOWeight"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetStartupIOWeightAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("StartupIOWeight"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// (string, ulong) pairs read by Read_v_arstz. The same tuple type and reader serve every
        /// per-device IO and BlockIO list in this stretch, from IODeviceWeight through
        /// BlockIOWriteBandwidth. This code does no sorting or keying by device, so repeated
        /// strings stay as separate entries.
        /// </summary>
        public Task<(string,ulong)[]> GetIODeviceWeightAsync()
            => Connection.CallMethodAsync<(string,ulong)[]>(CreateGetPropertyMessage("IODeviceWeight"), static (Message m, object? s) => BodyReaders.Read_v_arstz(m), this);
        
        public Task<(string,ulong)[]> GetIOReadBandwidthMaxAsync()
            => Connection.CallMethodAsync<(string,ulong)[]>(CreateGetPropertyMessage("IOReadBandwidthMax"), static (Message m, object? s) => BodyReaders.Read_v_arstz(m), this);
        
        public Task<(string,ulong)[]> GetIOWriteBandwidthMaxAsync()
            => Connection.CallMethodAsync<(string,ulong)[]>(CreateGetPropertyMessage("IOWriteBandwidthMax"), static (Message m, object? s) => BodyReaders.Read_v_arstz(m), this);
        
        public Task<(string,ulong)[]> GetIOReadIOPSMaxAsync()
            => Connection.CallMethodAsync<(string,ulong)[]>(CreateGetPropertyMessage("IOReadIOPSMax"), static (Message m, object? s) => BodyReaders.Read_v_arstz(m), this);
        
        public Task<(string,ulong)[]> GetIOWriteIOPSMaxAsync()
            => Connection.CallMethodAsync<(string,ulong)[]>(CreateGetPropertyMessage("IOWriteIOPSMax"), static (Message m, object? s) => BodyReaders.Read_v_arstz(m), this);
        
        public Task<(string,ulong)[]> GetIODeviceLatencyTargetUSecAsync()
            => Connection.CallMethodAsync<(string,ulong)[]>(CreateGetPropertyMessage("IODeviceLatencyTargetUSec"), static (Message m, object? s) => BodyReaders.Read_v_arstz(m), this);
        
        /// <summary>
        /// The BlockIO getters mirror the IO ones in shape: bool for accounting, ulong for weights
        /// and (string, ulong)[] for per-device lists. Each one is still a separate property
        /// request.
        /// </summary>
        public Task<bool> GetBlockIOAccountingAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("BlockIOAccounting"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<ulong> GetBlockIOWeightAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("BlockIOWeight"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetStartupBlockIOWeightAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("StartupBlockIOWeight"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<(string,ulong)[]> GetBlockIODeviceWeightAsync()
            => Connection.CallMethodAsync<(string,ulong)[]>(CreateGetPropertyMessage("BlockIODeviceWeight"), static (Message m, object? s) => BodyReaders.Read_v_arstz(m), this);
        
        public Task<(string,ulong)[]> GetBlockIOReadBandwidthAsync()
            => Connection.CallMethodAsync<(string,ulong)[]>(CreateGetPropertyMessage("BlockIOReadBandwidth"), static (Message m, object? s) => BodyReaders.Read_v_arstz(m), this);
        
        public Task<(string,ulong)[]> GetBlockIOWriteBandwidthAsync()
            => Connection.CallMethodAsync<(string,ulong)[]>(CreateGetPropertyMessage("BlockIOWriteBandwidth"), static (Message m, object? s) => BodyReaders.Read_v_arstz(m), this);
        
        public Task<bool> GetMemoryAccountingAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("MemoryAccounting"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<ulong> GetDefaultMemoryLowAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("DefaultMemoryLow"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetDefaultMemoryMinAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("DefaultMemoryMin"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// MemoryMin, MemoryLow, MemoryHigh, MemoryMax and MemorySwapMax are fetched one at a time.
        /// Nothing here checks their relative order, so the caller sees whatever combination the
        /// service reports.
        /// </summary>
        public Task<ulong> GetMemoryMinAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("MemoryMin"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetMemoryLowAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("MemoryLow"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetMemoryHighAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("MemoryHigh"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetMemoryMaxAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("MemoryMax"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetMemorySwapMaxAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("MemorySwapMax"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetMemoryLimitAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("MemoryLimit"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// DevicePolicy is raw text, while the DeviceAllow list below holds string pairs; the two
        /// are independent requests.
        /// </summary>
        public Task<string> GetDevicePolicyAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("DevicePolicy"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// (string, string) pairs read by Read_v_arssz. The same reader is reused for BPFProgram,
        /// RootImageOptions, LoadCredential and TemporaryFileSystem further down, so all of them
        /// share this one result shape.
        /// </summary>
        public Task<(string,string)[]> GetDeviceAllowAsync()
            => Connection.CallMethodAsync<(string,string)[]>(CreateGetPropertyMessage("DeviceAllow"), static (Message m, object? s) => BodyReaders.Read_v_arssz(m), this);
        
        public Task<bool> GetTasksAccountingAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("TasksAccounting"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        /// <summary>
        /// TasksMax is a ulong, like TasksCurrent above. Both are read separately, so a
        /// current-versus-max comparison uses two moments.
        /// </summary>
        public Task<ulong> GetTasksMaxAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("TasksMax"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<bool> GetIPAccountingAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("IPAccounting"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        /// <summary>
        /// Each entry is (int, byte[], uint), read by Read_v_ariayuz. The byte array is passed
        /// through with no interpretation or length check here, and IPAddressDeny below uses the
        /// identical shape.
        /// </summary>
        public Task<(int,byte[],uint)[]> GetIPAddressAllowAsync()
            => Connection.CallMethodAsync<(int,byte[],uint)[]>(CreateGetPropertyMessage("IPAddressAllow"), static (Message m, object? s) => BodyReaders.Read_v_ariayuz(m), this);
        
        public Task<(int,byte[],uint)[]> GetIPAddressDenyAsync()
            => Connection.CallMethodAsync<(int,byte[],uint)[]>(CreateGetPropertyMessage("IPAddressDeny"), static (Message m, object? s) => BodyReaders.Read_v_ariayuz(m), this);
        
        /// <summary>
        /// Filter paths are returned as a plain string list; this code does not check that the
        /// paths exist.
        /// </summary>
        public Task<string[]> GetIPIngressFilterPathAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("IPIngressFilterPath"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<string[]> GetIPEgressFilterPathAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("IPEgressFilterPath"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<string[]> GetDisableControllersAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("DisableControllers"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<string> GetManagedOOMSwapAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("ManagedOOMSwap"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetManagedOOMMemoryPressureAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("ManagedOOMMemoryPressure"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// ManagedOOMMemoryPressureLimit is a uint, unlike the string settings around it, and is
        /// returned without any scaling.
        /// </summary>
        public Task<uint> GetManagedOOMMemoryPressureLimitAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("ManagedOOMMemoryPressureLimit"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<string> GetManagedOOMPreferenceAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("ManagedOOMPreference"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<(string,string)[]> GetBPFProgramAsync()
            => Connection.CallMethodAsync<(string,string)[]>(CreateGetPropertyMessage("BPFProgram"), static (Message m, object? s) => BodyReaders.Read_v_arssz(m), this);
        
        /// <summary>
        /// Entries of (int, int, ushort, ushort) read by Read_v_ariiqqz. The two trailing fields
        /// are 16-bit unsigned, so values from 0 to 65535 fit with no sign handling, and
        /// SocketBindDeny shares the shape.
        /// </summary>
        public Task<(int,int,ushort,ushort)[]> GetSocketBindAllowAsync()
            => Connection.CallMethodAsync<(int,int,ushort,ushort)[]>(CreateGetPropertyMessage("SocketBindAllow"), static (Message m, object? s) => BodyReaders.Read_v_ariiqqz(m), this);
        
        public Task<(int,int,ushort,ushort)[]> GetSocketBindDenyAsync()
            => Connection.CallMethodAsync<(int,int,ushort,ushort)[]>(CreateGetPropertyMessage("SocketBindDeny"), static (Message m, object? s) => BodyReaders.Read_v_ariiqqz(m), this);
        
        /// <summary>
        /// Environment entries arrive as whole strings. No splitting into names and values happens
        /// here, so parsing each entry is left to the caller.
        /// </summary>
        public Task<string[]> GetEnvironmentAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("Environment"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        /// <summary>
        /// (string, bool) pairs read by Read_v_arsbz. Each bool belongs to the string in the same
        /// tuple, so the pairing stays intact, unlike two parallel arrays.
        /// </summary>
        public Task<(string,bool)[]> GetEnvironmentFilesAsync()
            => Connection.CallMethodAsync<(string,bool)[]>(CreateGetPropertyMessage("EnvironmentFiles"), static (Message m, object? s) => BodyReaders.Read_v_arsbz(m), this);
        
        public Task<string[]> GetPassEnvironmentAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("PassEnvironment"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<string[]> GetUnsetEnvironmentAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("UnsetEnvironment"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        /// <summary>
        /// UMask is returned as a plain uint with no octal formatting; printing it in the usual
        /// form needs an explicit base-8 conversion by the caller.
        /// </summary>
        public Task<uint> GetUMaskAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("UMask"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        /// <summary>
        /// Every resource limit has a hard getter and a Soft getter, and they are separate
        /// requests. Reading both is two round trips, and a change on the service side between them
        /// would not be detected here.
        /// </summary>
        public Task<ulong> GetLimitCPUAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitCPU"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitCPUSoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitCPUSoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitFSIZEAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitFSIZE"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitFSIZESoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitFSIZESoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitDATAAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitDATA"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitDATASoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitDATASoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitSTACKAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitSTACK"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitSTACKSoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitSTACKSoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitCOREAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitCORE"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitCORESoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitCORESoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitRSSAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitRSS"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitRSSSoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitRSSSoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// Limit values are ulongs passed through raw. This code gives no special meaning to large
        /// values, so the caller decides how to read them.
        /// </summary>
        public Task<ulong> GetLimitNOFILEAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitNOFILE"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitNOFILESoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitNOFILESoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitASAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitAS"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitASSoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitASSoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitNPROCAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitNPROC"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitNPROCSoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitNPROCSoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitMEMLOCKAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitMEMLOCK"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitMEMLOCKSoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitMEMLOCKSoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitLOCKSAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitLOCKS"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitLOCKSSoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitLOCKSSoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitSIGPENDINGAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitSIGPENDING"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitSIGPENDINGSoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitSIGPENDINGSoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitMSGQUEUEAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitMSGQUEUE"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitMSGQUEUESoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitMSGQUEUESoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitNICEAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitNICE"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitNICESoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitNICESoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitRTPRIOAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitRTPRIO"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitRTPRIOSoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitRTPRIOSoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitRTTIMEAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitRTTIME"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetLimitRTTIMESoftAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LimitRTTIMESoft"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// Directory and image paths in this stretch are plain strings. Nothing here checks them
        /// against the local filesystem, which may differ from the service's view.
        /// </summary>
        public Task<string> GetWorkingDirectoryAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("WorkingDirectory"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetRootDirectoryAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("RootDirectory"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetRootImageAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("RootImage"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// RootImageOptions uses the same (string, string)[] shape as DeviceAllow. The option pairs
        /// are not merged or deduplicated.
        /// </summary>
        public Task<(string,string)[]> GetRootImageOptionsAsync()
            => Connection.CallMethodAsync<(string,string)[]>(CreateGetPropertyMessage("RootImageOptions"), static (Message m, object? s) => BodyReaders.Read_v_arssz(m), this);
        
        /// <summary>
        /// RootHash and RootHashSignature below are raw byte arrays, while the matching Path
        /// getters return strings; each of the four is its own request.
        /// </summary>
        public Task<byte[]> GetRootHashAsync()
            => Connection.CallMethodAsync<byte[]>(CreateGetPropertyMessage("RootHash"), static (Message m, object? s) => BodyReaders.Read_v_ay(m), this);
        
        public Task<string> GetRootHashPathAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("RootHashPath"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<byte[]> GetRootHashSignatureAsync()
            => Connection.CallMethodAsync<byte[]>(CreateGetPropertyMessage("RootHashSignature"), static (Message m, object? s) => BodyReaders.Read_v_ay(m), this);
        
        public Task<string> GetRootHashSignaturePathAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("RootHashSignaturePath"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetRootVerityAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("RootVerity"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// Entries are (string, bool, (string, string)[]). Each image owns its own inner list of
        /// option pairs, so the result is a jagged structure read in one pass by Read_v_arsbarsszz.
        /// </summary>
        public Task<(string,bool,(string,string)[])[]> GetExtensionImagesAsync()
            => Connection.CallMethodAsync<(string,bool,(string,string)[])[]>(CreateGetPropertyMessage("ExtensionImages"), static (Message m, object? s) => BodyReaders.Read_v_arsbarsszz(m), this);
        
        /// <summary>
        /// MountImages adds a second string before the bool; otherwise it has the same nested shape
        /// as ExtensionImages. The tuple order matches the argument order of MountImageAsync above:
        /// two strings, then the flag, then the option list, although that method sends two bools
        /// rather than one.
        /// </summary>
        public Task<(string,string,bool,(string,string)[])[]> GetMountImagesAsync()
            => Connection.CallMethodAsync<(string,string,bool,(string,string)[])[]>(CreateGetPropertyMessage("MountImages"), static (Message m, object? s) => BodyReaders.Read_v_arssbarsszz(m), this);
        
        /// <summary>
        /// OOMScoreAdjust is a signed int so negative adjustments are kept; CoredumpFilter below is
        /// a ulong returned without splitting into flags.
        /// </summary>
        public Task<int> GetOOMScoreAdjustAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("OOMScoreAdjust"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<ulong> GetCoredumpFilterAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("CoredumpFilter"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<int> GetNiceAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("Nice"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<int> GetIOSchedulingClassAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("IOSchedulingClass"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<int> GetIOSchedulingPriorityAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("IOSchedulingPriority"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        /// <summary>
        /// Scheduling policy and priority are two separate int requests. The numbers are passed
        /// through without mapping to names.
        /// </summary>
        public Task<int> GetCPUSchedulingPolicyAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("CPUSchedulingPolicy"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<int> GetCPUSchedulingPriorityAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("CPUSchedulingPriority"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        /// <summary>
        /// CPUAffinity is raw bytes, and whether it came from NUMA settings is a separate bool
        /// request just below.
        /// </summary>
        public Task<byte[]> GetCPUAffinityAsync()
            => Connection.CallMethodAsync<byte[]>(CreateGetPropertyMessage("CPUAffinity"), static (Message m, object? s) => BodyReaders.Read_v_ay(m), this);
        
        public Task<bool> GetCPUAffinityFromNUMAAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("CPUAffinityFromNUMA"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<int> GetNUMAPolicyAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("NUMAPolicy"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<byte[]> GetNUMAMaskAsync()
            => Connection.CallMethodAsync<byte[]>(CreateGetPropertyMessage("NUMAMask"), static (Message m, object? s) => BodyReaders.Read_v_ay(m), this);
        
        public Task<ulong> GetTimerSlackNSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("TimerSlackNSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<bool> GetCPUSchedulingResetOnForkAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("CPUSchedulingResetOnFork"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetNonBlockingAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("NonBlocking"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<string> GetStandardInputAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("StandardInput"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetStandardInputFileDescriptorNameAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("StandardInputFileDescriptorName"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// StandardInputData is a byte array returned as received, with no text decoding, unlike
        /// the string-typed StandardInput settings around it.
        /// </summary>
        public Task<byte[]> GetStandardInputDataAsync()
            => Connection.CallMethodAsync<byte[]>(CreateGetPropertyMessage("StandardInputData"), static (Message m, object? s) => BodyReaders.Read_v_ay(m), this);
        
        public Task<string> GetStandardOutputAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("StandardOutput"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetStandardOutputFileDescriptorNameAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("StandardOutputFileDescriptorName"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetStandardErrorAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("StandardError"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetStandardErrorFileDescriptorNameAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("StandardErrorFileDescriptorName"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetTTYPathAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("TTYPath"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<bool> GetTTYResetAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("TTYReset"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetTTYVHangupAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("TTYVHangup"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetTTYVTDisallocateAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("TTYVTDisallocate"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        /// <summary>
        /// Syslog priority, level and facility are three ints, each from its own request, and no
        /// combined value is computed here.
        /// </summary>
        public Task<int> GetSyslogPriorityAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("SyslogPriority"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<string> GetSyslogIdentifierAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("SyslogIdentifier"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<bool> GetSyslogLevelPrefixAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("SyslogLevelPrefix"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<int> GetSyslogLevelAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("SyslogLevel"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<int> GetSyslogFacilityAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("SyslogFacility"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<int> GetLogLevelMaxAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("LogLevelMax"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<ulong> GetLogRateLimitIntervalUSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("LogRateLimitIntervalUSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<uint> GetLogRateLimitBurstAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("LogRateLimitBurst"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        /// <summary>
        /// LogExtraFields is an array of byte arrays read by Read_v_aay. Each inner array stays as
        /// bytes and is not converted to text, so any choice of encoding is left to the caller.
        /// </summary>
        public Task<byte[][]> GetLogExtraFieldsAsync()
            => Connection.CallMethodAsync<byte[][]>(CreateGetPropertyMessage("LogExtraFields"), static (Message m, object? s) => BodyReaders.Read_v_aay(m), this);
        
        public Task<string> GetLogNamespaceAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("LogNamespace"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<int> GetSecureBitsAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("SecureBits"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        /// <summary>
        /// The capability sets come back as single ulongs with no splitting into named flags; any
        /// bit tests are done by the caller.
        /// </summary>
        public Task<ulong> GetCapabilityBoundingSetAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("CapabilityBoundingSet"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<ulong> GetAmbientCapabilitiesAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("AmbientCapabilities"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<string> GetUserAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("User"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetGroupAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("Group"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<bool> GetDynamicUserAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("DynamicUser"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetRemoveIPCAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("RemoveIPC"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        /// <summary>
        /// (string, byte[]) pairs read by Read_v_arsayz. The byte payloads are returned as received
        /// and are not converted to strings, unlike the (string, string) pairs of LoadCredential
        /// just below.
        /// </summary>
        public Task<(string,byte[])[]> GetSetCredentialAsync()
            => Connection.CallMethodAsync<(string,byte[])[]>(CreateGetPropertyMessage("SetCredential"), static (Message m, object? s) => BodyReaders.Read_v_arsayz(m), this);
        
        public Task<(string,string)[]> GetLoadCredentialAsync()
            => Connection.CallMethodAsync<(string,string)[]>(CreateGetPropertyMessage("LoadCredential"), static (Message m, object? s) => BodyReaders.Read_v_arssz(m), this);
        
        public Task<string[]> GetSupplementaryGroupsAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("SupplementaryGroups"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<string> GetPAMNameAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("PAMName"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// The path lists from ReadWritePaths through NoExecPaths are independent string arrays.
        /// Nothing here checks for overlap between them.
        /// </summary>
        public Task<string[]> GetReadWritePathsAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("ReadWritePaths"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<string[]> GetReadOnlyPathsAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("ReadOnlyPaths"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<string[]> GetInaccessiblePathsAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("InaccessiblePaths"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<string[]> GetExecPathsAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("ExecPaths"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<string[]> GetNoExecPathsAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("NoExecPaths"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<ulong> GetMountFlagsAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("MountFlags"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// The Private and Protect flags that follow are one bool request each. A caller building a
        /// full sandbox summary makes one round trip per flag or uses GetPropertiesAsync.
        /// </summary>
        public Task<bool> GetPrivateTmpAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("PrivateTmp"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetPrivateDevicesAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("PrivateDevices"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetProtectClockAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("ProtectClock"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetProtectKernelTunablesAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("ProtectKernelTunables"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetProtectKernelModulesAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("ProtectKernelModules"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetProtectKernelLogsAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("ProtectKernelLogs"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetProtectControlGroupsAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("ProtectControlGroups"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetPrivateNetworkAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("PrivateNetwork"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetPrivateUsersAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("PrivateUsers"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetPrivateMountsAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("PrivateMounts"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetPrivateIPCAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("PrivateIPC"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        /// <summary>
        /// ProtectHome and ProtectSystem are strings rather than bools, so their values need string
        /// comparison rather than a truth test.
        /// </summary>
        public Task<string> GetProtectHomeAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("ProtectHome"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetProtectSystemAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("ProtectSystem"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<bool> GetSameProcessGroupAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("SameProcessGroup"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<string> GetUtmpIdentifierAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("UtmpIdentifier"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetUtmpModeAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("UtmpMode"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// Unlike the list properties, SELinuxContext is one (bool, string) structure rather than
        /// an array. Read_v_rbsz reads it, and the same reader serves AppArmorProfile and
        /// SmackProcessLabel below.
        /// </summary>
        public Task<(bool,string)> GetSELinuxContextAsync()
            => Connection.CallMethodAsync<(bool,string)>(CreateGetPropertyMessage("SELinuxContext"), static (Message m, object? s) => BodyReaders.Read_v_rbsz(m), this);
        
        public Task<(bool,string)> GetAppArmorProfileAsync()
            => Connection.CallMethodAsync<(bool,string)>(CreateGetPropertyMessage("AppArmorProfile"), static (Message m, object? s) => BodyReaders.Read_v_rbsz(m), this);
        
        public Task<(bool,string)> GetSmackProcessLabelAsync()
            => Connection.CallMethodAsync<(bool,string)>(CreateGetPropertyMessage("SmackProcessLabel"), static (Message m, object? s) => BodyReaders.Read_v_rbsz(m), this);
        
        public Task<bool> GetIgnoreSIGPIPEAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("IgnoreSIGPIPE"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetNoNewPrivilegesAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("NoNewPrivileges"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        /// <summary>
        /// A single (bool, string[]) structure read by Read_v_rbasz, shared with SystemCallLog and
        /// RestrictAddressFamilies. The bool and the list arrive together in one reply, so they
        /// come from the same moment, unlike values fetched by two separate getters.
        /// </summary>
        public Task<(bool,string[])> GetSystemCallFilterAsync()
            => Connection.CallMethodAsync<(bool,string[])>(CreateGetPropertyMessage("SystemCallFilter"), static (Message m, object? s) => BodyReaders.Read_v_rbasz(m), this);
        
        public Task<string[]> GetSystemCallArchitecturesAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("SystemCallArchitectures"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<int> GetSystemCallErrorNumberAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("SystemCallErrorNumber"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<(bool,string[])> GetSystemCallLogAsync()
            => Connection.CallMethodAsync<(bool,string[])>(CreateGetPropertyMessage("SystemCallLog"), static (Message m, object? s) => BodyReaders.Read_v_rbasz(m), this);
        
        public Task<string> GetPersonalityAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("Personality"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<bool> GetLockPersonalityAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("LockPersonality"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<(bool,string[])> GetRestrictAddressFamiliesAsync()
            => Connection.CallMethodAsync<(bool,string[])>(CreateGetPropertyMessage("RestrictAddressFamilies"), static (Message m, object? s) => BodyReaders.Read_v_rbasz(m), this);
        
        public Task<string> GetRuntimeDirectoryPreserveAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("RuntimeDirectoryPreserve"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// Each directory kind has a mode getter returning a uint and a list getter returning
        /// string[]. They are separate requests, and the mode is returned as a raw number.
        /// </summary>
        public Task<uint> GetRuntimeDirectoryModeAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("RuntimeDirectoryMode"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<string[]> GetRuntimeDirectoryAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("RuntimeDirectory"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<uint> GetStateDirectoryModeAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("StateDirectoryMode"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<string[]> GetStateDirectoryAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("StateDirectory"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<uint> GetCacheDirectoryModeAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("CacheDirectoryMode"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<string[]> GetCacheDirectoryAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("CacheDirectory"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<uint> GetLogsDirectoryModeAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("LogsDirectoryMode"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<string[]> GetLogsDirectoryAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("LogsDirectory"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<uint> GetConfigurationDirectoryModeAsync()
            => Connection.CallMethodAsync<uint>(CreateGetPropertyMessage("ConfigurationDirectoryMode"), static (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        
        public Task<string[]> GetConfigurationDirectoryAsync()
            => Connection.CallMethodAsync<string[]>(CreateGetPropertyMessage("ConfigurationDirectory"), static (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        
        public Task<ulong> GetTimeoutCleanUSecAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("TimeoutCleanUSec"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        public Task<bool> GetMemoryDenyWriteExecuteAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("MemoryDenyWriteExecute"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetRestrictRealtimeAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("RestrictRealtime"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetRestrictSUIDSGIDAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("RestrictSUIDSGID"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        /// <summary>
        /// RestrictNamespaces is one ulong returned without decoding into individual namespace
        /// names.
        /// </summary>
        public Task<ulong> GetRestrictNamespacesAsync()
            => Connection.CallMethodAsync<ulong>(CreateGetPropertyMessage("RestrictNamespaces"), static (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        
        /// <summary>
        /// (string, string, bool, ulong) entries read by Read_v_arssbtz, shared with
        /// BindReadOnlyPaths. The bool and ulong are passed through untouched.
        /// </summary>
        public Task<(string,string,bool,ulong)[]> GetBindPathsAsync()
            => Connection.CallMethodAsync<(string,string,bool,ulong)[]>(CreateGetPropertyMessage("BindPaths"), static (Message m, object? s) => BodyReaders.Read_v_arssbtz(m), this);
        
        public Task<(string,string,bool,ulong)[]> GetBindReadOnlyPathsAsync()
            => Connection.CallMethodAsync<(string,string,bool,ulong)[]>(CreateGetPropertyMessage("BindReadOnlyPaths"), static (Message m, object? s) => BodyReaders.Read_v_arssbtz(m), this);
        
        public Task<(string,string)[]> GetTemporaryFileSystemAsync()
            => Connection.CallMethodAsync<(string,string)[]>(CreateGetPropertyMessage("TemporaryFileSystem"), static (Message m, object? s) => BodyReaders.Read_v_arssz(m), this);
        
        public Task<bool> GetMountAPIVFSAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("MountAPIVFS"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<string> GetKeyringModeAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("KeyringMode"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetProtectProcAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("ProtectProc"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetProcSubsetAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("ProcSubset"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<bool> GetProtectHostnameAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("ProtectHostname"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<string> GetNetworkNamespacePathAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("NetworkNamespacePath"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetIPCNamespacePathAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("IPCNamespacePath"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        public Task<string> GetKillModeAsync()
            => Connection.CallMethodAsync<string>(CreateGetPropertyMessage("KillMode"), static (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        
        /// <summary>
        /// The kill signals are ints returned as raw numbers; mapping them to signal names is left
        /// to the caller.
        /// </summary>
        public Task<int> GetKillSignalAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("KillSignal"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<int> GetRestartKillSignalAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("RestartKillSignal"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<int> GetFinalKillSignalAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("FinalKillSignal"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        public Task<bool> GetSendSIGKILLAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("SendSIGKILL"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        public Task<bool> GetSendSIGHUPAsync()
            => Connection.CallMethodAsync<bool>(CreateGetPropertyMessage("SendSIGHUP"), static (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        
        /// <summary>
        /// This is the last single-property getter. A new property follows the same shape: the
        /// exact remote name as a string, a C# return type, and a BodyReaders method whose return
        /// type matches it.
        /// </summary>
        public Task<int> GetWatchdogSignalAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage("WatchdogSignal"), static (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        
        /// <summary>
        /// Fetches the interface's properties in one GetAll round trip and parses the reply with
        /// ReadServiceProperties. This avoids the many separate requests the individual getters
        /// would take, and the values come from one reply.
        /// </summary>
        public Task<ServiceProperties> GetPropertiesAsync()
            => Connection.CallMethodAsync<ServiceProperties>(CreateGetAllPropertiesMessage(), static (Message m, object? s) => ReadServiceProperties(m), this);
        /// <summary>
        /// Sends the same GetAll message as GetPropertiesAsync but reads it with
        /// ReadNullableServiceProperties. That reader runs the same ServiceProperties.ReadFrom call
        /// with the same false flag, so only the interface type the caller sees differs.
        /// </summary>
        public Task<INullableServiceProperties> GetNullablePropertiesAsync()
            => Connection.CallMethodAsync<INullableServiceProperties>(CreateGetAllPropertiesMessage(), static (Message m, object? s) => ReadNullableServiceProperties(m), this);
        /// <summary>
        /// Adapts a plain Action callback to the notification-based overload. The handler travels
        /// as the state object because the static lambda cannot capture it, and it is cast back
        /// from n.State and called with n.Value. Passing a null handler makes that cast yield null,
        /// so the invocation throws. Because the lambda returns nothing, the Action-taking
        /// four-argument overload is chosen.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<IChangedServiceProperties> handler, bool emitOnCapturedContext = true)
            => WatchPropertiesChangedAsync(
                static (Notification<IChangedServiceProperties> n) => ((Action<IChangedServiceProperties>)n.State!).Invoke(n.Value),
                ObserverFlags.None,
                emitOnCapturedContext,
                handler);
        /// <summary>
        /// Same adaptation for an async callback. The lambda's body yields a ValueTask, and C#
        /// overload resolution prefers the delegate whose return type matches over a void one. This
        /// call therefore binds to the Func-taking four-argument overload, which uses the
        /// async-handler reader.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Func<IChangedServiceProperties, ValueTask> handler, bool emitOnCapturedContext = true)
            => WatchPropertiesChangedAsync(
                static (Notification<IChangedServiceProperties> n) => ((Func<IChangedServiceProperties, ValueTask>)n.State!).Invoke(n.Value),
                ObserverFlags.None,
                emitOnCapturedContext,
                handler);
        
        /// <summary>
        /// Subscribes through the connection to property changes for this object's bus name, path
        /// and interface. Each incoming message is parsed by ReadChangedPropertiesForAction before
        /// reaching the handler. The state argument is delivered back through Notification.State,
        /// which the two-argument overloads above rely on, and flags and emitOnCapturedContext are
        /// forwarded unchanged.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Notification<IChangedServiceProperties>> handler, ObserverFlags flags, bool emitOnCapturedContext = true, object? state = null)
            => Connection.WatchPropertiesChangedAsync(
                Destination,
                Path,
                DBusInterfaceName,
                static (Message m, object? s) => ReadChangedPropertiesForAction(m),
                handler,
                flags,
                emitOnCapturedContext,
                state);
        /// <summary>
        /// The async-handler counterpart: identical arguments except the reader,
        /// ReadChangedPropertiesForAsyncHandler. The IDisposable returned comes straight from the
        /// connection's watch call.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Func<Notification<IChangedServiceProperties>, ValueTask> handler, ObserverFlags flags, bool emitOnCapturedContext = true, object? state = null)
            => Connection.WatchPropertiesChangedAsync(
                Destination,
                Path,
                DBusInterfaceName,
                static (Message m, object? s) => ReadChangedPropertiesForAsyncHandler(m),
                handler,
                flags,
                emitOnCapturedContext,
                state);
        /// <summary>
        /// Builds a standard org.freedesktop.DBus.Properties.Get request for one property of
        /// DBusInterfaceName. Every single-property getter above goes through this method.
        /// </summary>
        MessageBuffer CreateGetPropertyMessage(string property)
        {
            // A new writer is taken from the connection for each message, so concurrent getter
            // calls each build their own buffer rather than sharing one.
            MessageWriter writer = Connection.GetMessageWriter();
            // The header targets the Properties interface rather than DBusInterfaceName, because
            // properties are read through that standard interface. The signature "ss" declares
            // exactly the two strings written next.
            writer.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss",
                flags: MessageFlags.None);
            // The argument order matters: interface name first, then property name, as Get
            // expects. Swapping the two writes would ask for a property named after the interface.
            writer.WriteString(DBusInterfaceName);
            writer.WriteString(property);
            // CreateMessage turns the written header and body into the MessageBuffer that
            // CallMethodAsync sends; nothing further may be written after this point.
            return writer.CreateMessage();
        }
        /// <summary>
        /// Builds a Properties.GetAll request that names only the interface. The reply holds the
        /// interface's properties in one message, which the ServiceProperties readers parse.
        /// </summary>
        MessageBuffer CreateGetAllPropertiesMessage()
        {
            MessageWriter writer = Connection.GetMessageWriter();
            // Signature "s" matches the single string written below. Adding an argument here
            // without changing the signature would produce a message whose body disagrees with its
            // declared types.
            writer.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "GetAll",
                signature: "s",
                flags: MessageFlags.None);
            // Only properties of DBusInterfaceName are requested, so the reply carries none from
            // other interfaces on the same object.
            writer.WriteString(DBusInterfaceName);
            return writer.CreateMessage();
        }

        /// <summary>
        /// Builds the BindMount call addressed to DBusInterfaceName itself, not the Properties
        /// interface.
        /// </summary>
        MessageBuffer CreateBindMountMessage(string source, string destination, bool readOnly, bool mkdir)
        {
            MessageWriter writer = Connection.GetMessageWriter();
            // The header's destination is the Destination property, the bus name given to the
            // constructor. The lowercase destination parameter is the mount target and is written
            // into the body further down; the two differ only in case.
            writer.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "BindMount",
                signature: "ssbb",
                flags: MessageFlags.None);
            // The four writes follow "ssbb" exactly: source, target, readOnly, mkdir. Reordering
            // any of them would send values under the wrong parameter on the remote side.
            writer.WriteString(source);
            writer.WriteString(destination);
            writer.WriteBool(readOnly);
            writer.WriteBool(mkdir);
            return writer.CreateMessage();
        }

        /// <summary>
        /// Builds the MountImage call. It shares the first four arguments with BindMount and
        /// appends the option list.
        /// </summary>
        MessageBuffer CreateMountImageMessage(string source, string destination, bool readOnly, bool mkdir, (string,string)[] options)
        {
            MessageWriter writer = Connection.GetMessageWriter();
            // Signature "ssbba(ss)" means two strings, two booleans, then an array of two-string
            // structures, which is the shape of the (string, string)[] options.
            writer.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "MountImage",
                signature: "ssbba(ss)",
                flags: MessageFlags.None);
            writer.WriteString(source);
            writer.WriteString(destination);
            writer.WriteBool(readOnly);
            writer.WriteBool(mkdir);
            // The options array is written in one call to Write_arssz, matching the final a(ss)
            // part of the signature.
            MessageWriterExtensions.Write_arssz(ref writer, options);
            return writer.CreateMessage();
        }

        /// <summary>
        /// Builds GetProcesses, a call with no arguments.
        /// </summary>
        MessageBuffer CreateGetProcessesMessage()
        {
            MessageWriter writer = Connection.GetMessageWriter();
            // A null signature marks an empty body, which is why no arguments are written before
            // CreateMessage.
            writer.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "GetProcesses",
                signature: null,
                flags: MessageFlags.None);
            return writer.CreateMessage();
        }

        /// <summary>
        /// Builds AttachProcesses with the sub-group name and the list of process IDs.
        /// </summary>
        MessageBuffer CreateAttachProcessesMessage(string subcgroup, uint[] pids)
        {
            MessageWriter writer = Connection.GetMessageWriter();
            // Signature "sau" is one string followed by an array of unsigned 32-bit integers,
            // matching the string and uint[] written below.
            writer.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "AttachProcesses",
                signature: "sau",
                flags: MessageFlags.None);
            writer.WriteString(subcgroup);
            // WriteArray emits the whole PID list as the single array argument declared by "au";
            // the element type uint lines up with the u in the signature.
            writer.WriteArray(pids);
            return writer.CreateMessage();
        }
        /// <summary>
        /// Parses a GetAll reply body into ServiceProperties. The body reader starts at the first
        /// byte of the reply body and is passed by ref so ReadFrom can advance it.
        /// </summary>
        internal static ServiceProperties ReadServiceProperties(Message message)
        {
            var reader = message.GetBodyReader();
            // The false flag here is what separates this GetAll parse from the change-notification
            // readers below, which pass true.
            return ServiceProperties.ReadFrom(ref reader, false);
        }
        /// <summary>
        /// Returns the same object ReadFrom builds for ReadServiceProperties, typed as
        /// INullableServiceProperties. Both GetAll paths share this parse.
        /// </summary>
        internal static INullableServiceProperties ReadNullableServiceProperties(Message message)
        {
            var reader = message.GetBodyReader();
            return ServiceProperties.ReadFrom(ref reader, false);
        }
        /// <summary>
        /// Parses a PropertiesChanged signal body for the Action-based watch overload.
        /// </summary>
        internal static IChangedServiceProperties ReadChangedPropertiesForAction(Message message)
        {
            var reader = message.GetBodyReader();
            // A PropertiesChanged body begins with the name of the interface whose properties
            // changed. That string is read and discarded so the reader sits on the data ReadFrom
            // expects; the interface was already handed to the connection when subscribing.
            reader.ReadString();
            // ReadFrom gets the reader positioned just after the interface name, with the flag set
            // to true, unlike the GetAll readers.
            return ServiceProperties.ReadFrom(ref reader, true);
        }
        /// <summary>
        /// Runs the same steps as ReadChangedPropertiesForAction; the async-handler watch overload
        /// references this one instead.
        /// </summary>
        internal static IChangedServiceProperties ReadChangedPropertiesForAsyncHandler(Message message)
        {
            var reader = message.GetBodyReader();
            // The leading interface-name string is skipped here too, so ReadFrom sees the same
            // starting position in both notification readers.
            reader.ReadString();
            return ServiceProperties.ReadFrom(ref reader, true);
        }
    }
}
