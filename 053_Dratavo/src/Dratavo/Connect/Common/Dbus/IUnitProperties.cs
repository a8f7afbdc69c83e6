/*
 * Declares get-only properties that describe one unit: identity strings, relation lists as string
 * arrays, state strings, paired timestamps, capability flags, and a few structures as tuples. The
 * Tmds.DBus.Protocol import supplies ObjectPath, which the Job tuple uses, so this contract
 * depends on that library's types.
 */
using Tmds.DBus.Protocol;

namespace Dratavo.Connect.Common.Dbus;

internal interface IUnitProperties
{
    string Id { get; }
    string[] Names { get; }
    string Following { get; }
    /// <summary>
    /// Relations are plain string arrays, and many have a reverse-direction counterpart elsewhere
    /// in the list, such as Wants and WantedBy; nothing in this contract ties the two sides
    /// together.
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
    /// Each timestamp is a ulong pair, a plain member and a Monotonic twin, so subtraction in
    /// unchecked code wraps instead of going negative.
    /// </summary>
    ulong StateChangeTimestamp { get; }
    ulong StateChangeTimestampMonotonic { get; }
    ulong InactiveExitTimestamp { get; }
    ulong InactiveExitTimestampMonotonic { get; }
    ulong ActiveEnterTimestamp { get; }
    ulong ActiveEnterTimestampMonotonic { get; }
    ulong ActiveExitTimestamp { get; }
    ulong ActiveExitTimestampMonotonic { get; }
    ulong InactiveEnterTimestamp { get; }
    ulong InactiveEnterTimestampMonotonic { get; }
    bool CanStart { get; }
    bool CanStop { get; }
    bool CanReload { get; }
    bool CanIsolate { get; }
    /// <summary>
    /// CanClean is a string array, unlike the other Can members, which are bools.
    /// </summary>
    string[] CanClean { get; }
    /// <summary>
    /// Job, next, pairs a uint id with an ObjectPath from Tmds.DBus.Protocol.
    /// </summary>
    bool CanFreeze { get; }
    (uint id, ObjectPath job) Job { get; }
    bool StopWhenUnneeded { get; }
    bool RefuseManualStart { get; }
    bool RefuseManualStop { get; }
    bool AllowIsolate { get; }
    bool DefaultDependencies { get; }
    string OnSuccessJobMode { get; }
    string OnFailureJobMode { get; }
    bool IgnoreOnIsolate { get; }
    bool NeedDaemonReload { get; }
    string[] Markers { get; }
    ulong JobTimeoutUSec { get; }
    ulong JobRunningTimeoutUSec { get; }
    string JobTimeoutAction { get; }
    string JobTimeoutRebootArgument { get; }
    bool ConditionResult { get; }
    bool AssertResult { get; }
    ulong ConditionTimestamp { get; }
    ulong ConditionTimestampMonotonic { get; }
    ulong AssertTimestamp { get; }
    /// <summary>
    /// Conditions and Asserts, below, share one five-field tuple shape, so one routine can read
    /// both; result is a signed int.
    /// </summary>
    ulong AssertTimestampMonotonic { get; }
    (string type, bool trigger, bool negate, string parameter, int result)[] Conditions { get; }
    (string type, bool trigger, bool negate, string parameter, int result)[] Asserts { get; }
    (string dbus_error, string message) LoadError { get; }
    /// <summary>
    /// LoadError, just above, is a pair of strings, dbus_error and message.
    /// </summary>
    bool Transient { get; }
    bool Perpetual { get; }
    ulong StartLimitIntervalUSec { get; }
    uint StartLimitBurst { get; }
    string StartLimitAction { get; }
    string FailureAction { get; }
    int FailureActionExitStatus { get; }
    string SuccessAction { get; }
    int SuccessActionExitStatus { get; }
    string RebootArgument { get; }
    /// <summary>
    /// InvocationID is raw bytes with no formatting applied here.
    /// </summary>
    byte[] InvocationID { get; }
    string CollectMode { get; }
    string[] Refs { get; }
}
