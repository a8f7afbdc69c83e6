/*
 * Gives the partial form of the manager property set: value types become Nullable, and strings and
 * arrays stay reference types, so every property can report no value. Unlike the complete
 * contract, every property here is get-only, including LogLevel, LogTarget and the watchdog
 * values. The two methods at the end lead out of this partial state: AreAllPropertiesSet answers
 * yes or no, and EnsureAllPropertiesSet returns a concrete ManagerProperties for code that needs
 * every value present.
 */
namespace Dratavo.Connect.Common.Dbus
{
    using System;

    /// <summary>
    /// Nullable version of <see cref="IManagerProperties"/> where all properties are nullable to allow partial updates.
    /// </summary>
    internal interface INullableManagerProperties
    {
        /// <summary>
        /// Strings carry absence as null in the same way the Nullable value types below do, so one
        /// null check covers both kinds of member.
        /// </summary>
        string Version { get; }

        string Features { get; }

        string Virtualization { get; }

        string Architecture { get; }

        string Tainted { get; }

        /// <summary>
        /// A ulong? without a value differs from one holding 0, so a timestamp of 0 still counts as
        /// supplied; test HasValue or compare to null, not to zero.
        /// </summary>
        ulong? FirmwareTimestamp { get; }

        ulong? FirmwareTimestampMonotonic { get; }

        ulong? LoaderTimestamp { get; }

        ulong? LoaderTimestampMonotonic { get; }

        ulong? KernelTimestamp { get; }

        ulong? KernelTimestampMonotonic { get; }

        ulong? InitRDTimestamp { get; }

        ulong? InitRDTimestampMonotonic { get; }

        ulong? UserspaceTimestamp { get; }

        ulong? UserspaceTimestampMonotonic { get; }

        ulong? FinishTimestamp { get; }

        ulong? FinishTimestampMonotonic { get; }

        ulong? SecurityStartTimestamp { get; }

        ulong? SecurityStartTimestampMonotonic { get; }

        ulong? SecurityFinishTimestamp { get; }

        ulong? SecurityFinishTimestampMonotonic { get; }

        ulong? GeneratorsStartTimestamp { get; }

        ulong? GeneratorsStartTimestampMonotonic { get; }

        ulong? GeneratorsFinishTimestamp { get; }

        ulong? GeneratorsFinishTimestampMonotonic { get; }

        ulong? UnitsLoadStartTimestamp { get; }

        ulong? UnitsLoadStartTimestampMonotonic { get; }

        ulong? UnitsLoadFinishTimestamp { get; }

        ulong? UnitsLoadFinishTimestampMonotonic { get; }

        ulong? InitRDSecurityStartTimestamp { get; }

        ulong? InitRDSecurityStartTimestampMonotonic { get; }

        ulong? InitRDSecurityFinishTimestamp { get; }

        ulong? InitRDSecurityFinishTimestampMonotonic { get; }

        ulong? InitRDGeneratorsStartTimestamp { get; }

        ulong? InitRDGeneratorsStartTimestampMonotonic { get; }

        ulong? InitRDGeneratorsFinishTimestamp { get; }

        ulong? InitRDGeneratorsFinishTimestampMonotonic { get; }

        ulong? InitRDUnitsLoadStartTimestamp { get; }

        ulong? InitRDUnitsLoadStartTimestampMonotonic { get; }

        ulong? InitRDUnitsLoadFinishTimestamp { get; }

        ulong? InitRDUnitsLoadFinishTimestampMonotonic { get; }

        /// <summary>
        /// LogLevel and LogTarget have setters in IManagerProperties but not here, so assigning
        /// them cannot go through this contract.
        /// </summary>
        string LogLevel { get; }

        string LogTarget { get; }

        uint? NNames { get; }

        uint? NFailedUnits { get; }

        uint? NJobs { get; }

        uint? NInstalledJobs { get; }

        uint? NFailedJobs { get; }

        double? Progress { get; }

        /// <summary>
        /// An empty array is a supplied value with zero entries, while null means no array at all;
        /// the two must be told apart.
        /// </summary>
        string[] Environment { get; }

        bool? ConfirmSpawn { get; }

        bool? ShowStatus { get; }

        string[] UnitPath { get; }

        string DefaultStandardOutput { get; }

        string DefaultStandardError { get; }

        ulong? RuntimeWatchdogUSec { get; }

        ulong? RebootWatchdogUSec { get; }

        ulong? KExecWatchdogUSec { get; }

        bool? ServiceWatchdogs { get; }

        string ControlGroup { get; }

        string SystemState { get; }

        /// <summary>
        /// ExitCode is byte?, so a set value still lies between 0 and 255.
        /// </summary>
        byte? ExitCode { get; }

        ulong? DefaultTimerAccuracyUSec { get; }

        ulong? DefaultTimeoutStartUSec { get; }

        ulong? DefaultTimeoutStopUSec { get; }

        ulong? DefaultTimeoutAbortUSec { get; }

        ulong? DefaultRestartUSec { get; }

        ulong? DefaultStartLimitIntervalUSec { get; }

        uint? DefaultStartLimitBurst { get; }

        bool? DefaultCPUAccounting { get; }

        bool? DefaultBlockIOAccounting { get; }

        bool? DefaultMemoryAccounting { get; }

        bool? DefaultTasksAccounting { get; }

        ulong? DefaultLimitCPU { get; }

        ulong? DefaultLimitCPUSoft { get; }

        ulong? DefaultLimitFSIZE { get; }

        ulong? DefaultLimitFSIZESoft { get; }

        ulong? DefaultLimitDATA { get; }

        ulong? DefaultLimitDATASoft { get; }

        ulong? DefaultLimitSTACK { get; }

        ulong? DefaultLimitSTACKSoft { get; }

        ulong? DefaultLimitCORE { get; }

        ulong? DefaultLimitCORESoft { get; }

        ulong? DefaultLimitRSS { get; }

        ulong? DefaultLimitRSSSoft { get; }

        ulong? DefaultLimitNOFILE { get; }

        ulong? DefaultLimitNOFILESoft { get; }

        ulong? DefaultLimitAS { get; }

        ulong? DefaultLimitASSoft { get; }

        ulong? DefaultLimitNPROC { get; }

        ulong? DefaultLimitNPROCSoft { get; }

        ulong? DefaultLimitMEMLOCK { get; }

        ulong? DefaultLimitMEMLOCKSoft { get; }

        ulong? DefaultLimitLOCKS { get; }

        ulong? DefaultLimitLOCKSSoft { get; }

        ulong? DefaultLimitSIGPENDING { get; }

        ulong? DefaultLimitSIGPENDINGSoft { get; }

        ulong? DefaultLimitMSGQUEUE { get; }

        ulong? DefaultLimitMSGQUEUESoft { get; }

        ulong? DefaultLimitNICE { get; }

        ulong? DefaultLimitNICESoft { get; }

        ulong? DefaultLimitRTPRIO { get; }

        ulong? DefaultLimitRTPRIOSoft { get; }

        ulong? DefaultLimitRTTIME { get; }

        ulong? DefaultLimitRTTIMESoft { get; }

        ulong? DefaultTasksMax { get; }

        ulong? TimerSlackNSec { get; }

        string DefaultOOMPolicy { get; }

        string CtrlAltDelBurstAction { get; }

        /// <summary>
        /// Returns one bool, so it cannot say which member is missing; a caller that needs that
        /// detail has to test the properties itself.
        /// </summary>
        public bool AreAllPropertiesSet();

        /// <summary>
        /// Returns the concrete ManagerProperties class rather than an interface; what it does when
        /// a member is still null is decided by the implementer, so check that behaviour before
        /// calling it on partial data.
        /// </summary>
        public ManagerProperties EnsureAllPropertiesSet();
    }
}
