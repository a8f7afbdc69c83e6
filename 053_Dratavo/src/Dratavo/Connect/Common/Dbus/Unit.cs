/*
 * Exposes one systemd unit, reached over a Tmds.DBus connection at a given bus name and object
 * path, as typed async calls on the org.freedesktop.systemd1.Unit interface. Each action method
 * takes a fresh writer from the connection and writes a method-call header aimed at Destination
 * and Path. It then appends the arguments in the order the signature string lists them and hands
 * the finished message to CallMethodAsync, together with a reader for the reply body when one is
 * expected. Single properties go through the standard org.freedesktop.DBus.Properties Get call
 * built by CreateGetPropertyMessage, and the whole set goes through GetAll. Change notifications
 * come through the connection's PropertiesChanged watcher and are parsed by the static Read
 * helpers. The class declares no fields besides the interface-name constant, and nothing in it
 * requires calls to be made in a particular order.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Dratavo.Connect.Common.Dbus
{
    /// <summary>
    /// Each request in this proxy reuses the Connection, Destination and Path that the constructor
    /// passes to DBusObject, so one instance talks to one unit object only.
    /// </summary>
    internal sealed class Unit : DBusObject
    {
        /// <summary>
        /// Written into every method-call header below and sent as the first argument of Get and
        /// GetAll, so the properties service answers for this interface and no other.
        /// </summary>
        public const string DBusInterfaceName = "org.freedesktop.systemd1.Unit";
        /// <summary>
        /// The body is empty; all setup is left to the DBusObject constructor, which receives the
        /// connection, bus name and object path exactly as given.
        /// </summary>
        public Unit(DBusConnection connection, string destination, ObjectPath path) : base(connection, destination, path)
        {}
        /// <summary>
        /// Sends Start with one string argument, the job mode, as the "s" signature declares. The
        /// reply body is a single object path, which Read_o turns into the value of the returned
        /// task.
        /// </summary>
        public Task<ObjectPath> StartAsync(string mode)
        {
            // A new writer is taken for each call. The header has to be written before any
            // argument, because the body follows the header in the message.
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "Start",
                signature: "s");
            // The values written here must match the signature above in count, type and order; one
            // string fits the single "s".
            message.WriteString(mode);
            // CreateMessage finishes the writer into a message; the reply lambda reads the body
            // into the ObjectPath the task yields.
            return Connection.CallMethodAsync(message.CreateMessage(), (Message m, object? s) => BodyReaders.Read_o(m), this);
        }
        /// <summary>
        /// Same steps as StartAsync with member "Stop": one mode string in, one object path out.
        /// </summary>
        public Task<ObjectPath> StopAsync(string mode)
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "Stop",
                signature: "s");
            message.WriteString(mode);
            return Connection.CallMethodAsync(message.CreateMessage(), (Message m, object? s) => BodyReaders.Read_o(m), this);
        }
        /// <summary>
        /// Same steps as StartAsync with member "Reload".
        /// </summary>
        public Task<ObjectPath> ReloadAsync(string mode)
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "Reload",
                signature: "s");
            message.WriteString(mode);
            return Connection.CallMethodAsync(message.CreateMessage(), (Message m, object? s) => BodyReaders.Read_o(m), this);
        }
        /// <summary>
        /// Same steps as StartAsync with member "Restart".
        /// </summary>
        public Task<ObjectPath> RestartAsync(string mode)
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "Restart",
                signature: "s");
            message.WriteString(mode);
            return Connection.CallMethodAsync(message.CreateMessage(), (Message m, object? s) => BodyReaders.Read_o(m), this);
        }
        /// <summary>
        /// Same steps as StartAsync with member "TryRestart".
        /// </summary>
        public Task<ObjectPath> TryRestartAsync(string mode)
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "TryRestart",
                signature: "s");
            message.WriteString(mode);
            return Connection.CallMethodAsync(message.CreateMessage(), (Message m, object? s) => BodyReaders.Read_o(m), this);
        }
        /// <summary>
        /// Same steps as StartAsync with member "ReloadOrRestart".
        /// </summary>
        public Task<ObjectPath> ReloadOrRestartAsync(string mode)
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "ReloadOrRestart",
                signature: "s");
            message.WriteString(mode);
            return Connection.CallMethodAsync(message.CreateMessage(), (Message m, object? s) => BodyReaders.Read_o(m), this);
        }
        /// <summary>
        /// Same steps as StartAsync with member "ReloadOrTryRestart"; it is the last of the seven
        /// one-string, one-path actions.
        /// </summary>
        public Task<ObjectPath> ReloadOrTryRestartAsync(string mode)
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "ReloadOrTryRestart",
                signature: "s");
            message.WriteString(mode);
            return Connection.CallMethodAsync(message.CreateMessage(), (Message m, object? s) => BodyReaders.Read_o(m), this);
        }
        /// <summary>
        /// The signature "ss" carries two strings: the job type, then the job mode.
        /// Read_uososaruososz decodes the reply into a uint, an object path, a string, an object
        /// path and a string. These are followed by an array of tuples with those same five field
        /// types.
        /// </summary>
        public Task<(uint, ObjectPath, string, ObjectPath, string, (uint, ObjectPath, string, ObjectPath, string)[])> EnqueueJobAsync(string jobType, string jobMode)
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "EnqueueJob",
                signature: "ss");
            // The order matters: the first string written fills the first "s", so swapping jobType
            // and jobMode would still form a valid message but would ask for something else.
            message.WriteString(jobType);
            message.WriteString(jobMode);
            return Connection.CallMethodAsync(message.CreateMessage(), (Message m, object? s) => BodyReaders.Read_uososaruososz(m), this);
        }
        /// <summary>
        /// The signature "si" takes a string naming whom to signal, then a 32-bit signed signal
        /// number. This uses the CallMethodAsync overload without a reader, so the task only
        /// completes or faults and carries no value.
        /// </summary>
        public Task KillAsync(string whom, int signal)
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "Kill",
                signature: "si");
            message.WriteString(whom);
            // WriteInt32 matches the "i" type code; any C# int fits, so no range conversion
            // happens before writing.
            message.WriteInt32(signal);
            return Connection.CallMethodAsync(message.CreateMessage());
        }
        /// <summary>
        /// No signature is given and nothing is written after the header, so the call goes out with
        /// an empty body and the task carries no result.
        /// </summary>
        public Task ResetFailedAsync()
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "ResetFailed");
            return Connection.CallMethodAsync(message.CreateMessage());
        }
        /// <summary>
        /// The signature "ba(sv)" means a boolean followed by an array of name and variant pairs.
        /// Both parts must be written in that order for the body to match the header.
        /// </summary>
        public Task SetPropertiesAsync(bool runtime, (string, VariantValue)[] properties)
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "SetProperties",
                signature: "ba(sv)");
            // The runtime flag is written first to fill the leading "b".
            message.WriteBool(runtime);
            // The writer is passed by ref so that the helper's writes act on this same writer
            // variable, which CreateMessage then finishes below.
            MessageWriterExtensions.Write_arsvz(ref message, properties);
            return Connection.CallMethodAsync(message.CreateMessage());
        }
        /// <summary>
        /// Same empty-body, no-result pattern as ResetFailedAsync.
        /// </summary>
        public Task RefAsync()
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "Ref");
            return Connection.CallMethodAsync(message.CreateMessage());
        }
        /// <summary>
        /// Same empty-body, no-result pattern as ResetFailedAsync.
        /// </summary>
        public Task UnrefAsync()
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "Unref");
            return Connection.CallMethodAsync(message.CreateMessage());
        }
        /// <summary>
        /// The signature "as" is filled by a single WriteArray call over the whole mask. An empty
        /// array is still a well-formed "as" value, so an empty mask is sent rather than rejected
        /// here.
        /// </summary>
        public Task CleanAsync(string[] mask)
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "Clean",
                signature: "as");
            message.WriteArray(mask);
            return Connection.CallMethodAsync(message.CreateMessage());
        }
        /// <summary>
        /// Same empty-body, no-result pattern as ResetFailedAsync.
        /// </summary>
        public Task FreezeAsync()
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "Freeze");
            return Connection.CallMethodAsync(message.CreateMessage());
        }
        /// <summary>
        /// Same empty-body, no-result pattern as ResetFailedAsync; it pairs with FreezeAsync by
        /// name only, and nothing here checks that the unit was frozen first.
        /// </summary>
        public Task ThawAsync()
        {
            var message = Connection.GetMessageWriter();
            message.WriteMethodCallHeader(
                destination: Destination,
                path: Path,
                @interface: DBusInterfaceName,
                member: "Thaw");
            return Connection.CallMethodAsync(message.CreateMessage());
        }
        /// <summary>
        /// Each getter from here on follows this pattern. CreateGetPropertyMessage builds a
        /// Properties.Get call for one name, and the reply, a single variant, is unwrapped by a
        /// reader chosen for the expected type. Here Read_v_s yields a string. The name is sent
        /// verbatim, so it must match the property name exactly as the service spells it.
        /// </summary>
        public Task<string> GetIdAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Id"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        /// <summary>
        /// Properties holding lists of names are read with Read_v_as and returned as string[]; the
        /// same reader serves every string-array getter below.
        /// </summary>
        public Task<string[]> GetNamesAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Names"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string> GetFollowingAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Following"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string[]> GetRequiresAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Requires"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetRequisiteAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Requisite"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetWantsAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Wants"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetBindsToAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("BindsTo"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetPartOfAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("PartOf"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetRequiredByAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("RequiredBy"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetRequisiteOfAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("RequisiteOf"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetWantedByAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("WantedBy"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetBoundByAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("BoundBy"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetConsistsOfAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("ConsistsOf"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetConflictsAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Conflicts"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetConflictedByAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("ConflictedBy"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetBeforeAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Before"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetAfterAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("After"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetOnFailureAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("OnFailure"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetOnFailureOfAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("OnFailureOf"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetOnSuccessAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("OnSuccess"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetOnSuccessOfAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("OnSuccessOf"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetTriggersAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Triggers"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetTriggeredByAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("TriggeredBy"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetPropagatesReloadToAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("PropagatesReloadTo"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetReloadPropagatedFromAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("ReloadPropagatedFrom"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetPropagatesStopToAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("PropagatesStopTo"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetStopPropagatedFromAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("StopPropagatedFrom"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetJoinsNamespaceOfAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("JoinsNamespaceOf"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetSliceOfAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("SliceOf"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetRequiresMountsForAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("RequiresMountsFor"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string[]> GetDocumentationAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Documentation"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        /// <summary>
        /// Plain text properties such as Description use Read_v_s and come back as a single string.
        /// </summary>
        public Task<string> GetDescriptionAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Description"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string> GetLoadStateAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("LoadState"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string> GetActiveStateAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("ActiveState"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string> GetFreezerStateAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("FreezerState"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string> GetSubStateAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("SubState"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string> GetFragmentPathAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("FragmentPath"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string> GetSourcePathAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("SourcePath"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string[]> GetDropInPathsAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("DropInPaths"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<string> GetUnitFileStateAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("UnitFileState"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string> GetUnitFilePresetAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("UnitFilePreset"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        /// <summary>
        /// Timestamp and USec properties are returned as ulong through Read_v_t, with no conversion
        /// to DateTime or TimeSpan here.
        /// </summary>
        public Task<ulong> GetStateChangeTimestampAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("StateChangeTimestamp"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetStateChangeTimestampMonotonicAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("StateChangeTimestampMonotonic"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetInactiveExitTimestampAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("InactiveExitTimestamp"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetInactiveExitTimestampMonotonicAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("InactiveExitTimestampMonotonic"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetActiveEnterTimestampAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("ActiveEnterTimestamp"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetActiveEnterTimestampMonotonicAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("ActiveEnterTimestampMonotonic"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetActiveExitTimestampAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("ActiveExitTimestamp"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetActiveExitTimestampMonotonicAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("ActiveExitTimestampMonotonic"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetInactiveEnterTimestampAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("InactiveEnterTimestamp"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetInactiveEnterTimestampMonotonicAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("InactiveEnterTimestampMonotonic"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        /// <summary>
        /// Flag properties use Read_v_b and come back as bool.
        /// </summary>
        public Task<bool> GetCanStartAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("CanStart"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<bool> GetCanStopAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("CanStop"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<bool> GetCanReloadAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("CanReload"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<bool> GetCanIsolateAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("CanIsolate"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        /// <summary>
        /// CanClean is a string array rather than a bool, unlike the other Can getters around it,
        /// so it uses Read_v_as.
        /// </summary>
        public Task<string[]> GetCanCleanAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("CanClean"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<bool> GetCanFreezeAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("CanFreeze"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        /// <summary>
        /// Job is a struct of a uint and an object path, so the task yields a two-field tuple
        /// rather than a single value.
        /// </summary>
        public Task<(uint, ObjectPath)> GetJobAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Job"), (Message m, object? s) => BodyReaders.Read_v_ruoz(m), this);
        public Task<bool> GetStopWhenUnneededAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("StopWhenUnneeded"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<bool> GetRefuseManualStartAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("RefuseManualStart"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<bool> GetRefuseManualStopAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("RefuseManualStop"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<bool> GetAllowIsolateAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("AllowIsolate"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<bool> GetDefaultDependenciesAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("DefaultDependencies"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<string> GetOnSuccessJobModeAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("OnSuccessJobMode"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string> GetOnFailureJobModeAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("OnFailureJobMode"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<bool> GetIgnoreOnIsolateAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("IgnoreOnIsolate"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<bool> GetNeedDaemonReloadAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("NeedDaemonReload"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<string[]> GetMarkersAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Markers"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        public Task<ulong> GetJobTimeoutUSecAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("JobTimeoutUSec"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetJobRunningTimeoutUSecAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("JobRunningTimeoutUSec"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<string> GetJobTimeoutActionAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("JobTimeoutAction"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string> GetJobTimeoutRebootArgumentAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("JobTimeoutRebootArgument"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<bool> GetConditionResultAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("ConditionResult"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<bool> GetAssertResultAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("AssertResult"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<ulong> GetConditionTimestampAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("ConditionTimestamp"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetConditionTimestampMonotonicAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("ConditionTimestampMonotonic"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetAssertTimestampAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("AssertTimestamp"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        public Task<ulong> GetAssertTimestampMonotonicAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("AssertTimestampMonotonic"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        /// <summary>
        /// Each array element is a named tuple of Type, Trigger, Negate, Parameter and Result.
        /// GetAssertsAsync below uses the same reader and shape.
        /// </summary>
        public Task<(string Type, bool Trigger, bool Negate, string Parameter, int Result)[]> GetConditionsAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Conditions"), (Message m, object? s) => BodyReaders.Read_v_arsbbsiz(m), this);
        public Task<(string Type, bool Trigger, bool Negate, string Parameter, int Result)[]> GetAssertsAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Asserts"), (Message m, object? s) => BodyReaders.Read_v_arsbbsiz(m), this);
        /// <summary>
        /// The two strings of the struct come back as a named tuple, LoadError first and StatusText
        /// second.
        /// </summary>
        public Task<(string LoadError, string StatusText)> GetLoadErrorAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("LoadError"), (Message m, object? s) => BodyReaders.Read_v_rssz(m), this);
        public Task<bool> GetTransientAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Transient"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<bool> GetPerpetualAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Perpetual"), (Message m, object? s) => BodyReaders.Read_v_b(m), this);
        public Task<ulong> GetStartLimitIntervalUSecAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("StartLimitIntervalUSec"), (Message m, object? s) => BodyReaders.Read_v_t(m), this);
        /// <summary>
        /// StartLimitBurst is the one unsigned 32-bit property here, so it uses Read_v_u.
        /// </summary>
        public Task<uint> GetStartLimitBurstAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("StartLimitBurst"), (Message m, object? s) => BodyReaders.Read_v_u(m), this);
        public Task<string> GetStartLimitActionAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("StartLimitAction"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<string> GetFailureActionAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("FailureAction"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        /// <summary>
        /// Exit status values are signed 32-bit and are read with Read_v_i.
        /// </summary>
        public Task<int> GetFailureActionExitStatusAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("FailureActionExitStatus"), (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        public Task<string> GetSuccessActionAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("SuccessAction"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        public Task<int> GetSuccessActionExitStatusAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("SuccessActionExitStatus"), (Message m, object? s) => BodyReaders.Read_v_i(m), this);
        public Task<string> GetRebootArgumentAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("RebootArgument"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        /// <summary>
        /// InvocationID is returned as the raw byte array from the variant, with no conversion to a
        /// Guid or a string.
        /// </summary>
        public Task<byte[]> GetInvocationIDAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("InvocationID"), (Message m, object? s) => BodyReaders.Read_v_ay(m), this);
        public Task<string> GetCollectModeAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("CollectMode"), (Message m, object? s) => BodyReaders.Read_v_s(m), this);
        /// <summary>
        /// This is the last single-property getter. The same Get round trip is made for each call,
        /// and no value is cached between calls.
        /// </summary>
        public Task<string[]> GetRefsAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage("Refs"), (Message m, object? s) => BodyReaders.Read_v_as(m), this);
        /// <summary>
        /// Parses a GetAll reply. The body reader starts at the first body value, and
        /// UnitProperties.ReadFrom consumes the rest with its flag set to false.
        /// </summary>
        internal static UnitProperties ReadUnitProperties(Message message)
        {
            Reader reader = message.GetBodyReader();
            return UnitProperties.ReadFrom(ref reader, false);
        }
        /// <summary>
        /// Parsing is identical to ReadUnitProperties. The same UnitProperties result is returned
        /// typed as INullableUnitProperties, which UnitProperties therefore implements.
        /// </summary>
        internal static INullableUnitProperties ReadNullableUnitProperties(Message message)
        {
            Reader reader = message.GetBodyReader();
            return UnitProperties.ReadFrom(ref reader, false);
        }
        /// <summary>
        /// Parses a PropertiesChanged signal body, whose first value is the name of the interface
        /// that changed. That string is read and dropped, and then ReadFrom runs with its flag set
        /// to true on the remainder.
        /// </summary>
        internal static IChangedUnitProperties ReadChangedUnitProperties(Message message)
        {
            Reader reader = message.GetBodyReader();
            // Skipping this string is required; without it ReadFrom would start on the interface
            // name instead of on the property data.
            reader.ReadString();
            return UnitProperties.ReadFrom(ref reader, true);
        }
        /// <summary>
        /// Takes the same steps as ReadChangedUnitProperties; the Func-based watcher overload uses
        /// this helper, and the Action-based one uses the other.
        /// </summary>
        internal static IChangedUnitProperties ReadChangedUnitPropertiesSignal(Message message)
        {
            Reader reader = message.GetBodyReader();
            reader.ReadString();
            return UnitProperties.ReadFrom(ref reader, true);
        }
        /// <summary>
        /// A single GetAll round trip fetches every property of the interface at once, instead of
        /// one Get per property as with the getters above.
        /// </summary>
        public Task<UnitProperties> GetPropertiesAsync()
            => Connection.CallMethodAsync(CreateGetAllPropertiesMessage(), (Message m, object? s) => ReadUnitProperties(m), this);
        /// <summary>
        /// Sends the same GetAll message as GetPropertiesAsync; only the static type of the parsed
        /// result differs.
        /// </summary>
        public Task<INullableUnitProperties> GetNullablePropertiesAsync()
            => Connection.CallMethodAsync(CreateGetAllPropertiesMessage(), (Message m, object? s) => ReadNullableUnitProperties(m), this);
        /// <summary>
        /// Convenience overload. The handler is passed as the state object, and the lambda casts
        /// n.State back to it, so the lambda captures nothing; n.Value carries the parsed changes.
        /// ObserverFlags.None is used.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<IChangedUnitProperties> handler, bool emitOnCapturedContext = true)
            => WatchPropertiesChangedAsync(n => ((Action<IChangedUnitProperties>)n.State!)(n.Value), ObserverFlags.None, emitOnCapturedContext, handler);
        /// <summary>
        /// Async form of the overload above. The handler's ValueTask is returned to the watcher
        /// rather than discarded.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Func<IChangedUnitProperties, ValueTask> handler, bool emitOnCapturedContext = true)
            => WatchPropertiesChangedAsync(n => ((Func<IChangedUnitProperties, ValueTask>)n.State!)(n.Value), ObserverFlags.None, emitOnCapturedContext, handler);
        /// <summary>
        /// Registers with the connection for property changes on this object's Destination, Path
        /// and interface. Each matching signal is parsed by ReadChangedUnitProperties before it
        /// reaches the handler. Disposing the returned IDisposable ends the subscription, and state
        /// is handed back to the handler through the notification.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Notification<IChangedUnitProperties>> handler, ObserverFlags flags, bool emitOnCapturedContext = true, object? state = null)
        => Connection.WatchPropertiesChangedAsync(
            Destination,
            Path,
            DBusInterfaceName,
            (Message m, object? s) => ReadChangedUnitProperties(m),
            handler,
            flags,
            emitOnCapturedContext,
            state);
        /// <summary>
        /// Same registration as the Action overload, but it awaits a handler that returns ValueTask
        /// and parses with ReadChangedUnitPropertiesSignal.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Func<Notification<IChangedUnitProperties>, ValueTask> handler, ObserverFlags flags, bool emitOnCapturedContext = true, object? state = null)
        => Connection.WatchPropertiesChangedAsync(
            Destination,
            Path,
            DBusInterfaceName,
            (Message m, object? s) => ReadChangedUnitPropertiesSignal(m),
            handler,
            flags,
            emitOnCapturedContext,
            state);
        /// <summary>
        /// Builds a call to the standard properties interface on the same destination and path. The
        /// body holds two strings, matching "ss": this interface's name, then the property name.
        /// </summary>
        private MessageBuffer CreateGetPropertyMessage(string property)
        {
            MessageWriter writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Destination,
                path: (string?)Path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            // The interface name must come first; Get takes the interface and then the property,
            // so reversing these would ask for the wrong property.
            writer.WriteString(DBusInterfaceName);
            writer.WriteString(property);
            return writer.CreateMessage();
        }
        /// <summary>
        /// Builds a GetAll call, whose body is a single string naming the interface whose
        /// properties are all wanted.
        /// </summary>
        private MessageBuffer CreateGetAllPropertiesMessage()
        {
            MessageWriter writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Destination,
                path: (string?)Path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "GetAll",
                signature: "s");
            // Only the interface name is written, which matches the single "s" in the signature
            // above.
            writer.WriteString(DBusInterfaceName);
            return writer.CreateMessage();
        }
    }
}
