/*
 * Describes the complete manager property set with non-nullable value types: version and feature
 * strings, boot-phase timestamps, unit and job counters, default timeouts and per-resource hard
 * and soft limits. Every member can be read, but only six have setters (LogLevel, LogTarget, the
 * three watchdog durations and ServiceWatchdogs), so all other values change only through the
 * implementer. Because a ulong or bool here cannot be null, this contract has no way to say a
 * value is missing; absence belongs to the nullable counterpart in the same namespace.
 */
namespace Dratavo.Connect.Common.Dbus
{
    using System;

    internal interface IManagerProperties
    {
        public string Version { get; }

        public string Features { get; }

        public string Virtualization { get; }

        public string Architecture { get; }

        public string Tainted { get; }

        /// <summary>
        /// Each boot phase has a plain and a Monotonic timestamp as separate ulongs; subtract only
        /// within one kind and take the smaller from the larger, because unsigned subtraction
        /// wraps, for example 5 minus 7 gives 18446744073709551614 in an unchecked context.
        /// </summary>
        public ulong FirmwareTimestamp { get; }

        public ulong FirmwareTimestampMonotonic { get; }

        public ulong LoaderTimestamp { get; }

        public ulong LoaderTimestampMonotonic { get; }

        public ulong KernelTimestamp { get; }

        public ulong KernelTimestampMonotonic { get; }

        public ulong InitRDTimestamp { get; }

        public ulong InitRDTimestampMonotonic { get; }

        public ulong UserspaceTimestamp { get; }

        public ulong UserspaceTimestampMonotonic { get; }

        public ulong FinishTimestamp { get; }

        public ulong FinishTimestampMonotonic { get; }

        public ulong SecurityStartTimestamp { get; }

        public ulong SecurityStartTimestampMonotonic { get; }

        public ulong SecurityFinishTimestamp { get; }

        public ulong SecurityFinishTimestampMonotonic { get; }

        public ulong GeneratorsStartTimestamp { get; }

        public ulong GeneratorsStartTimestampMonotonic { get; }

        public ulong GeneratorsFinishTimestamp { get; }

        public ulong GeneratorsFinishTimestampMonotonic { get; }

        public ulong UnitsLoadStartTimestamp { get; }

        public ulong UnitsLoadStartTimestampMonotonic { get; }

        public ulong UnitsLoadFinishTimestamp { get; }

        public ulong UnitsLoadFinishTimestampMonotonic { get; }

        public ulong InitRDSecurityStartTimestamp { get; }

        public ulong InitRDSecurityStartTimestampMonotonic { get; }

        public ulong InitRDSecurityFinishTimestamp { get; }

        public ulong InitRDSecurityFinishTimestampMonotonic { get; }

        public ulong InitRDGeneratorsStartTimestamp { get; }

        public ulong InitRDGeneratorsStartTimestampMonotonic { get; }

        public ulong InitRDGeneratorsFinishTimestamp { get; }

        public ulong InitRDGeneratorsFinishTimestampMonotonic { get; }

        public ulong InitRDUnitsLoadStartTimestamp { get; }

        public ulong InitRDUnitsLoadStartTimestampMonotonic { get; }

        public ulong InitRDUnitsLoadFinishTimestamp { get; }

        public ulong InitRDUnitsLoadFinishTimestampMonotonic { get; }

        /// <summary>
        /// LogLevel and LogTarget are the only string members with setters, so a caller can assign
        /// them through this contract.
        /// </summary>
        public string LogLevel { get; set; }

        public string LogTarget { get; set; }

        /// <summary>
        /// Counters are uint, so they range from 0 to 4294967295 and can never go negative.
        /// </summary>
        public uint NNames { get; }

        public uint NFailedUnits { get; }

        public uint NJobs { get; }

        public uint NInstalledJobs { get; }

        public uint NFailedJobs { get; }

        public double Progress { get; }

        /// <summary>
        /// String arrays may hold any number of entries, and as reference types they may also be
        /// null, so callers should check before indexing.
        /// </summary>
        public string[] Environment { get; }

        public bool ConfirmSpawn { get; }

        public bool ShowStatus { get; }

        public string[] UnitPath { get; }

        public string DefaultStandardOutput { get; }

        public string DefaultStandardError { get; }

        /// <summary>
        /// The watchdog durations and ServiceWatchdogs are writable here, while in
        /// INullableManagerProperties the same names are get-only.
        /// </summary>
        public ulong RuntimeWatchdogUSec { get; set; }

        public ulong RebootWatchdogUSec { get; set; }

        public ulong KExecWatchdogUSec { get; set; }

        public bool ServiceWatchdogs { get; set; }

        public string ControlGroup { get; }

        public string SystemState { get; }

        /// <summary>
        /// ExitCode is a byte, limiting it to 0 through 255; a wider status would not fit this
        /// member.
        /// </summary>
        public byte ExitCode { get; }

        public ulong DefaultTimerAccuracyUSec { get; }

        public ulong DefaultTimeoutStartUSec { get; }

        public ulong DefaultTimeoutStopUSec { get; }

        public ulong DefaultTimeoutAbortUSec { get; }

        public ulong DefaultRestartUSec { get; }

        public ulong DefaultStartLimitIntervalUSec { get; }

        public uint DefaultStartLimitBurst { get; }

        public bool DefaultCPUAccounting { get; }

        public bool DefaultBlockIOAccounting { get; }

        public bool DefaultMemoryAccounting { get; }

        public bool DefaultTasksAccounting { get; }

        /// <summary>
        /// Each limit from here to DefaultLimitRTTIMESoft has a hard member and a Soft member, both
        /// ulong, so code that reports or compares limits must read the pair together.
        /// </summary>
        public ulong DefaultLimitCPU { get; }

        public ulong DefaultLimitCPUSoft { get; }

        public ulong DefaultLimitFSIZE { get; }

        public ulong DefaultLimitFSIZESoft { get; }

        public ulong DefaultLimitDATA { get; }

        public ulong DefaultLimitDATASoft { get; }

        public ulong DefaultLimitSTACK { get; }

        public ulong DefaultLimitSTACKSoft { get; }

        public ulong DefaultLimitCORE { get; }

        public ulong DefaultLimitCORESoft { get; }

        public ulong DefaultLimitRSS { get; }

        public ulong DefaultLimitRSSSoft { get; }

        public ulong DefaultLimitNOFILE { get; }

        public ulong DefaultLimitNOFILESoft { get; }

        public ulong DefaultLimitAS { get; }

        public ulong DefaultLimitASSoft { get; }

        public ulong DefaultLimitNPROC { get; }

        public ulong DefaultLimitNPROCSoft { get; }

        public ulong DefaultLimitMEMLOCK { get; }

        public ulong DefaultLimitMEMLOCKSoft { get; }

        public ulong DefaultLimitLOCKS { get; }

        public ulong DefaultLimitLOCKSSoft { get; }

        public ulong DefaultLimitSIGPENDING { get; }

        public ulong DefaultLimitSIGPENDINGSoft { get; }

        public ulong DefaultLimitMSGQUEUE { get; }

        public ulong DefaultLimitMSGQUEUESoft { get; }

        public ulong DefaultLimitNICE { get; }

        public ulong DefaultLimitNICESoft { get; }

        public ulong DefaultLimitRTPRIO { get; }

        public ulong DefaultLimitRTPRIOSoft { get; }

        public ulong DefaultLimitRTTIME { get; }

        public ulong DefaultLimitRTTIMESoft { get; }

        public ulong DefaultTasksMax { get; }

        public ulong TimerSlackNSec { get; }

        /// <summary>
        /// The contract ends with two string members; unlike the counters and limits, these can
        /// hold null.
        /// </summary>
        public string DefaultOOMPolicy { get; }

        public string CtrlAltDelBurstAction { get; }
    }
}
