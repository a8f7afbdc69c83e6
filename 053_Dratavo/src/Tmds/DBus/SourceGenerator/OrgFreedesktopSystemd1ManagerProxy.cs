/*
 * Gives typed, asynchronous access to values of the org.freedesktop.systemd1.Manager interface
 * over a single D-Bus connection. Every public method follows the same path. It builds a request
 * with the matching Create...Message helper and hands it to the connection's CallMethodAsync.
 * Getters also pass a ReaderExtensions.ReadMessage_v_* delegate that turns the reply into the CLR
 * type the task returns. The only state is the connection, destination and path captured by the
 * constructor, and nothing read from a reply is stored, so each call is a fresh round trip.
 * Setters pass no reader, so their tasks carry no value.
 */
using System.Threading.Tasks;
using Tmds.DBus.Protocol;
namespace Tmds.DBus.SourceGenerator
{
    partial class OrgFreedesktopSystemd1ManagerProxy
    {
        /// <summary>
        /// Name of the D-Bus interface this class is generated for; as a compile-time constant it
        /// is identical for every instance.
        /// </summary>
        const string Interface = "org.freedesktop.systemd1.Manager";
        /// <summary>
        /// Connection every method sends through. It is readonly, so an instance stays bound to one
        /// connection for its whole life, and reaching another bus needs a new proxy.
        /// </summary>
        readonly DBusConnection _connection;
        /// <summary>
        /// Bus name and object path handed to the constructor. Like the connection they are
        /// readonly, so one instance is fixed to a single remote target, and retargeting means
        /// constructing another instance.
        /// </summary>
        readonly string _destination, _path;
        
        /// <summary>
        /// Only stores the three arguments as given. No null or format checks happen here, so
        /// construction cannot fail on bad values and sends nothing over the connection.
        /// </summary>
        public OrgFreedesktopSystemd1ManagerProxy(DBusConnection connection, string destination, string path)
        {
            _connection = connection;
            _destination = destination;
            _path = path;
        }
        /// <summary>
        /// Getter pattern used throughout. The body is an expression rather than an async method,
        /// so the request is built synchronously when the method is called, and any exception from
        /// building it reaches the caller directly instead of through the returned task.
        /// ReadMessage_v_s then decodes the reply into the string the task completes with.
        /// </summary>
        public Task<string> GetVersionPropertyAsync()
            => _connection.CallMethodAsync<string>(
                CreateGetVersionMessage(), 
                ReaderExtensions.ReadMessage_v_s);
        /// <summary>
        /// The type argument of CallMethodAsync and the reader passed beside it are paired by hand
        /// in every method. Here both are string, and changing one without the other breaks the
        /// conversion of the reader method group.
        /// </summary>
        public Task<string> GetFeaturesPropertyAsync()
            => _connection.CallMethodAsync<string>(
                CreateGetFeaturesMessage(), 
                ReaderExtensions.ReadMessage_v_s);
        /// <summary>
        /// Same string decode as Version and Features. The reply text is returned as received, with
        /// no trimming or parsing in this class.
        /// </summary>
        public Task<string> GetVirtualizationPropertyAsync()
            => _connection.CallMethodAsync<string>(
                CreateGetVirtualizationMessage(), 
                ReaderExtensions.ReadMessage_v_s);
        public Task<string> GetArchitecturePropertyAsync()
            => _connection.CallMethodAsync<string>(
                CreateGetArchitectureMessage(), 
                ReaderExtensions.ReadMessage_v_s);
        /// <summary>
        /// Each call builds a new message, so repeated calls never reuse an earlier reply. A caller
        /// that needs a value several times should keep the awaited result rather than calling
        /// again.
        /// </summary>
        public Task<string> GetTaintedPropertyAsync()
            => _connection.CallMethodAsync<string>(
                CreateGetTaintedMessage(), 
                ReaderExtensions.ReadMessage_v_s);
        /// <summary>
        /// Every timestamp getter from here through InitRDUnitsLoadFinishTimestampMonotonic decodes
        /// with ReadMessage_v_t into ulong. The full 0 to 18446744073709551615 range is returned
        /// unchanged, with no sign or unit conversion applied here.
        /// </summary>
        public Task<ulong> GetFirmwareTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetFirmwareTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// Each plain value and its Monotonic counterpart are fetched by separate calls, so reading
        /// both costs two round trips and nothing here ties them to the same moment. Callers that
        /// need both can start the two tasks together and await them with Task.WhenAll.
        /// </summary>
        public Task<ulong> GetFirmwareTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetFirmwareTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetLoaderTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetLoaderTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetLoaderTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetLoaderTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// Same shape as the firmware and loader pairs: one message builder, one ReadMessage_v_t
        /// decode and no caching between calls.
        /// </summary>
        public Task<ulong> GetKernelTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetKernelTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetKernelTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetKernelTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// InitRD pair, read the same way as the kernel pair above; the two values come from
        /// independent requests.
        /// </summary>
        public Task<ulong> GetInitRDTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetInitRDTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetUserspaceTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetUserspaceTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetUserspaceTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetUserspaceTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetFinishTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetFinishTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetFinishTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetFinishTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// Security start and finish values are separate calls. A caller subtracting one from the
        /// other gets readings taken at slightly different times, and must guard against the finish
        /// value being smaller, since ulong subtraction wraps instead of going negative.
        /// </summary>
        public Task<ulong> GetSecurityStartTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetSecurityStartTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetSecurityStartTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetSecurityStartTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetSecurityFinishTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetSecurityFinishTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetSecurityFinishTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetSecurityFinishTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// Generators timestamps follow the same pattern; the four getters in this group share no
        /// state.
        /// </summary>
        public Task<ulong> GetGeneratorsStartTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetGeneratorsStartTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetGeneratorsStartTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetGeneratorsStartTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetGeneratorsFinishTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetGeneratorsFinishTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetGeneratorsFinishTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetGeneratorsFinishTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// UnitsLoad timestamps, again one round trip per value with ReadMessage_v_t.
        /// </summary>
        public Task<ulong> GetUnitsLoadStartTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetUnitsLoadStartTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetUnitsLoadStartTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetUnitsLoadStartTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetUnitsLoadFinishTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetUnitsLoadFinishTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetUnitsLoadFinishTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetUnitsLoadFinishTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// InitRD-prefixed counterparts of the security, generators and units-load groups start
        /// here. They are read with the same reader and the same ulong type as their non-InitRD
        /// versions.
        /// </summary>
        public Task<ulong> GetInitRDSecurityStartTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDSecurityStartTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetInitRDSecurityStartTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDSecurityStartTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetInitRDSecurityFinishTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDSecurityFinishTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetInitRDSecurityFinishTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDSecurityFinishTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// InitRD generators pair; each getter builds its own message, so these calls can be issued
        /// in any order.
        /// </summary>
        public Task<ulong> GetInitRDGeneratorsStartTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDGeneratorsStartTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetInitRDGeneratorsStartTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDGeneratorsStartTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetInitRDGeneratorsFinishTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDGeneratorsFinishTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetInitRDGeneratorsFinishTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDGeneratorsFinishTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetInitRDUnitsLoadStartTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDUnitsLoadStartTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetInitRDUnitsLoadStartTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDUnitsLoadStartTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetInitRDUnitsLoadFinishTimestampPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDUnitsLoadFinishTimestampMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// Last of the timestamp readers. All of them use ReadMessage_v_t, so a change to how that
        /// reader decodes ulong replies affects every timestamp getter at once.
        /// </summary>
        public Task<ulong> GetInitRDUnitsLoadFinishTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetInitRDUnitsLoadFinishTimestampMonotonicMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// Returns the log level as the raw string from the reply. It is not parsed or checked
        /// against any set of known levels here.
        /// </summary>
        public Task<string> GetLogLevelPropertyAsync()
            => _connection.CallMethodAsync<string>(
                CreateGetLogLevelMessage(), 
                ReaderExtensions.ReadMessage_v_s);
        /// <summary>
        /// Setter pattern. CallMethodAsync is called without a reader, so the task has no result,
        /// and its completion only means the call finished. The value goes straight into
        /// CreateSetLogLevelMessage with no checks in this method, so a null or unfamiliar string
        /// is not rejected here.
        /// </summary>
        public Task SetLogLevelPropertyAsync(string value)
            => _connection.CallMethodAsync(
                CreateSetLogLevelMessage(value));
        /// <summary>
        /// Get and set are independent calls. To read back a value just written, await the set task
        /// before calling this getter; otherwise the get request is built and sent before the set's
        /// reply has arrived.
        /// </summary>
        public Task<string> GetLogTargetPropertyAsync()
            => _connection.CallMethodAsync<string>(
                CreateGetLogTargetMessage(), 
                ReaderExtensions.ReadMessage_v_s);
        /// <summary>
        /// Same setter shape as SetLogLevelPropertyAsync: the value is forwarded unchanged and the
        /// task carries no value.
        /// </summary>
        public Task SetLogTargetPropertyAsync(string value)
            => _connection.CallMethodAsync(
                CreateSetLogTargetMessage(value));
        /// <summary>
        /// Counter getters decode through ReadMessage_v_u into uint, so results range from 0 to
        /// 4294967295 and cannot be negative.
        /// </summary>
        public Task<uint> GetNNamesPropertyAsync()
            => _connection.CallMethodAsync<uint>(
                CreateGetNNamesMessage(), 
                ReaderExtensions.ReadMessage_v_u);
        public Task<uint> GetNFailedUnitsPropertyAsync()
            => _connection.CallMethodAsync<uint>(
                CreateGetNFailedUnitsMessage(), 
                ReaderExtensions.ReadMessage_v_u);
        /// <summary>
        /// NJobs, NInstalledJobs and NFailedJobs are separate round trips. Comparing them mixes
        /// readings taken at slightly different times, so for example installed plus failed need
        /// not equal the job count seen in another call.
        /// </summary>
        public Task<uint> GetNJobsPropertyAsync()
            => _connection.CallMethodAsync<uint>(
                CreateGetNJobsMessage(), 
                ReaderExtensions.ReadMessage_v_u);
        public Task<uint> GetNInstalledJobsPropertyAsync()
            => _connection.CallMethodAsync<uint>(
                CreateGetNInstalledJobsMessage(), 
                ReaderExtensions.ReadMessage_v_u);
        public Task<uint> GetNFailedJobsPropertyAsync()
            => _connection.CallMethodAsync<uint>(
                CreateGetNFailedJobsMessage(), 
                ReaderExtensions.ReadMessage_v_u);
        /// <summary>
        /// The only double-valued getter here, decoded by ReadMessage_v_d. The number is returned
        /// as received, with no clamping or rounding.
        /// </summary>
        public Task<double> GetProgressPropertyAsync()
            => _connection.CallMethodAsync<double>(
                CreateGetProgressMessage(), 
                ReaderExtensions.ReadMessage_v_d);
        /// <summary>
        /// Returns whatever array ReadMessage_v_as builds from the reply. This method neither
        /// filters nor sorts the entries.
        /// </summary>
        public Task<string[]> GetEnvironmentPropertyAsync()
            => _connection.CallMethodAsync<string[]>(
                CreateGetEnvironmentMessage(), 
                ReaderExtensions.ReadMessage_v_as);
        /// <summary>
        /// Flag getters decode through ReadMessage_v_b into bool.
        /// </summary>
        public Task<bool> GetConfirmSpawnPropertyAsync()
            => _connection.CallMethodAsync<bool>(
                CreateGetConfirmSpawnMessage(), 
                ReaderExtensions.ReadMessage_v_b);
        public Task<bool> GetShowStatusPropertyAsync()
            => _connection.CallMethodAsync<bool>(
                CreateGetShowStatusMessage(), 
                ReaderExtensions.ReadMessage_v_b);
        /// <summary>
        /// Uses the same array reader as Environment, so both return string[] in the order the
        /// reader produces.
        /// </summary>
        public Task<string[]> GetUnitPathPropertyAsync()
            => _connection.CallMethodAsync<string[]>(
                CreateGetUnitPathMessage(), 
                ReaderExtensions.ReadMessage_v_as);
        /// <summary>
        /// The DefaultStandardOutput and DefaultStandardError strings are read one call each, like
        /// the other string getters.
        /// </summary>
        public Task<string> GetDefaultStandardOutputPropertyAsync()
            => _connection.CallMethodAsync<string>(
                CreateGetDefaultStandardOutputMessage(), 
                ReaderExtensions.ReadMessage_v_s);
        public Task<string> GetDefaultStandardErrorPropertyAsync()
            => _connection.CallMethodAsync<string>(
                CreateGetDefaultStandardErrorMessage(), 
                ReaderExtensions.ReadMessage_v_s);
        /// <summary>
        /// RuntimeWatchdogUSec, RebootWatchdogUSec and KExecWatchdogUSec each come as a get and set
        /// pair over ulong. Each reads with ReadMessage_v_t and writes through its matching
        /// Create...Message builder.
        /// </summary>
        public Task<ulong> GetRuntimeWatchdogUSecPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetRuntimeWatchdogUSecMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// Any ulong is accepted, including 0 and ulong.MaxValue; no range check is applied in this
        /// method.
        /// </summary>
        public Task SetRuntimeWatchdogUSecPropertyAsync(ulong value)
            => _connection.CallMethodAsync(
                CreateSetRuntimeWatchdogUSecMessage(value));
        public Task<ulong> GetRebootWatchdogUSecPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetRebootWatchdogUSecMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// The set does not update anything locally. A later GetRebootWatchdogUSecPropertyAsync is
        /// a new request and returns whatever the reply then holds.
        /// </summary>
        public Task SetRebootWatchdogUSecPropertyAsync(ulong value)
            => _connection.CallMethodAsync(
                CreateSetRebootWatchdogUSecMessage(value));
        public Task<ulong> GetKExecWatchdogUSecPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetKExecWatchdogUSecMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// Same forwarding setter as the other watchdog values; its task completes without a
        /// result.
        /// </summary>
        public Task SetKExecWatchdogUSecPropertyAsync(ulong value)
            => _connection.CallMethodAsync(
                CreateSetKExecWatchdogUSecMessage(value));
        public Task<bool> GetServiceWatchdogsPropertyAsync()
            => _connection.CallMethodAsync<bool>(
                CreateGetServiceWatchdogsMessage(), 
                ReaderExtensions.ReadMessage_v_b);
        /// <summary>
        /// The bool is passed straight to CreateSetServiceWatchdogsMessage. Awaiting the task is
        /// the only way to know the call has finished before reading the value back.
        /// </summary>
        public Task SetServiceWatchdogsPropertyAsync(bool value)
            => _connection.CallMethodAsync(
                CreateSetServiceWatchdogsMessage(value));
        /// <summary>
        /// ControlGroup and SystemState are read-only strings here; no setter exists for them in
        /// this class.
        /// </summary>
        public Task<string> GetControlGroupPropertyAsync()
            => _connection.CallMethodAsync<string>(
                CreateGetControlGroupMessage(), 
                ReaderExtensions.ReadMessage_v_s);
        public Task<string> GetSystemStatePropertyAsync()
            => _connection.CallMethodAsync<string>(
                CreateGetSystemStateMessage(), 
                ReaderExtensions.ReadMessage_v_s);
        /// <summary>
        /// ExitCode is read as a single byte via ReadMessage_v_y, so its type limits it to 0
        /// through 255.
        /// </summary>
        public Task<byte> GetExitCodePropertyAsync()
            => _connection.CallMethodAsync<byte>(
                CreateGetExitCodeMessage(), 
                ReaderExtensions.ReadMessage_v_y);
        /// <summary>
        /// The default timing values from here through DefaultStartLimitIntervalUSec all decode as
        /// ulong with ReadMessage_v_t.
        /// </summary>
        public Task<ulong> GetDefaultTimerAccuracyUSecPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultTimerAccuracyUSecMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultTimeoutStartUSecPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultTimeoutStartUSecMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultTimeoutStopUSecPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultTimeoutStopUSecMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultTimeoutAbortUSecPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultTimeoutAbortUSecMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// Same pattern again: a fresh message per call and no caching of the restart value.
        /// </summary>
        public Task<ulong> GetDefaultRestartUSecPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultRestartUSecMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultStartLimitIntervalUSecPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultStartLimitIntervalUSecMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// DefaultStartLimitBurst is a uint read with ReadMessage_v_u, unlike the ulong interval
        /// above. The two must be fetched separately, and their types differ.
        /// </summary>
        public Task<uint> GetDefaultStartLimitBurstPropertyAsync()
            => _connection.CallMethodAsync<uint>(
                CreateGetDefaultStartLimitBurstMessage(), 
                ReaderExtensions.ReadMessage_v_u);
        /// <summary>
        /// The four accounting defaults are bool flags, each its own request decoded by
        /// ReadMessage_v_b.
        /// </summary>
        public Task<bool> GetDefaultCPUAccountingPropertyAsync()
            => _connection.CallMethodAsync<bool>(
                CreateGetDefaultCPUAccountingMessage(), 
                ReaderExtensions.ReadMessage_v_b);
        public Task<bool> GetDefaultBlockIOAccountingPropertyAsync()
            => _connection.CallMethodAsync<bool>(
                CreateGetDefaultBlockIOAccountingMessage(), 
                ReaderExtensions.ReadMessage_v_b);
        public Task<bool> GetDefaultMemoryAccountingPropertyAsync()
            => _connection.CallMethodAsync<bool>(
                CreateGetDefaultMemoryAccountingMessage(), 
                ReaderExtensions.ReadMessage_v_b);
        public Task<bool> GetDefaultTasksAccountingPropertyAsync()
            => _connection.CallMethodAsync<bool>(
                CreateGetDefaultTasksAccountingMessage(), 
                ReaderExtensions.ReadMessage_v_b);
        /// <summary>
        /// Resource-limit defaults come as a hard value and a Soft value per resource. Each is read
        /// by its own call with ReadMessage_v_t into ulong, and no relation between the two, such
        /// as soft not exceeding hard, is checked here.
        /// </summary>
        public Task<ulong> GetDefaultLimitCPUPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitCPUMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitCPUSoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitCPUSoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitFSIZEPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitFSIZEMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitFSIZESoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitFSIZESoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// The DATA pair follows the CPU and FSIZE pattern; the hard and soft values can be
        /// requested in either order.
        /// </summary>
        public Task<ulong> GetDefaultLimitDATAPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitDATAMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitDATASoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitDATASoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitSTACKPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitSTACKMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitSTACKSoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitSTACKSoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// The CORE pair is again two independent ulong requests.
        /// </summary>
        public Task<ulong> GetDefaultLimitCOREPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitCOREMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitCORESoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitCORESoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitRSSPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitRSSMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitRSSSoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitRSSSoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// NOFILE limits are decoded exactly like the others, so any count the reply carries up to
        /// ulong.MaxValue is returned unchanged.
        /// </summary>
        public Task<ulong> GetDefaultLimitNOFILEPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitNOFILEMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitNOFILESoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitNOFILESoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitASPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitASMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitASSoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitASSoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// The NPROC pair shares no state with the other limit getters and can run concurrently
        /// with them.
        /// </summary>
        public Task<ulong> GetDefaultLimitNPROCPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitNPROCMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitNPROCSoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitNPROCSoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitMEMLOCKPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitMEMLOCKMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitMEMLOCKSoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitMEMLOCKSoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// LOCKS hard and soft values, one round trip each.
        /// </summary>
        public Task<ulong> GetDefaultLimitLOCKSPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitLOCKSMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitLOCKSSoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitLOCKSSoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitSIGPENDINGPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitSIGPENDINGMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitSIGPENDINGSoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitSIGPENDINGSoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// MSGQUEUE pair, read like the limits above with ReadMessage_v_t.
        /// </summary>
        public Task<ulong> GetDefaultLimitMSGQUEUEPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitMSGQUEUEMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        public Task<ulong> GetDefaultLimitMSGQUEUESoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitMSGQUEUESoftMessage(), 
                ReaderExtensions.ReadMessage_v_t);
        /// <summary>
        /// Final getter in the class, with the same ulong decode as the other limits; the task
        /// faults or completes according to CallMethodAsync alone, since this method adds no
        /// handling of its own.
        /// </summary>
        public Task<ulong> GetDefaultLimitNICEPropertyAsync()
            => _connection.CallMethodAsync<ulong>(
                CreateGetDefaultLimitNICEMessage(), 
                ReaderExtensions.ReadMessage_v_t);
    }
}
