/*
 * Wraps one systemd unit object on a D-Bus connection. Every request goes to the destination and
 * object path given at construction, under the org.freedesktop.systemd1.Unit interface.
 * Single-property reads send an org.freedesktop.DBus.Properties Get request and decode the variant
 * reply with a ReaderExtensions helper chosen for that property's wire type. GetAllPropertiesAsync
 * and the PropertiesChanged watcher both pass their a{sv} dictionaries through ReadProperties into
 * an OrgFreedesktopSystemd1UnitProperties object. Unit methods such as Start or Kill put their
 * parameters into a small argument struct, a matching Create...Message method serializes them, and
 * CallMethodAsync sends the buffer and hands any reply to a static reader lambda.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Tmds.DBus.SourceGenerator
{
    // https://www.freedesktop.org/wiki/Software/systemd/dbus/
    // https://www.freedesktop.org/software/systemd/man/latest/org.freedesktop.systemd1.html
    internal class OrgFreedesktopSystemd1UnitProxy
    {
        /// <summary>
        /// Interface name used in two roles. It is the first string argument of every Properties
        /// Get and GetAll request, naming whose property is wanted. It is also the interface header
        /// of the unit method calls and of the PropertiesChanged watch. Changing this one constant
        /// moves all of them together.
        /// </summary>
        private const string Interface = "org.freedesktop.systemd1.Unit";
        /// <summary>
        /// Connection that supplies message writers and sends every request and signal
        /// subscription. The proxy only stores it and never disposes it, so the caller owns its
        /// lifetime.
        /// </summary>
        private readonly DBusConnection _connection;
        /// <summary>
        /// Bus name written into the destination header of every outgoing message, including
        /// Properties requests and the signal watch set up by WatchPropertiesChangedAsync.
        /// </summary>
        private readonly string _destination;
        /// <summary>
        /// Object path of the unit. All requests and the PropertiesChanged subscription target this
        /// path, so one proxy instance always addresses the same single object.
        /// </summary>
        private readonly string _path;
        /// <summary>
        /// Stores the three values exactly as given, with no null or format checks. Every message
        /// builder below reads them unchanged, and all three fields are readonly, so the proxy
        /// needs no particular call order after construction.
        /// </summary>
        public OrgFreedesktopSystemd1UnitProxy(DBusConnection connection, string destination, string path)
        {
            _connection = connection;
            _destination = destination;
            _path = path;
        }

        /// <summary>
        /// Reads one property in a Properties Get round trip. CreateGetIdMessage builds the
        /// request, CallMethodAsync sends it, and the static lambda gets the reply Message plus the
        /// state object and passes both to ReaderExtensions.ReadMessage_v_s; its string result
        /// becomes the Task result. The lambda is static, so it captures nothing from the proxy.
        /// Every Get...PropertyAsync method below has this shape and differs only in the request
        /// builder and the reader chosen for the property's type.
        /// </summary>
        public Task<string> GetIdPropertyAsync()
            => _connection.CallMethodAsync(CreateGetIdMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        /// <summary>
        /// Same round trip, but the reply variant holds a string array, so the array reader is
        /// used. Each getter is a separate request: reading Names and Requires this way costs two
        /// round trips, while GetAllPropertiesAsync returns both from one reply.
        /// </summary>
        public Task<string[]> GetNamesPropertyAsync()
            => _connection.CallMethodAsync(CreateGetNamesMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        /// <summary>
        /// Single-string property. It uses the same reader as GetIdPropertyAsync. The reader chosen
        /// here must agree with the type ReadProperties expects for the key "Following" ("s");
        /// otherwise the two read paths would disagree about this property.
        /// </summary>
        public Task<string> GetFollowingPropertyAsync()
            => _connection.CallMethodAsync(CreateGetFollowingMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        /// <summary>
        /// Requires, Requisite, Wants, BindsTo and PartOf (this getter and the four after it) all
        /// use the string-array reader. This matches the "as" signature that ReadProperties passes
        /// to ReadSignature for the same keys.
        /// </summary>
        public Task<string[]> GetRequiresPropertyAsync()
            => _connection.CallMethodAsync(CreateGetRequiresMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        /// <summary>
        /// Only the property name written by CreateGetRequisiteMessage separates this getter from
        /// GetRequiresPropertyAsync; request shape, reply type and reader are the same.
        /// </summary>
        public Task<string[]> GetRequisitePropertyAsync()
            => _connection.CallMethodAsync(CreateGetRequisiteMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        /// <summary>
        /// The string array is handed back exactly as the reader produced it. The proxy keeps no
        /// cached copy, so every call asks the bus again and can return a different array than the
        /// last call.
        /// </summary>
        public Task<string[]> GetWantsPropertyAsync()
            => _connection.CallMethodAsync(CreateGetWantsMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetBindsToPropertyAsync()
            => _connection.CallMethodAsync(CreateGetBindsToMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetPartOfPropertyAsync()
            => _connection.CallMethodAsync(CreateGetPartOfMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        /// <summary>
        /// RequiredBy, RequisiteOf, WantedBy, BoundBy, ConsistsOf, Conflicts and ConflictedBy all
        /// decode string arrays the same way as the lists above. Only the property name in each
        /// Create...Message builder differs.
        /// </summary>
        public Task<string[]> GetRequiredByPropertyAsync()
            => _connection.CallMethodAsync(CreateGetRequiredByMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetRequisiteOfPropertyAsync()
            => _connection.CallMethodAsync(CreateGetRequisiteOfMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetWantedByPropertyAsync()
            => _connection.CallMethodAsync(CreateGetWantedByMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetBoundByPropertyAsync()
            => _connection.CallMethodAsync(CreateGetBoundByMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetConsistsOfPropertyAsync()
            => _connection.CallMethodAsync(CreateGetConsistsOfMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        /// <summary>
        /// Conflicts and ConflictedBy are two separate properties with two separate requests.
        /// Reading both does not guarantee one consistent snapshot, because the unit may change
        /// between the two round trips.
        /// </summary>
        public Task<string[]> GetConflictsPropertyAsync()
            => _connection.CallMethodAsync(CreateGetConflictsMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetConflictedByPropertyAsync()
            => _connection.CallMethodAsync(CreateGetConflictedByMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));

        /// <summary>
        /// Ordering lists Before and After are read like the dependency lists.
        /// CreateGetBeforeMessage writes "Before" as the second Get argument.
        /// </summary>
        public Task<string[]> GetBeforePropertyAsync()
            => _connection.CallMethodAsync(CreateGetBeforeMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetAfterPropertyAsync()
            => _connection.CallMethodAsync(CreateGetAfterMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));

        /// <summary>
        /// OnFailure, OnFailureOf, OnSuccess and OnSuccessOf each return a string array through the
        /// same "as" reader. Their names have no effect on decoding.
        /// </summary>
        public Task<string[]> GetOnFailurePropertyAsync()
            => _connection.CallMethodAsync(CreateGetOnFailureMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetOnFailureOfPropertyAsync()
            => _connection.CallMethodAsync(CreateGetOnFailureOfMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetOnSuccessPropertyAsync()
            => _connection.CallMethodAsync(CreateGetOnSuccessMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetOnSuccessOfPropertyAsync()
            => _connection.CallMethodAsync(CreateGetOnSuccessOfMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));


        /// <summary>
        /// Triggers and TriggeredBy follow the same string-array pattern. An empty list on the bus
        /// still reaches the caller through the same reader, with no special case in the proxy.
        /// </summary>
        public Task<string[]> GetTriggersPropertyAsync()
            => _connection.CallMethodAsync(CreateGetTriggersMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetTriggeredByPropertyAsync()
            => _connection.CallMethodAsync(CreateGetTriggeredByMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        /// <summary>
        /// PropagatesReloadTo, ReloadPropagatedFrom, PropagatesStopTo and StopPropagatedFrom are
        /// four independent string-array properties. Each is fetched with its own Get request.
        /// </summary>
        public Task<string[]> GetPropagatesReloadToPropertyAsync()
            => _connection.CallMethodAsync(CreateGetPropagatesReloadToMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetReloadPropagatedFromPropertyAsync()
            => _connection.CallMethodAsync(CreateGetReloadPropagatedFromMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));

        public Task<string[]> GetPropagatesStopToPropertyAsync()
            => _connection.CallMethodAsync(CreateGetPropagatesStopToMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetStopPropagatedFromPropertyAsync()
            => _connection.CallMethodAsync(CreateGetStopPropagatedFromMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        /// <summary>
        /// JoinsNamespaceOf, SliceOf, RequiresMountsFor and Documentation continue the string-array
        /// group. ReadProperties checks "as" for each of these keys as well.
        /// </summary>
        public Task<string[]> GetJoinsNamespaceOfPropertyAsync()
            => _connection.CallMethodAsync(CreateGetJoinsNamespaceOfMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetSliceOfPropertyAsync()
            => _connection.CallMethodAsync(CreateGetSliceOfMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetRequiresMountsForPropertyAsync()
            => _connection.CallMethodAsync(CreateGetRequiresMountsForMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<string[]> GetDocumentationPropertyAsync()
            => _connection.CallMethodAsync(CreateGetDocumentationMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        /// <summary>
        /// Description is a single string. It uses the same "s" reader as Id and Following, and
        /// ReadProperties reads the same key with reader.ReadString.
        /// </summary>
        public Task<string> GetDescriptionPropertyAsync()
            => _connection.CallMethodAsync(CreateGetDescriptionMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        /// <summary>
        /// LoadState, ActiveState, FreezerState and SubState arrive as plain strings, not enums.
        /// The proxy does no mapping, so any comparison with particular state names happens in the
        /// caller on the raw text.
        /// </summary>
        public Task<string> GetLoadStatePropertyAsync()
            => _connection.CallMethodAsync(CreateGetLoadStateMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<string> GetActiveStatePropertyAsync()
            => _connection.CallMethodAsync(CreateGetActiveStateMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<string> GetFreezerStatePropertyAsync()
            => _connection.CallMethodAsync(CreateGetFreezerStateMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<string> GetSubStatePropertyAsync()
            => _connection.CallMethodAsync(CreateGetSubStateMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));

        /// <summary>
        /// FragmentPath and SourcePath are single strings. DropInPaths, two getters later, is a
        /// string array even though it sits among the path properties.
        /// </summary>
        public Task<string> GetFragmentPathPropertyAsync()
            => _connection.CallMethodAsync(CreateGetFragmentPathMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<string> GetSourcePathPropertyAsync()
            => _connection.CallMethodAsync(CreateGetSourcePathMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<string[]> GetDropInPathsPropertyAsync()
            => _connection.CallMethodAsync(CreateGetDropInPathsMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));

        /// <summary>
        /// UnitFileState and UnitFilePreset are single strings, read with the same "s" reader as
        /// the state properties above.
        /// </summary>
        public Task<string> GetUnitFileStatePropertyAsync()
            => _connection.CallMethodAsync(CreateGetUnitFileStateMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<string> GetUnitFilePresetPropertyAsync()
            => _connection.CallMethodAsync(CreateGetUnitFilePresetMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));

        /// <summary>
        /// Timestamp properties come back as ulong through the "t" reader. Reading
        /// StateChangeTimestamp and its Monotonic twin with two calls may return values from two
        /// different moments; GetAllPropertiesAsync delivers both from one reply.
        /// </summary>
        public Task<ulong> GetStateChangeTimestampPropertyAsync()
            => _connection.CallMethodAsync(CreateGetStateChangeTimestampMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetStateChangeTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync(CreateGetStateChangeTimestampMonotonicMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        /// <summary>
        /// InactiveExit, ActiveEnter, ActiveExit and InactiveEnter timestamps, each with a
        /// Monotonic twin, make eight getters with identical shape. Only the property name written
        /// into the request differs.
        /// </summary>
        public Task<ulong> GetInactiveExitTimestampPropertyAsync()
            => _connection.CallMethodAsync(CreateGetInactiveExitTimestampMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetInactiveExitTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync(CreateGetInactiveExitTimestampMonotonicMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetActiveEnterTimestampPropertyAsync()
            => _connection.CallMethodAsync(CreateGetActiveEnterTimestampMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetActiveEnterTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync(CreateGetActiveEnterTimestampMonotonicMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetActiveExitTimestampPropertyAsync()
            => _connection.CallMethodAsync(CreateGetActiveExitTimestampMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetActiveExitTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync(CreateGetActiveExitTimestampMonotonicMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetInactiveEnterTimestampPropertyAsync()
            => _connection.CallMethodAsync(CreateGetInactiveEnterTimestampMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetInactiveEnterTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync(CreateGetInactiveEnterTimestampMonotonicMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        /// <summary>
        /// Boolean flags decode through the "b" reader into bool. A Get reply carries a value for
        /// the named property, so false here was read from the reply. In the GetAll path, by
        /// contrast, false can also mean the key was absent.
        /// </summary>
        public Task<bool> GetCanStartPropertyAsync()
            => _connection.CallMethodAsync(CreateGetCanStartMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        public Task<bool> GetCanStopPropertyAsync()
            => _connection.CallMethodAsync(CreateGetCanStopMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        public Task<bool> GetCanReloadPropertyAsync()
            => _connection.CallMethodAsync(CreateGetCanReloadMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        public Task<bool> GetCanIsolatePropertyAsync()
            => _connection.CallMethodAsync(CreateGetCanIsolateMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        /// <summary>
        /// CanClean sits among the boolean Can... flags but is a string array both here and in
        /// ReadProperties ("as"), so its reader differs from its neighbours.
        /// </summary>
        public Task<string[]> GetCanCleanPropertyAsync()
            => _connection.CallMethodAsync(CreateGetCanCleanMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        public Task<bool> GetCanFreezePropertyAsync()
            => _connection.CallMethodAsync(CreateGetCanFreezeMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        /// <summary>
        /// The reply variant holds a two-field struct of uint and object path, returned as a tuple
        /// named (jobId, jobPath). The Job property names the same fields (Id, Path). Tuple element
        /// names exist only at compile time, so values pass between the two without conversion.
        /// </summary>
        public Task<(uint jobId, ObjectPath jobPath)> GetJobPropertyAsync()
            => _connection.CallMethodAsync(CreateGetJobMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_ruoz(m, s));
        /// <summary>
        /// StopWhenUnneeded, RefuseManualStart, RefuseManualStop, AllowIsolate and
        /// DefaultDependencies form another run of bool getters that share the "b" reader.
        /// </summary>
        public Task<bool> GetStopWhenUnneededPropertyAsync()
            => _connection.CallMethodAsync(CreateGetStopWhenUnneededMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        public Task<bool> GetRefuseManualStartPropertyAsync()
            => _connection.CallMethodAsync(CreateGetRefuseManualStartMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        public Task<bool> GetRefuseManualStopPropertyAsync()
            => _connection.CallMethodAsync(CreateGetRefuseManualStopMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        public Task<bool> GetAllowIsolatePropertyAsync()
            => _connection.CallMethodAsync(CreateGetAllowIsolateMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        public Task<bool> GetDefaultDependenciesPropertyAsync()
            => _connection.CallMethodAsync(CreateGetDefaultDependenciesMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        /// <summary>
        /// OnSuccessJobMode and OnFailureJobMode are strings, read with the "s" reader.
        /// </summary>
        public Task<string> GetOnSuccessJobModePropertyAsync()
            => _connection.CallMethodAsync(CreateGetOnSuccessJobModeMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<string> GetOnFailureJobModePropertyAsync()
            => _connection.CallMethodAsync(CreateGetOnFailureJobModeMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<bool> GetIgnoreOnIsolatePropertyAsync()
            => _connection.CallMethodAsync(CreateGetIgnoreOnIsolateMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        /// <summary>
        /// NeedDaemonReload is a bool read fresh on every call. The proxy never caches it, so
        /// polling this getter sends a new request each time.
        /// </summary>
        public Task<bool> GetNeedDaemonReloadPropertyAsync()
            => _connection.CallMethodAsync(CreateGetNeedDaemonReloadMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        /// <summary>
        /// Markers is a string array, matching the "as" case in ReadProperties.
        /// </summary>
        public Task<string[]> GetMarkersPropertyAsync()
            => _connection.CallMethodAsync(CreateGetMarkersMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        /// <summary>
        /// JobTimeoutUSec and JobRunningTimeoutUSec are ulong values from the "t" reader. No unit
        /// conversion happens in the proxy.
        /// </summary>
        public Task<ulong> GetJobTimeoutUSecPropertyAsync()
            => _connection.CallMethodAsync(CreateGetJobTimeoutUSecMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetJobRunningTimeoutUSecPropertyAsync()
            => _connection.CallMethodAsync(CreateGetJobRunningTimeoutUSecMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        /// <summary>
        /// JobTimeoutAction and JobTimeoutRebootArgument are strings. They are separate requests
        /// even though both describe job timeouts.
        /// </summary>
        public Task<string> GetJobTimeoutActionPropertyAsync()
            => _connection.CallMethodAsync(CreateGetJobTimeoutActionMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<string> GetJobTimeoutRebootArgumentPropertyAsync()
            => _connection.CallMethodAsync(CreateGetJobTimeoutRebootArgumentMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        /// <summary>
        /// ConditionResult and AssertResult are bools. Each pairs with a timestamp getter below,
        /// but each value is fetched on its own.
        /// </summary>
        public Task<bool> GetConditionResultPropertyAsync()
            => _connection.CallMethodAsync(CreateGetConditionResultMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        public Task<bool> GetAssertResultPropertyAsync()
            => _connection.CallMethodAsync(CreateGetAssertResultMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        public Task<ulong> GetConditionTimestampPropertyAsync()
            => _connection.CallMethodAsync(CreateGetConditionTimestampMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetConditionTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync(CreateGetConditionTimestampMonotonicMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetAssertTimestampPropertyAsync()
            => _connection.CallMethodAsync(CreateGetAssertTimestampMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        public Task<ulong> GetAssertTimestampMonotonicPropertyAsync()
            => _connection.CallMethodAsync(CreateGetAssertTimestampMonotonicMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        /// <summary>
        /// Conditions and Asserts share one reader that returns an array of five-field tuples
        /// (string, bool, bool, string, int), the layout ReadProperties checks as "a(sbbsi)". These
        /// tuples are unnamed. The property class names the elements Type, Trigger, Negate,
        /// Parameter and Result, and the compiler treats both forms as the same type.
        /// </summary>
        public Task<(string, bool, bool, string, int)[]> GetConditionsPropertyAsync()
            => _connection.CallMethodAsync(CreateGetConditionsMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_arsbbsiz(m, s));
        public Task<(string, bool, bool, string, int)[]> GetAssertsPropertyAsync()
            => _connection.CallMethodAsync(CreateGetAssertsMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_arsbbsiz(m, s));
        /// <summary>
        /// LoadError is a struct of two strings, returned as an unnamed (string, string) tuple.
        /// ReadProperties decodes the same key with signature "(ss)".
        /// </summary>
        public Task<(string, string)> GetLoadErrorPropertyAsync()
            => _connection.CallMethodAsync(CreateGetLoadErrorMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_rssz(m, s));
        /// <summary>
        /// Transient and Perpetual are bools read with the "b" reader.
        /// </summary>
        public Task<bool> GetTransientPropertyAsync()
            => _connection.CallMethodAsync(CreateGetTransientMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        public Task<bool> GetPerpetualPropertyAsync()
            => _connection.CallMethodAsync(CreateGetPerpetualMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_b(m, s));
        /// <summary>
        /// StartLimitIntervalUSec is a ulong from the "t" reader.
        /// </summary>
        public Task<ulong> GetStartLimitIntervalUSecPropertyAsync()
            => _connection.CallMethodAsync(CreateGetStartLimitIntervalUSecMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_t(m, s));
        /// <summary>
        /// This is the only unsigned 32-bit property. It uses the "u" reader, and ReadProperties
        /// also reads it with ReadUInt32, so a count such as 4000000000 stays positive in both
        /// paths.
        /// </summary>
        public Task<uint> GetStartLimitBurstPropertyAsync()
            => _connection.CallMethodAsync(CreateGetStartLimitBurstMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_u(m, s));
        /// <summary>
        /// StartLimitAction, FailureAction and SuccessAction are strings. Each exit-status property
        /// that follows them is a signed int.
        /// </summary>
        public Task<string> GetStartLimitActionPropertyAsync()
            => _connection.CallMethodAsync(CreateGetStartLimitActionMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<string> GetFailureActionPropertyAsync()
            => _connection.CallMethodAsync(CreateGetFailureActionMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        /// <summary>
        /// Exit status is read as signed 32-bit. A wire value of -1 stays -1 here, where reading
        /// the same bits through the "u" reader would give 4294967295.
        /// </summary>
        public Task<int> GetFailureActionExitStatusPropertyAsync()
            => _connection.CallMethodAsync(CreateGetFailureActionExitStatusMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_i(m, s));
        public Task<string> GetSuccessActionPropertyAsync()
            => _connection.CallMethodAsync(CreateGetSuccessActionMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<int> GetSuccessActionExitStatusPropertyAsync()
            => _connection.CallMethodAsync(CreateGetSuccessActionExitStatusMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_i(m, s));
        /// <summary>
        /// RebootArgument is a single string, read the same way as JobTimeoutRebootArgument above.
        /// </summary>
        public Task<string> GetRebootArgumentPropertyAsync()
            => _connection.CallMethodAsync(CreateGetRebootArgumentMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        /// <summary>
        /// Returned as raw bytes from the "ay" reader. The proxy does no length check or
        /// formatting, so any textual form must be built by the caller.
        /// </summary>
        public Task<byte[]> GetInvocationIDPropertyAsync()
            => _connection.CallMethodAsync(CreateGetInvocationIDMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_ay(m, s));
        /// <summary>
        /// CollectMode is a string. Refs, next, is a string array.
        /// </summary>
        public Task<string> GetCollectModePropertyAsync()
            => _connection.CallMethodAsync(CreateGetCollectModeMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_s(m, s));
        public Task<string[]> GetRefsPropertyAsync()
            => _connection.CallMethodAsync(CreateGetRefsMessage(), static (Message m, object? s) => ReaderExtensions.ReadMessage_v_as(m, s));
        /// <summary>
        /// Fetches every property of the interface in one Properties GetAll call. GetBodyReader
        /// positions a reader at the start of the reply body, and ReadProperties gets it without a
        /// changed list, so it only fills the object. Keys the bus leaves out keep their defaults:
        /// null for strings and arrays, zero or false for numbers and flags, and default tuples for
        /// Job and LoadError.
        /// </summary>
        public Task<OrgFreedesktopSystemd1UnitProperties> GetAllPropertiesAsync()
            => _connection.CallMethodAsync(CreateGetAllMessage(), static (Message m, object? s) => { var reader = m.GetBodyReader(); return ReadProperties(ref reader); });
        /// <summary>
        /// Decodes an a{sv} dictionary, starting at the reader's current position, into a new
        /// properties object. When changed is supplied, it also records each recognized key in wire
        /// order. GetAllPropertiesAsync calls it with changed null and CreatePropertyChanges with a
        /// list. The reader is passed by ref because the signal path goes on reading after the
        /// dictionary ends. Example: entries ActiveState="active" and SubState="running" give an
        /// object with only those two set and changed = [ActiveState, SubState].
        /// </summary>
        private static OrgFreedesktopSystemd1UnitProperties ReadProperties(ref Reader reader, List<string>? changed = null)
        {
            // A new object on every call, so earlier results are never merged in. A
            // PropertiesChanged update therefore yields only the values carried by that one
            // signal.
            var props = new OrgFreedesktopSystemd1UnitProperties();
            // Opens the dictionary array. The D-Bus wire format aligns dict entries like structs,
            // hence DBusType.Struct as the element type. The returned end marker bounds the loop
            // below.
            ArrayEnd headersEnd = reader.ReadArrayStart(DBusType.Struct);
            // Runs until the reader reaches the array end. For an empty dictionary the body never
            // runs and the method returns an object holding only defaults.
            while (reader.HasNext(headersEnd))
            {
                // Each entry starts with its key string; the variant value follows and is consumed
                // by the matching case, or by the default branch.
                string key = reader.ReadString();
                // Keys match by exact, case-sensitive name. If a key appears twice, the later
                // value overwrites the earlier one and changed lists the name twice.
                switch (key)
                {
                    case "Id":
                        // The variant's signature comes before its value and must be consumed
                        // first so the reader sits on the value. ReadSignature is given the
                        // signature this case expects, here "s".
                        reader.ReadSignature("s");
                        props.Id = reader.ReadString();
                        // Null-conditional add. In the GetAll path changed is null and nothing is
                        // recorded. In the signal path the name marks this member as carried by
                        // the update.
                        changed?.Add("Id");
                        break;
                    case "Names":
                        reader.ReadSignature("as");
                        // ReadArray_as takes the reader by ref and moves it past the whole array,
                        // so the next loop pass starts at the next dictionary entry.
                        props.Names = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("Names");
                        break;
                    case "Following":
                        reader.ReadSignature("s");
                        props.Following = reader.ReadString();
                        changed?.Add("Following");
                        break;
                    case "Requires":
                        reader.ReadSignature("as");
                        props.Requires = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("Requires");
                        break;
                    case "Requisite":
                        reader.ReadSignature("as");
                        props.Requisite = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("Requisite");
                        break;
                    case "Wants":
                        reader.ReadSignature("as");
                        props.Wants = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("Wants");
                        break;
                    case "BindsTo":
                        reader.ReadSignature("as");
                        props.BindsTo = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("BindsTo");
                        break;
                    case "PartOf":
                        reader.ReadSignature("as");
                        props.PartOf = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("PartOf");
                        break;
                    case "RequiredBy":
                        reader.ReadSignature("as");
                        props.RequiredBy = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("RequiredBy");
                        break;
                    case "RequisiteOf":
                        reader.ReadSignature("as");
                        props.RequisiteOf = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("RequisiteOf");
                        break;
                    case "WantedBy":
                        reader.ReadSignature("as");
                        props.WantedBy = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("WantedBy");
                        break;
                    case "BoundBy":
                        reader.ReadSignature("as");
                        props.BoundBy = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("BoundBy");
                        break;
                    case "ConsistsOf":
                        reader.ReadSignature("as");
                        props.ConsistsOf = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("ConsistsOf");
                        break;
                    case "Conflicts":
                        reader.ReadSignature("as");
                        props.Conflicts = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("Conflicts");
                        break;
                    case "ConflictedBy":
                        reader.ReadSignature("as");
                        props.ConflictedBy = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("ConflictedBy");
                        break;
                    case "Before":
                        reader.ReadSignature("as");
                        props.Before = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("Before");
                        break;
                    case "After":
                        reader.ReadSignature("as");
                        props.After = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("After");
                        break;
                    case "OnFailure":
                        reader.ReadSignature("as");
                        props.OnFailure = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("OnFailure");
                        break;
                    case "OnFailureOf":
                        reader.ReadSignature("as");
                        props.OnFailureOf = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("OnFailureOf");
                        break;
                    case "OnSuccess":
                        reader.ReadSignature("as");
                        props.OnSuccess = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("OnSuccess");
                        break;
                    case "OnSuccessOf":
                        reader.ReadSignature("as");
                        props.OnSuccessOf = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("OnSuccessOf");
                        break;

                    // The string-array cases from Triggers through Documentation repeat the same
                    // three steps: expect "as", read the array, record the name.
                    case "Triggers":
                        reader.ReadSignature("as");
                        props.Triggers = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("Triggers");
                        break;
                    case "TriggeredBy":
                        reader.ReadSignature("as");
                        props.TriggeredBy = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("TriggeredBy");
                        break;
                    case "PropagatesReloadTo":
                        reader.ReadSignature("as");
                        props.PropagatesReloadTo = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("PropagatesReloadTo");
                        break;
                    case "ReloadPropagatedFrom":
                        reader.ReadSignature("as");
                        props.ReloadPropagatedFrom = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("ReloadPropagatedFrom");
                        break;
                    case "PropagatesStopTo":
                        reader.ReadSignature("as");
                        props.PropagatesStopTo = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("PropagatesStopTo");
                        break;
                    case "StopPropagatedFrom":
                        reader.ReadSignature("as");
                        props.StopPropagatedFrom = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("StopPropagatedFrom");
                        break;
                    case "JoinsNamespaceOf":
                        reader.ReadSignature("as");
                        props.JoinsNamespaceOf = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("JoinsNamespaceOf");
                        break;
                    case "SliceOf":
                        reader.ReadSignature("as");
                        props.SliceOf = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("SliceOf");
                        break;
                    case "RequiresMountsFor":
                        reader.ReadSignature("as");
                        props.RequiresMountsFor = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("RequiresMountsFor");
                        break;
                    case "Documentation":
                        reader.ReadSignature("as");
                        props.Documentation = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("Documentation");
                        break;
                    // The string cases from Description through SubState each expect "s" and store
                    // the result of reader.ReadString.
                    case "Description":
                        reader.ReadSignature("s");
                        props.Description = reader.ReadString();
                        changed?.Add("Description");
                        break;
                    case "LoadState":
                        reader.ReadSignature("s");
                        props.LoadState = reader.ReadString();
                        changed?.Add("LoadState");
                        break;
                    case "ActiveState":
                        reader.ReadSignature("s");
                        props.ActiveState = reader.ReadString();
                        changed?.Add("ActiveState");
                        break;
                    case "FreezerState":
                        reader.ReadSignature("s");
                        props.FreezerState = reader.ReadString();
                        changed?.Add("FreezerState");
                        break;
                    case "SubState":
                        reader.ReadSignature("s");
                        props.SubState = reader.ReadString();
                        changed?.Add("SubState");
                        break;
                    case "FragmentPath":
                        reader.ReadSignature("s");
                        props.FragmentPath = reader.ReadString();
                        changed?.Add("FragmentPath");
                        break;
                    case "SourcePath":
                        reader.ReadSignature("s");
                        props.SourcePath = reader.ReadString();
                        changed?.Add("SourcePath");
                        break;
                    case "DropInPaths":
                        reader.ReadSignature("as");
                        props.DropInPaths = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("DropInPaths");
                        break;
                    case "UnitFileState":
                        reader.ReadSignature("s");
                        props.UnitFileState = reader.ReadString();
                        changed?.Add("UnitFileState");
                        break;
                    case "UnitFilePreset":
                        reader.ReadSignature("s");
                        props.UnitFilePreset = reader.ReadString();
                        changed?.Add("UnitFilePreset");
                        break;
                    // Timestamp keys expect "t" and read a UInt64. A timestamp missing from the
                    // dictionary stays 0, which looks the same as a real 0 unless changed is
                    // checked.
                    case "StateChangeTimestamp":
                        reader.ReadSignature("t");
                        props.StateChangeTimestamp = reader.ReadUInt64();
                        changed?.Add("StateChangeTimestamp");
                        break;
                    case "StateChangeTimestampMonotonic":
                        reader.ReadSignature("t");
                        props.StateChangeTimestampMonotonic = reader.ReadUInt64();
                        changed?.Add("StateChangeTimestampMonotonic");
                        break;
                    case "InactiveExitTimestamp":
                        reader.ReadSignature("t");
                        props.InactiveExitTimestamp = reader.ReadUInt64();
                        changed?.Add("InactiveExitTimestamp");
                        break;
                    case "InactiveExitTimestampMonotonic":
                        reader.ReadSignature("t");
                        props.InactiveExitTimestampMonotonic = reader.ReadUInt64();
                        changed?.Add("InactiveExitTimestampMonotonic");
                        break;
                    case "ActiveEnterTimestamp":
                        reader.ReadSignature("t");
                        props.ActiveEnterTimestamp = reader.ReadUInt64();
                        changed?.Add("ActiveEnterTimestamp");
                        break;
                    case "ActiveEnterTimestampMonotonic":
                        reader.ReadSignature("t");
                        props.ActiveEnterTimestampMonotonic = reader.ReadUInt64();
                        changed?.Add("ActiveEnterTimestampMonotonic");
                        break;
                    case "ActiveExitTimestamp":
                        reader.ReadSignature("t");
                        props.ActiveExitTimestamp = reader.ReadUInt64();
                        changed?.Add("ActiveExitTimestamp");
                        break;
                    case "ActiveExitTimestampMonotonic":
                        reader.ReadSignature("t");
                        props.ActiveExitTimestampMonotonic = reader.ReadUInt64();
                        changed?.Add("ActiveExitTimestampMonotonic");
                        break;
                    case "InactiveEnterTimestamp":
                        reader.ReadSignature("t");
                        props.InactiveEnterTimestamp = reader.ReadUInt64();
                        changed?.Add("InactiveEnterTimestamp");
                        break;
                    case "InactiveEnterTimestampMonotonic":
                        reader.ReadSignature("t");
                        props.InactiveEnterTimestampMonotonic = reader.ReadUInt64();
                        changed?.Add("InactiveEnterTimestampMonotonic");
                        break;
                    // Boolean keys expect "b". With changed null, a false value and a missing key
                    // give the same result.
                    case "CanStart":
                        reader.ReadSignature("b");
                        props.CanStart = reader.ReadBool();
                        changed?.Add("CanStart");
                        break;
                    case "CanStop":
                        reader.ReadSignature("b");
                        props.CanStop = reader.ReadBool();
                        changed?.Add("CanStop");
                        break;
                    case "CanReload":
                        reader.ReadSignature("b");
                        props.CanReload = reader.ReadBool();
                        changed?.Add("CanReload");
                        break;
                    case "CanIsolate":
                        reader.ReadSignature("b");
                        props.CanIsolate = reader.ReadBool();
                        changed?.Add("CanIsolate");
                        break;
                    // CanClean is the one "Can" key with an "as" signature; it is read as a string
                    // array, not a bool.
                    case "CanClean":
                        reader.ReadSignature("as");
                        props.CanClean = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("CanClean");
                        break;
                    case "CanFreeze":
                        reader.ReadSignature("b");
                        props.CanFreeze = reader.ReadBool();
                        changed?.Add("CanFreeze");
                        break;
                    // Job expects a struct signature "(uo)" and is read by
                    // ReaderExtensions.ReadStruct_ruoz into a (uint, ObjectPath) tuple.
                    case "Job":
                        reader.ReadSignature("(uo)");
                        props.Job = ReaderExtensions.ReadStruct_ruoz(ref reader);
                        changed?.Add("Job");
                        break;
                    case "StopWhenUnneeded":
                        reader.ReadSignature("b");
                        props.StopWhenUnneeded = reader.ReadBool();
                        changed?.Add("StopWhenUnneeded");
                        break;
                    case "RefuseManualStart":
                        reader.ReadSignature("b");
                        props.RefuseManualStart = reader.ReadBool();
                        changed?.Add("RefuseManualStart");
                        break;
                    case "RefuseManualStop":
                        reader.ReadSignature("b");
                        props.RefuseManualStop = reader.ReadBool();
                        changed?.Add("RefuseManualStop");
                        break;
                    case "AllowIsolate":
                        reader.ReadSignature("b");
                        props.AllowIsolate = reader.ReadBool();
                        changed?.Add("AllowIsolate");
                        break;
                    case "DefaultDependencies":
                        reader.ReadSignature("b");
                        props.DefaultDependencies = reader.ReadBool();
                        changed?.Add("DefaultDependencies");
                        break;
                    case "OnSuccessJobMode":
                        reader.ReadSignature("s");
                        props.OnSuccessJobMode = reader.ReadString();
                        changed?.Add("OnSuccessJobMode");
                        break;
                    case "OnFailureJobMode":
                        reader.ReadSignature("s");
                        props.OnFailureJobMode = reader.ReadString();
                        changed?.Add("OnFailureJobMode");
                        break;
                    case "IgnoreOnIsolate":
                        reader.ReadSignature("b");
                        props.IgnoreOnIsolate = reader.ReadBool();
                        changed?.Add("IgnoreOnIsolate");
                        break;
                    case "NeedDaemonReload":
                        reader.ReadSignature("b");
                        props.NeedDaemonReload = reader.ReadBool();
                        changed?.Add("NeedDaemonReload");
                        break;
                    case "Markers":
                        reader.ReadSignature("as");
                        props.Markers = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("Markers");
                        break;

                    // Both job timeout values are ulong, read as UInt64 after a "t" signature.
                    case "JobTimeoutUSec":
                        reader.ReadSignature("t");
                        props.JobTimeoutUSec = reader.ReadUInt64();
                        changed?.Add("JobTimeoutUSec");
                        break;
                    case "JobRunningTimeoutUSec":
                        reader.ReadSignature("t");
                        props.JobRunningTimeoutUSec = reader.ReadUInt64();
                        changed?.Add("JobRunningTimeoutUSec");
                        break;
                    case "JobTimeoutAction":
                        reader.ReadSignature("s");
                        props.JobTimeoutAction = reader.ReadString();
                        changed?.Add("JobTimeoutAction");
                        break;
                    case "JobTimeoutRebootArgument":
                        reader.ReadSignature("s");
                        props.JobTimeoutRebootArgument = reader.ReadString();
                        changed?.Add("JobTimeoutRebootArgument");
                        break;
                    case "ConditionResult":
                        reader.ReadSignature("b");
                        props.ConditionResult = reader.ReadBool();
                        changed?.Add("ConditionResult");
                        break;
                    case "AssertResult":
                        reader.ReadSignature("b");
                        props.AssertResult = reader.ReadBool();
                        changed?.Add("AssertResult");
                        break;
                    case "ConditionTimestamp":
                        reader.ReadSignature("t");
                        props.ConditionTimestamp = reader.ReadUInt64();
                        changed?.Add("ConditionTimestamp");
                        break;
                    case "ConditionTimestampMonotonic":
                        reader.ReadSignature("t");
                        props.ConditionTimestampMonotonic = reader.ReadUInt64();
                        changed?.Add("ConditionTimestampMonotonic");
                        break;
                    case "AssertTimestamp":
                        reader.ReadSignature("t");
                        props.AssertTimestamp = reader.ReadUInt64();
                        changed?.Add("AssertTimestamp");
                        break;
                    case "AssertTimestampMonotonic":
                        reader.ReadSignature("t");
                        props.AssertTimestampMonotonic = reader.ReadUInt64();
                        changed?.Add("AssertTimestampMonotonic");
                        break;
                    // Conditions expect an array of five-field structs, "a(sbbsi)".
                    // ReadArray_arsbbsiz returns them as tuples in wire order.
                    case "Conditions":
                        reader.ReadSignature("a(sbbsi)");
                        props.Conditions = ReaderExtensions.ReadArray_arsbbsiz(ref reader);
                        changed?.Add("Conditions");
                        break;
                    // Asserts use the same signature and reader as Conditions. Only the target
                    // member and the recorded name differ.
                    case "Asserts":
                        reader.ReadSignature("a(sbbsi)");
                        props.Asserts = ReaderExtensions.ReadArray_arsbbsiz(ref reader);
                        changed?.Add("Asserts");
                        break;
                    // LoadError expects "(ss)" and is read by ReadStruct_rssz as a two-string
                    // tuple. When the key is absent, LoadError stays the default tuple with both
                    // strings null.
                    case "LoadError":
                        reader.ReadSignature("(ss)");
                        props.LoadError = ReaderExtensions.ReadStruct_rssz(ref reader);
                        changed?.Add("LoadError");
                        break;
                    case "Transient":
                        reader.ReadSignature("b");
                        props.Transient = reader.ReadBool();
                        changed?.Add("Transient");
                        break;
                    case "Perpetual":
                        reader.ReadSignature("b");
                        props.Perpetual = reader.ReadBool();
                        changed?.Add("Perpetual");
                        break;
                    case "StartLimitIntervalUSec":
                        reader.ReadSignature("t");
                        props.StartLimitIntervalUSec = reader.ReadUInt64();
                        changed?.Add("StartLimitIntervalUSec");
                        break;
                    // StartLimitBurst is the only "u" key and uses ReadUInt32, matching the uint
                    // member type.
                    case "StartLimitBurst":
                        reader.ReadSignature("u");
                        props.StartLimitBurst = reader.ReadUInt32();
                        changed?.Add("StartLimitBurst");
                        break;
                    case "StartLimitAction":
                        reader.ReadSignature("s");
                        props.StartLimitAction = reader.ReadString();
                        changed?.Add("StartLimitAction");
                        break;
                    case "FailureAction":
                        reader.ReadSignature("s");
                        props.FailureAction = reader.ReadString();
                        changed?.Add("FailureAction");
                        break;
                    // Exit statuses expect "i" and use ReadInt32, so negative values survive. For
                    // example, -1 is stored as -1.
                    case "FailureActionExitStatus":
                        reader.ReadSignature("i");
                        props.FailureActionExitStatus = reader.ReadInt32();
                        changed?.Add("FailureActionExitStatus");
                        break;
                    case "SuccessAction":
                        reader.ReadSignature("s");
                        props.SuccessAction = reader.ReadString();
                        changed?.Add("SuccessAction");
                        break;
                    case "SuccessActionExitStatus":
                        reader.ReadSignature("i");
                        props.SuccessActionExitStatus = reader.ReadInt32();
                        changed?.Add("SuccessActionExitStatus");
                        break;
                    case "RebootArgument":
                        reader.ReadSignature("s");
                        props.RebootArgument = reader.ReadString();
                        changed?.Add("RebootArgument");
                        break;
                    // InvocationID expects "ay" and is read by ReadArray_ay into a byte array,
                    // stored without interpretation.
                    case "InvocationID":
                        reader.ReadSignature("ay");
                        props.InvocationID = ReaderExtensions.ReadArray_ay(ref reader);
                        changed?.Add("InvocationID");
                        break;
                    case "CollectMode":
                        reader.ReadSignature("s");
                        props.CollectMode = reader.ReadString();
                        changed?.Add("CollectMode");
                        break;
                    case "Refs":
                        reader.ReadSignature("as");
                        props.Refs = ReaderExtensions.ReadArray_as(ref reader);
                        changed?.Add("Refs");
                        break;
                    // An unknown key is not an error. ReadVariantValue reads the whole variant,
                    // signature and value, and discards it, which keeps the reader aligned on the
                    // next entry. Without this branch, any key not listed above would leave the
                    // reader in the middle of a value and break the decoding of every key after
                    // it.
                    default:
                        reader.ReadVariantValue();
                        break;
                }
            }

            // The returned object may be only partly filled. Callers in the signal path rely on
            // changed to know which members hold values from the signal.
            return props;
        }

/// <summary>
/// Plain mutable holder with one member per unit property that ReadProperties recognizes; it has no
/// logic and no validation. Reference-typed members are nullable and start null. Value-typed
/// members start at zero, false or a default tuple, and those defaults are all a result holds for
/// keys the bus did not send.
/// </summary>
public class OrgFreedesktopSystemd1UnitProperties
{
    /// <summary>
    /// Id and the other string members stay null unless their key was present in the dictionary
    /// that filled this object.
    /// </summary>
    public string? Id { get; set; }
    public string[]? Names { get; set; }
    public string? Following { get; set; }
    public string[]? Requires { get; set; }
    public string[]? Requisite { get; set; }
    public string[]? Wants { get; set; }
    public string[]? BindsTo { get; set; }
    public string[]? PartOf { get; set; }
    public string[]? RequiredBy { get; set; }
    public string[]? RequisiteOf { get; set; }
    public string[]? WantedBy { get; set; }
    public string[]? BoundBy { get; set; }
    public string[]? ConsistsOf { get; set; }
    public string[]? Conflicts { get; set; }
    public string[]? ConflictedBy { get; set; }
    public string[]? Before { get; set; }
    public string[]? After { get; set; }
    public string[]? OnFailure { get; set; }
    public string[]? OnFailureOf { get; set; }
    public string[]? OnSuccess { get; set; }
    public string[]? OnSuccessOf { get; set; }
    public string[]? Triggers { get; set; }
    public string[]? TriggeredBy { get; set; }
    public string[]? PropagatesReloadTo { get; set; }
    public string[]? ReloadPropagatedFrom { get; set; }
    public string[]? PropagatesStopTo { get; set; }
    public string[]? StopPropagatedFrom { get; set; }
    public string[]? JoinsNamespaceOf { get; set; }
    public string[]? SliceOf { get; set; }
    public string[]? RequiresMountsFor { get; set; }
    public string[]? Documentation { get; set; }
    public string? Description { get; set; }
    public string? LoadState { get; set; }
    public string? ActiveState { get; set; }
    public string? FreezerState { get; set; }
    public string? SubState { get; set; }
    public string? FragmentPath { get; set; }
    public string? SourcePath { get; set; }
    public string[]? DropInPaths { get; set; }
    public string? UnitFileState { get; set; }
    public string? UnitFilePreset { get; set; }
    /// <summary>
    /// Timestamp members are ulong, with 0 as the value left when ReadProperties saw no matching
    /// "t" entry.
    /// </summary>
    public ulong StateChangeTimestamp { get; set; }
    public ulong StateChangeTimestampMonotonic { get; set; }
    public ulong InactiveExitTimestamp { get; set; }
    public ulong InactiveExitTimestampMonotonic { get; set; }
    public ulong ActiveEnterTimestamp { get; set; }
    public ulong ActiveEnterTimestampMonotonic { get; set; }
    public ulong ActiveExitTimestamp { get; set; }
    public ulong ActiveExitTimestampMonotonic { get; set; }
    public ulong InactiveEnterTimestamp { get; set; }
    public ulong InactiveEnterTimestampMonotonic { get; set; }
    /// <summary>
    /// Flag members are bool and default to false. In a PropertiesChanged result, only names listed
    /// in changed show that a false came from the bus.
    /// </summary>
    public bool CanStart { get; set; }
    public bool CanStop { get; set; }
    public bool CanReload { get; set; }
    public bool CanIsolate { get; set; }
    public string[]? CanClean { get; set; }
    public bool CanFreeze { get; set; }
    /// <summary>
    /// Named tuple. When the key is absent, Id is 0 and Path holds default(ObjectPath).
    /// </summary>
    public (uint Id, ObjectPath Path) Job { get; set; }
    public bool StopWhenUnneeded { get; set; }
    public bool RefuseManualStart { get; set; }
    public bool RefuseManualStop { get; set; }
    public bool AllowIsolate { get; set; }
    public bool DefaultDependencies { get; set; }
    public string? OnSuccessJobMode { get; set; }
    public string? OnFailureJobMode { get; set; }
    public bool IgnoreOnIsolate { get; set; }
    public bool NeedDaemonReload { get; set; }
    public string[]? Markers { get; set; }
    public ulong JobTimeoutUSec { get; set; }
    public ulong JobRunningTimeoutUSec { get; set; }
    public string? JobTimeoutAction { get; set; }
    public string? JobTimeoutRebootArgument { get; set; }
    public bool ConditionResult { get; set; }
    public bool AssertResult { get; set; }
    public ulong ConditionTimestamp { get; set; }
    public ulong ConditionTimestampMonotonic { get; set; }
    public ulong AssertTimestamp { get; set; }
    public ulong AssertTimestampMonotonic { get; set; }
    /// <summary>
    /// Element names here document the five struct fields that ReadProperties fills in order from
    /// each "(sbbsi)" entry.
    /// </summary>
    public (string Type, bool Trigger, bool Negate, string Parameter, int Result)[]? Conditions { get; set; }
    public (string Type, bool Trigger, bool Negate, string Parameter, int Result)[]? Asserts { get; set; }
    /// <summary>
    /// LoadError is an unnamed tuple of two strings. Its default has both strings null.
    /// </summary>
    public (string, string) LoadError { get; set; }
    public bool Transient { get; set; }
    public bool Perpetual { get; set; }
    public ulong StartLimitIntervalUSec { get; set; }
    /// <summary>
    /// StartLimitBurst is uint to match the "u" wire type; the other numeric members are ulong or
    /// int.
    /// </summary>
    public uint StartLimitBurst { get; set; }
    public string? StartLimitAction { get; set; }
    public string? FailureAction { get; set; }
    public int FailureActionExitStatus { get; set; }
    public string? SuccessAction { get; set; }
    public int SuccessActionExitStatus { get; set; }
    public string? RebootArgument { get; set; }
    /// <summary>
    /// InvocationID is null when absent, and otherwise holds the bytes exactly as read.
    /// </summary>
    public byte[]? InvocationID { get; set; }
    public string? CollectMode { get; set; }
    public string[]? Refs { get; set; }
}

        /// <summary>
        /// Subscribes to PropertiesChanged notifications for this unit's destination, path and
        /// interface through SignalHelper, with CreatePropertyChanges as the static decoder. The
        /// handler takes an Exception? and a PropertyChanges value. emitOnCapturedContext and flags
        /// are passed on unchanged, defaulting to true and ObserverFlags.None. The IDisposable in
        /// the returned ValueTask is the handle SignalHelper gives back for this subscription.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(
            Action<Exception?, PropertyChanges<OrgFreedesktopSystemd1UnitProperties>> handler,
            bool emitOnCapturedContext = true,
            ObserverFlags flags = ObserverFlags.None)
            => SignalHelper.WatchPropertiesChangedAsync(
                _connection, _destination, _path, Interface,
                static (Message m, object? s) => CreatePropertyChanges(m, s),
                handler, emitOnCapturedContext, flags);


        /// <summary>
        /// Sends Start with the given mode. The mode is placed in a StartArguments struct and
        /// passed by ref to CreateStartMessage, which writes it as the single "s" argument. The
        /// reply's object path, read by ReadMessage_o, becomes the Task result.
        /// </summary>
        public Task<ObjectPath> StartAsync(string mode)
        {
            StartArguments arguments;
            arguments._proxy = this;
            arguments.mode = mode;
            return _connection.CallMethodAsync(CreateStartMessage(ref arguments), static (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s));
        }
        /// <summary>
        /// Same pattern as StartAsync with member "Stop". The reply is again decoded as one object
        /// path.
        /// </summary>
        public Task<ObjectPath> StopAsync(string mode)
        {
            StopArguments arguments;
            arguments._proxy = this;
            arguments.mode = mode;
            return _connection.CallMethodAsync(CreateStopMessage(ref arguments), static (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s));
        }
        /// <summary>
        /// Reload follows the Start pattern: one mode string in, one object path out.
        /// </summary>
        public Task<ObjectPath> ReloadAsync(string mode)
        {
            ReloadArguments arguments;
            arguments._proxy = this;
            arguments.mode = mode;
            return _connection.CallMethodAsync(CreateReloadMessage(ref arguments), static (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s));
        }
        /// <summary>
        /// Restart uses its own argument struct and builder. The wire shape is the same as Start:
        /// signature "s" in, object path out.
        /// </summary>
        public Task<ObjectPath> RestartAsync(string mode)
        {
            RestartArguments arguments;
            arguments._proxy = this;
            arguments.mode = mode;
            return _connection.CallMethodAsync(CreateRestartMessage(ref arguments), static (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s));
        }
        /// <summary>
        /// TryRestart has the same shape, with member name "TryRestart" set in
        /// CreateTryRestartMessage.
        /// </summary>
        public Task<ObjectPath> TryRestartAsync(string mode)
        {
            TryRestartArguments arguments;
            arguments._proxy = this;
            arguments.mode = mode;
            return _connection.CallMethodAsync(CreateTryRestartMessage(ref arguments), static (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s));
        }
        /// <summary>
        /// ReloadOrRestart sends one mode string and returns one object path, through its own
        /// builder.
        /// </summary>
        public Task<ObjectPath> ReloadOrRestartAsync(string mode)
        {
            ReloadOrRestartArguments arguments;
            arguments._proxy = this;
            arguments.mode = mode;
            return _connection.CallMethodAsync(CreateReloadOrRestartMessage(ref arguments), static (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s));
        }
        /// <summary>
        /// ReloadOrTryRestart is the last of the seven one-string methods; all of them share this
        /// request and reply shape.
        /// </summary>
        public Task<ObjectPath> ReloadOrTryRestartAsync(string mode)
        {
            ReloadOrTryRestartArguments arguments;
            arguments._proxy = this;
            arguments.mode = mode;
            return _connection.CallMethodAsync(CreateReloadOrTryRestartMessage(ref arguments), static (Message m, object? s) => ReaderExtensions.ReadMessage_o(m, s));
        }
        /// <summary>
        /// Sends EnqueueJob with jobType first and jobMode second, matching the "ss" signature. The
        /// result is a six-field tuple: uint, object path, string, object path, string, then an
        /// array of tuples with those same five fields, decoded in one pass by
        /// ReadMessage_uososaruososz.
        /// </summary>
        public Task<(uint, ObjectPath, string, ObjectPath, string, (uint, ObjectPath, string, ObjectPath, string)[])> EnqueueJobAsync(string jobType, string jobMode)
        {
            EnqueueJobArguments arguments;
            arguments._proxy = this;
            arguments.jobType = jobType;
            arguments.jobMode = jobMode;
            return _connection.CallMethodAsync(CreateEnqueueJobMessage(ref arguments), static (Message m, object? s) => ReaderExtensions.ReadMessage_uososaruososz(m, s));
        }
        /// <summary>
        /// Sends Kill with whom as a string and signal as an int32, signature "si". No reader is
        /// passed to CallMethodAsync, so the returned Task carries no value.
        /// </summary>
        public Task KillAsync(string whom, int signal)
        {
            KillArguments arguments;
            arguments._proxy = this;
            arguments.whom = whom;
            arguments.signal = signal;
            return _connection.CallMethodAsync(CreateKillMessage(ref arguments));
        }
        /// <summary>
        /// ResetFailed takes no parameters, so there is no argument struct and the builder writes
        /// no body.
        /// </summary>
        public Task ResetFailedAsync()
            => _connection.CallMethodAsync(CreateResetFailedMessage());
        /// <summary>
        /// Sends SetProperties with runtime as a bool followed by an array of (name, VariantValue)
        /// pairs, signature "ba(sv)". The array reference is stored in the struct as given and
        /// serialized by CreateSetPropertiesMessage.
        /// </summary>
        public Task SetPropertiesAsync(bool runtime, (string, VariantValue)[] properties)
        {
            SetPropertiesArguments arguments;
            arguments._proxy = this;
            arguments.runtime = runtime;
            arguments.properties = properties;
            return _connection.CallMethodAsync(CreateSetPropertiesMessage(ref arguments));
        }
        /// <summary>
        /// Ref and Unref, next, are parameterless calls with no reply value; each builds a
        /// header-only message.
        /// </summary>
        public Task RefAsync()
            => _connection.CallMethodAsync(CreateRefMessage());
        public Task UnrefAsync()
            => _connection.CallMethodAsync(CreateUnrefMessage());
        /// <summary>
        /// Sends Clean with mask as a string array, signature "as". The Task carries no result.
        /// </summary>
        public Task CleanAsync(string[] mask)
        {
            CleanArguments arguments;
            arguments._proxy = this;
            arguments.mask = mask;
            return _connection.CallMethodAsync(CreateCleanMessage(ref arguments));
        }
        /// <summary>
        /// Freeze and Thaw, next, are header-only calls with no parameters and no result value.
        /// </summary>
        public Task FreezeAsync()
            => _connection.CallMethodAsync(CreateFreezeMessage());
        public Task ThawAsync()
            => _connection.CallMethodAsync(CreateThawMessage());
        /// <summary>
        /// Builds the Properties Get request for Id. The header sends it to the unit's destination
        /// and path but names org.freedesktop.DBus.Properties as the interface and "ss" as the
        /// signature. The body must therefore hold exactly two strings, in order: the interface
        /// that owns the property, then the property name. Every CreateGet...Message below differs
        /// only in that second string.
        /// </summary>
        private MessageBuffer CreateGetIdMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            // Member "Get" with signature "ss" is the standard Properties read. The reply is a
            // single variant, which is why every getter's reader starts by unwrapping one.
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            // The first body string selects the unit interface. Swapping it with the next line
            // would ask for a property named after the interface.
            writer.WriteString(Interface);
            // This name must equal the key ReadProperties matches for the same value ("Id"). A
            // typo here would reach the bus as a request for a different, probably unknown,
            // property.
            writer.WriteString("Id");
            // CreateMessage runs while the writer is still alive. The using declaration disposes
            // the writer only when the method returns, after the buffer exists.
            return writer.CreateMessage();
        }

        /// <summary>
        /// Get request for "Names". Its reply is decoded by GetNamesPropertyAsync with the
        /// string-array reader.
        /// </summary>
        private MessageBuffer CreateGetNamesMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Names");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetFollowingMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Following");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetRequiresMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Requires");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetRequisiteMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Requisite");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetWantsMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Wants");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetBindsToMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("BindsTo");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetPartOfMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("PartOf");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetRequiredByMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("RequiredBy");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetRequisiteOfMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("RequisiteOf");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetWantedByMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("WantedBy");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetBoundByMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("BoundBy");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetConsistsOfMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("ConsistsOf");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetConflictsMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Conflicts");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetConflictedByMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("ConflictedBy");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Get request for "Before". The body has the same two strings as every other Get builder,
        /// only the second one changes.
        /// </summary>
        private MessageBuffer CreateGetBeforeMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Before");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetAfterMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("After");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetOnFailureMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("OnFailure");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetOnFailureOfMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("OnFailureOf");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetOnSuccessMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("OnSuccess");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetOnSuccessOfMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("OnSuccessOf");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetTriggersMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Triggers");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetTriggeredByMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("TriggeredBy");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetPropagatesReloadToMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("PropagatesReloadTo");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetReloadPropagatedFromMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("ReloadPropagatedFrom");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetPropagatesStopToMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("PropagatesStopTo");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetStopPropagatedFromMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("StopPropagatedFrom");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetJoinsNamespaceOfMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("JoinsNamespaceOf");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetSliceOfMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("SliceOf");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetRequiresMountsForMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("RequiresMountsFor");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetDocumentationMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Documentation");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Get request for "Description". Its reply variant is unwrapped by the "s" reader.
        /// </summary>
        private MessageBuffer CreateGetDescriptionMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Description");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetLoadStateMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("LoadState");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetActiveStateMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("ActiveState");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetFreezerStateMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("FreezerState");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetSubStateMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("SubState");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetFragmentPathMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("FragmentPath");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetSourcePathMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("SourcePath");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetDropInPathsMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("DropInPaths");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetUnitFileStateMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("UnitFileState");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetUnitFilePresetMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("UnitFilePreset");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Get request for "StateChangeTimestamp". Its reply is read as ulong by
        /// GetStateChangeTimestampPropertyAsync.
        /// </summary>
        private MessageBuffer CreateGetStateChangeTimestampMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("StateChangeTimestamp");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetStateChangeTimestampMonotonicMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("StateChangeTimestampMonotonic");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetInactiveExitTimestampMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InactiveExitTimestamp");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetInactiveExitTimestampMonotonicMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InactiveExitTimestampMonotonic");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetActiveEnterTimestampMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("ActiveEnterTimestamp");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetActiveEnterTimestampMonotonicMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("ActiveEnterTimestampMonotonic");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetActiveExitTimestampMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("ActiveExitTimestamp");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetActiveExitTimestampMonotonicMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("ActiveExitTimestampMonotonic");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetInactiveEnterTimestampMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InactiveEnterTimestamp");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetInactiveEnterTimestampMonotonicMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InactiveEnterTimestampMonotonic");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetCanStartMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("CanStart");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetCanStopMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("CanStop");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetCanReloadMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("CanReload");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetCanIsolateMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("CanIsolate");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Get request for "CanClean". The matching getter expects a string array, not a bool.
        /// </summary>
        private MessageBuffer CreateGetCanCleanMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("CanClean");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetCanFreezeMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("CanFreeze");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Get request for "Job". Its reply struct is read as a (uint, ObjectPath) tuple.
        /// </summary>
        private MessageBuffer CreateGetJobMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Job");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetStopWhenUnneededMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("StopWhenUnneeded");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetRefuseManualStartMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("RefuseManualStart");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetRefuseManualStopMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("RefuseManualStop");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetAllowIsolateMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("AllowIsolate");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetDefaultDependenciesMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("DefaultDependencies");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetOnSuccessJobModeMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("OnSuccessJobMode");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetOnFailureJobModeMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("OnFailureJobMode");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetIgnoreOnIsolateMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("IgnoreOnIsolate");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetNeedDaemonReloadMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("NeedDaemonReload");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetMarkersMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Markers");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetJobTimeoutUSecMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("JobTimeoutUSec");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetJobRunningTimeoutUSecMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("JobRunningTimeoutUSec");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetJobTimeoutActionMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("JobTimeoutAction");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetJobTimeoutRebootArgumentMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("JobTimeoutRebootArgument");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetConditionResultMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("ConditionResult");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetAssertResultMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("AssertResult");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetConditionTimestampMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("ConditionTimestamp");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetConditionTimestampMonotonicMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("ConditionTimestampMonotonic");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetAssertTimestampMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("AssertTimestamp");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetAssertTimestampMonotonicMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("AssertTimestampMonotonic");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Get request for "Conditions". Its reply is an array of five-field structs, decoded by
        /// the shared arsbbsiz reader.
        /// </summary>
        private MessageBuffer CreateGetConditionsMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Conditions");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetAssertsMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Asserts");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetLoadErrorMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("LoadError");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetTransientMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Transient");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetPerpetualMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Perpetual");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetStartLimitIntervalUSecMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("StartLimitIntervalUSec");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Get request for "StartLimitBurst", the only property decoded with the "u" reader.
        /// </summary>
        private MessageBuffer CreateGetStartLimitBurstMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("StartLimitBurst");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetStartLimitActionMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("StartLimitAction");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetFailureActionMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("FailureAction");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetFailureActionExitStatusMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("FailureActionExitStatus");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetSuccessActionMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("SuccessAction");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetSuccessActionExitStatusMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("SuccessActionExitStatus");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetRebootArgumentMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("RebootArgument");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Get request for "InvocationID". The getter returns the reply's byte array unchanged.
        /// </summary>
        private MessageBuffer CreateGetInvocationIDMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("InvocationID");
            return writer.CreateMessage();
        }

        private MessageBuffer CreateGetCollectModeMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("CollectMode");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Get request for "Refs", the last single-property builder. GetAll, next, replaces the
        /// per-property name with nothing.
        /// </summary>
        private MessageBuffer CreateGetRefsMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");
            writer.WriteString(Interface);
            writer.WriteString("Refs");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Builds the Properties GetAll request. Member "GetAll" with signature "s" means the body
        /// carries only the interface name, and the reply dictionary covers every property of that
        /// interface.
        /// </summary>
        private MessageBuffer CreateGetAllMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "GetAll",
                signature: "s");
            // This single string is the whole body. Leaving it out would no longer match the "s"
            // signature in the header.
            writer.WriteString(Interface);
            return writer.CreateMessage();
        }

        /// <summary>
        /// Decodes a PropertiesChanged signal body. Its fields come in a fixed order: interface
        /// name, dictionary of changed values, array of invalidated names. The steps below read
        /// them in that order because the reader moves forward only. Example: a signal carrying
        /// ActiveState and invalidating SubState yields props with ActiveState set, changed =
        /// [ActiveState], and invalidated = [SubState].
        /// </summary>
        internal static PropertyChanges<OrgFreedesktopSystemd1UnitProperties> CreatePropertyChanges(Message message, object? state)
        {
            var reader = message.GetBodyReader();
            // The interface name is read only to move the reader past it; it is not compared with
            // Interface here.
            reader.ReadString(); // Interface
            // Collects the names ReadProperties actually decoded, in wire order. This lets the
            // consumer tell a false or 0 that was sent from an untouched default.
            var changed = new List<string>();
            // The same reader continues by ref. When ReadProperties returns, it sits just past the
            // dictionary, where the invalidated array begins.
            var props = ReadProperties(ref reader, changed);
            // Invalidated names are properties whose values were not sent. Their members in props
            // keep defaults, so a consumer must not read them from props and can fetch them with
            // the matching Get...PropertyAsync call.
            var invalidated = ReaderExtensions.ReadArray_as(ref reader);
            // changed.ToArray() snapshots the list, so the PropertyChanges value keeps its own
            // array of names.
            return new PropertyChanges<OrgFreedesktopSystemd1UnitProperties>(props, changed.ToArray(), invalidated);
        }

        /// <summary>
        /// Serializes a Start call: a header with the unit interface, member "Start" and signature
        /// "s", then the mode string. Unlike the Get builders, this one releases the writer with an
        /// explicit Dispose after CreateMessage instead of a using declaration. In both styles the
        /// buffer is created before the writer is disposed.
        /// </summary>
        private MessageBuffer CreateStartMessage(ref StartArguments arguments)
        {
            // The writer comes from the connection and must be disposed once the buffer exists;
            // the explicit Dispose below does that.
            MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Start",
                signature: "s");
            // Mode is written through WriterExtensions.WriteNullableString rather than
            // writer.WriteString. The header signature "s" calls for exactly one string here.
            WriterExtensions.WriteNullableString(ref writer, arguments.mode);
            // The buffer must be produced while the writer still holds the written header and
            // body, so CreateMessage has to run before Dispose.
            MessageBuffer message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }

        /// <summary>
        /// Stop builder. It is the same as the Start builder apart from the member name.
        /// </summary>
        private MessageBuffer CreateStopMessage(ref StopArguments arguments)
        {
            MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Stop",
                signature: "s");
            WriterExtensions.WriteNullableString(ref writer, arguments.mode);
            MessageBuffer message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }

        /// <summary>
        /// Reload builder. It writes one mode string under the unit interface.
        /// </summary>
        private MessageBuffer CreateReloadMessage(ref ReloadArguments arguments)
        {
            MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Reload",
                signature: "s");
            WriterExtensions.WriteNullableString(ref writer, arguments.mode);
            MessageBuffer message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }

        /// <summary>
        /// Restart builder. It has the same three steps: header, mode, create-then-dispose.
        /// </summary>
        private MessageBuffer CreateRestartMessage(ref RestartArguments arguments)
        {
            MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Restart",
                signature: "s");
            WriterExtensions.WriteNullableString(ref writer, arguments.mode);
            MessageBuffer message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }

        /// <summary>
        /// TryRestart builder. It has the same "s" signature and single mode argument.
        /// </summary>
        private MessageBuffer CreateTryRestartMessage(ref TryRestartArguments arguments)
        {
            MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "TryRestart",
                signature: "s");
            WriterExtensions.WriteNullableString(ref writer, arguments.mode);
            MessageBuffer message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }

        /// <summary>
        /// ReloadOrRestart builder. Only the member name separates it from the Reload builder.
        /// </summary>
        private MessageBuffer CreateReloadOrRestartMessage(ref ReloadOrRestartArguments arguments)
        {
            MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ReloadOrRestart",
                signature: "s");
            WriterExtensions.WriteNullableString(ref writer, arguments.mode);
            MessageBuffer message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }

        /// <summary>
        /// ReloadOrTryRestart builder, the last of the seven single-mode builders.
        /// </summary>
        private MessageBuffer CreateReloadOrTryRestartMessage(ref ReloadOrTryRestartArguments arguments)
        {
            MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ReloadOrTryRestart",
                signature: "s");
            WriterExtensions.WriteNullableString(ref writer, arguments.mode);
            MessageBuffer message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }

        /// <summary>
        /// EnqueueJob builder with signature "ss". The two strings must go out in this order,
        /// jobType then jobMode; swapping the next two lines would swap their meaning on the bus
        /// with no local error.
        /// </summary>
        private MessageBuffer CreateEnqueueJobMessage(ref EnqueueJobArguments arguments)
        {
            MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "EnqueueJob",
                signature: "ss");
            WriterExtensions.WriteNullableString(ref writer, arguments.jobType);
            WriterExtensions.WriteNullableString(ref writer, arguments.jobMode);
            MessageBuffer message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }

        /// <summary>
        /// Kill builder with signature "si". For a call KillAsync(whom, 15), the body holds the
        /// whom string followed by the int32 15.
        /// </summary>
        private MessageBuffer CreateKillMessage(ref KillArguments arguments)
        {
            MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Kill",
                signature: "si");
            WriterExtensions.WriteNullableString(ref writer, arguments.whom);
            // The int32 must follow the string to match the "si" order declared in the header.
            writer.WriteInt32(arguments.signal);
            MessageBuffer message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }

        /// <summary>
        /// No signature is passed and nothing is written after the header, so the ResetFailed
        /// message has an empty body. A using declaration handles disposal.
        /// </summary>
        private MessageBuffer CreateResetFailedMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "ResetFailed");
            return writer.CreateMessage();
        }

        /// <summary>
        /// SetProperties builder with signature "ba(sv)". It writes the runtime bool, then the pair
        /// array through WriterExtensions.WriteArray_arsvz, in the order the signature declares.
        /// </summary>
        private MessageBuffer CreateSetPropertiesMessage(ref SetPropertiesArguments arguments)
        {
            MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "SetProperties",
                signature: "ba(sv)");
            writer.WriteBool(arguments.runtime);
            WriterExtensions.WriteArray_arsvz(ref writer, arguments.properties);
            MessageBuffer message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }

        /// <summary>
        /// Ref builder. It is header-only like ResetFailed: no signature, no body.
        /// </summary>
        private MessageBuffer CreateRefMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Ref");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Unref builder. It has the same header-only shape as Ref; only the member name differs.
        /// </summary>
        private MessageBuffer CreateUnrefMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Unref");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Clean builder with signature "as". The mask array is written through
        /// WriterExtensions.WriteArray_as as the only body value.
        /// </summary>
        private MessageBuffer CreateCleanMessage(ref CleanArguments arguments)
        {
            MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Clean",
                signature: "as");
            WriterExtensions.WriteArray_as(ref writer, arguments.mask);
            MessageBuffer message = writer.CreateMessage();
            writer.Dispose();
            return message;
        }

        /// <summary>
        /// Freeze builder. It is header-only, with no parameters written.
        /// </summary>
        private MessageBuffer CreateFreezeMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Freeze");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Thaw builder. It has the same header-only shape as Freeze.
        /// </summary>
        private MessageBuffer CreateThawMessage()
        {
            using MessageWriter writer = _connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: _destination,
                path: _path,
                @interface: Interface,
                member: "Thaw");
            return writer.CreateMessage();
        }

        /// <summary>
        /// Carries the Start parameters from StartAsync into CreateStartMessage. It is a local
        /// struct passed by ref, so no heap object is created to hold the arguments.
        /// </summary>
        private struct StartArguments
        {
            public OrgFreedesktopSystemd1UnitProxy _proxy;
            /// <summary>
            /// Written as the single "s" argument of the Start call.
            /// </summary>
            public string mode;
        }


        /// <summary>
        /// Stop has the same argument shape as Start.
        /// </summary>
        private struct StopArguments
        {
            public OrgFreedesktopSystemd1UnitProxy _proxy;
            public string mode;
        }


        /// <summary>
        /// Reload arguments, holding one mode string like the structs around it.
        /// </summary>
        private struct ReloadArguments
        {
            public OrgFreedesktopSystemd1UnitProxy _proxy;
            public string mode;
        }


        /// <summary>
        /// Restart arguments; only mode is serialized.
        /// </summary>
        private struct RestartArguments
        {
            public OrgFreedesktopSystemd1UnitProxy _proxy;
            public string mode;
        }


        /// <summary>
        /// TryRestart arguments; mode becomes the call's only argument.
        /// </summary>
        private struct TryRestartArguments
        {
            public OrgFreedesktopSystemd1UnitProxy _proxy;
            public string mode;
        }


        /// <summary>
        /// ReloadOrRestart arguments, with the same single mode field.
        /// </summary>
        private struct ReloadOrRestartArguments
        {
            public OrgFreedesktopSystemd1UnitProxy _proxy;
            public string mode;
        }


        /// <summary>
        /// ReloadOrTryRestart arguments, the last of the single-mode structs.
        /// </summary>
        private struct ReloadOrTryRestartArguments
        {
            public OrgFreedesktopSystemd1UnitProxy _proxy;
            public string mode;
        }


        /// <summary>
        /// Holds both EnqueueJob strings. CreateEnqueueJobMessage writes jobType before jobMode.
        /// </summary>
        private struct EnqueueJobArguments
        {
            public OrgFreedesktopSystemd1UnitProxy _proxy;
            public string jobType;
            public string jobMode;
        }


        /// <summary>
        /// Kill arguments. whom is written as a string and signal as an int32, in that order.
        /// </summary>
        private struct KillArguments
        {
            public OrgFreedesktopSystemd1UnitProxy _proxy;
            public string whom;
            public int signal;
        }


        /// <summary>
        /// SetProperties arguments. properties refers to the caller's array, not a copy, and is
        /// read only when the message is built.
        /// </summary>
        private struct SetPropertiesArguments
        {
            public OrgFreedesktopSystemd1UnitProxy _proxy;
            public bool runtime;
            public (string, VariantValue)[] properties;
        }


        /// <summary>
        /// Clean arguments. mask is the caller's string array, serialized as the call's single "as"
        /// value.
        /// </summary>
        private struct CleanArguments
        {
            public OrgFreedesktopSystemd1UnitProxy _proxy;
            public string[] mask;
        }
    }
}
