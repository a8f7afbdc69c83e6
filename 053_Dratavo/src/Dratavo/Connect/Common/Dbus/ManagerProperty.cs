/*
 * Lists manager-level properties as enum members. UnknownProperty comes first, followed in a fixed
 * order by version and feature names, paired boot-phase timestamps, counters, defaults, resource
 * limits and a few actions. No values are assigned explicitly, so each member takes its position:
 * UnknownProperty is 0, Version 1, Features 2, and so on.
 */
using System;

namespace Dratavo.Connect.Common.Dbus;

/// <summary>
/// default(ManagerProperty) is UnknownProperty, so an uninitialized field lands there. Inserting a
/// member anywhere but the end renumbers every member after it and changes any integer value that
/// was stored or compared.
/// </summary>
internal enum ManagerProperty
{
    UnknownProperty,
    Version,
    Features,
    Virtualization,
    Architecture,
    Tainted,
    FirmwareTimestamp,
    FirmwareTimestampMonotonic,
    LoaderTimestamp,
    LoaderTimestampMonotonic,
    KernelTimestamp,
    KernelTimestampMonotonic,
    InitRDTimestamp,
    InitRDTimestampMonotonic,
    UserspaceTimestamp,
    UserspaceTimestampMonotonic,
    FinishTimestamp,
    FinishTimestampMonotonic,
    SecurityStartTimestamp,
    SecurityStartTimestampMonotonic,
    SecurityFinishTimestamp,
    SecurityFinishTimestampMonotonic,
    GeneratorsStartTimestamp,
    GeneratorsStartTimestampMonotonic,
    GeneratorsFinishTimestamp,
    GeneratorsFinishTimestampMonotonic,
    UnitsLoadStartTimestamp,
    UnitsLoadStartTimestampMonotonic,
    UnitsLoadFinishTimestamp,
    UnitsLoadFinishTimestampMonotonic,
    InitRDSecurityStartTimestamp,
    InitRDSecurityStartTimestampMonotonic,
    InitRDSecurityFinishTimestamp,
    InitRDSecurityFinishTimestampMonotonic,
    InitRDGeneratorsStartTimestamp,
    InitRDGeneratorsStartTimestampMonotonic,
    InitRDGeneratorsFinishTimestamp,
    InitRDGeneratorsFinishTimestampMonotonic,
    InitRDUnitsLoadStartTimestamp,
    InitRDUnitsLoadStartTimestampMonotonic,
    InitRDUnitsLoadFinishTimestamp,
    InitRDUnitsLoadFinishTimestampMonotonic,
    LogLevel,
    LogTarget,
    NNames,
    NFailedUnits,
    NJobs,
    NInstalledJobs,
    NFailedJobs,
    Progress,
    Environment,
    ConfirmSpawn,
    ShowStatus,
    UnitPath,
    DefaultStandardOutput,
    DefaultStandardError,
    RuntimeWatchdogUSec,
    RebootWatchdogUSec,
    KExecWatchdogUSec,
    ServiceWatchdogs,
    ControlGroup,
    SystemState,
    ExitCode,
    DefaultTimerAccuracyUSec,
    DefaultTimeoutStartUSec,
    DefaultTimeoutStopUSec,
    DefaultTimeoutAbortUSec,
    DefaultRestartUSec,
    DefaultStartLimitIntervalUSec,
    DefaultStartLimitBurst,
    DefaultCPUAccounting,
    DefaultBlockIOAccounting,
    DefaultMemoryAccounting,
    DefaultTasksAccounting,
    /// <summary>
    /// The DefaultLimit members follow the Limit pairs of IServiceProperties: a plain name, then
    /// its Soft twin.
    /// </summary>
    DefaultLimitCPU,
    DefaultLimitCPUSoft,
    DefaultLimitFSIZE,
    DefaultLimitFSIZESoft,
    DefaultLimitDATA,
    DefaultLimitDATASoft,
    DefaultLimitSTACK,
    DefaultLimitSTACKSoft,
    DefaultLimitCORE,
    DefaultLimitCORESoft,
    DefaultLimitRSS,
    DefaultLimitRSSSoft,
    DefaultLimitNOFILE,
    DefaultLimitNOFILESoft,
    DefaultLimitAS,
    DefaultLimitASSoft,
    DefaultLimitNPROC,
    DefaultLimitNPROCSoft,
    DefaultLimitMEMLOCK,
    DefaultLimitMEMLOCKSoft,
    DefaultLimitLOCKS,
    DefaultLimitLOCKSSoft,
    DefaultLimitSIGPENDING,
    DefaultLimitSIGPENDINGSoft,
    DefaultLimitMSGQUEUE,
    DefaultLimitMSGQUEUESoft,
    DefaultLimitNICE,
    DefaultLimitNICESoft,
    DefaultLimitRTPRIO,
    DefaultLimitRTPRIOSoft,
    DefaultLimitRTTIME,
    DefaultLimitRTTIMESoft,
    DefaultTasksMax,
    TimerSlackNSec,
    DefaultOOMPolicy,
    /// <summary>
    /// Last member; adding new ones after it leaves the existing numbers unchanged.
    /// </summary>
    CtrlAltDelBurstAction
}
