/*
 * Tracks which systemd service properties have received a value and which have been invalidated,
 * using two byte arrays, `__set` and `__invalidated`, each addressed by a per-property byte index
 * and bit mask. Every Has…Changed member reads both arrays through IsSet and IsInvalidated, which
 * share the HasFlag lookup. So a property counts as changed when a value was stored for it, when
 * it was only invalidated, or both. SetInvalidated is the only writer shown here, and it touches
 * only the invalidated array. AreAllPropertiesSet and EnsureAllPropertiesSet check whether the set
 * array matches PropertiesAllSet exactly, and the second throws when it does not.
 */
using System;
using Tmds.DBus.Protocol;

namespace Dratavo.Connect.Common.Dbus;

/// <summary>
/// Properties exposed by the D-Bus interface: org.freedesktop.systemd1.Service
/// </summary>
internal sealed partial class ServiceProperties : IChangedServiceProperties, INullableServiceProperties, IServiceProperties
{
    /// <summary>
    /// Reports a change when the property's bit is present in either flag array; the || stops after
    /// IsSet returns true, so the invalidated array is read only for properties without a stored
    /// value. Every member down to HasWatchdogSignalChanged follows this same shape with its own
    /// ServiceProperty value. A mismatch between a member name and the enum value it passes would
    /// report another property's state.
    /// </summary>
    bool IChangedServiceProperties.HasLimitRTPRIOSoftChanged => IsSet(ServiceProperty.LimitRTPRIOSoft) || IsInvalidated(ServiceProperty.LimitRTPRIOSoft);

    bool IChangedServiceProperties.HasLimitRTTIMEChanged => IsSet(ServiceProperty.LimitRTTIME) || IsInvalidated(ServiceProperty.LimitRTTIME);

    bool IChangedServiceProperties.HasLimitRTTIMESoftChanged => IsSet(ServiceProperty.LimitRTTIMESoft) || IsInvalidated(ServiceProperty.LimitRTTIMESoft);

    bool IChangedServiceProperties.HasWorkingDirectoryChanged => IsSet(ServiceProperty.WorkingDirectory) || IsInvalidated(ServiceProperty.WorkingDirectory);

    bool IChangedServiceProperties.HasRootDirectoryChanged => IsSet(ServiceProperty.RootDirectory) || IsInvalidated(ServiceProperty.RootDirectory);

    bool IChangedServiceProperties.HasRootImageChanged => IsSet(ServiceProperty.RootImage) || IsInvalidated(ServiceProperty.RootImage);

    bool IChangedServiceProperties.HasRootImageOptionsChanged => IsSet(ServiceProperty.RootImageOptions) || IsInvalidated(ServiceProperty.RootImageOptions);

    bool IChangedServiceProperties.HasRootHashChanged => IsSet(ServiceProperty.RootHash) || IsInvalidated(ServiceProperty.RootHash);

    bool IChangedServiceProperties.HasRootHashPathChanged => IsSet(ServiceProperty.RootHashPath) || IsInvalidated(ServiceProperty.RootHashPath);

    bool IChangedServiceProperties.HasRootHashSignatureChanged => IsSet(ServiceProperty.RootHashSignature) || IsInvalidated(ServiceProperty.RootHashSignature);

    bool IChangedServiceProperties.HasRootHashSignaturePathChanged => IsSet(ServiceProperty.RootHashSignaturePath) || IsInvalidated(ServiceProperty.RootHashSignaturePath);

    bool IChangedServiceProperties.HasRootVerityChanged => IsSet(ServiceProperty.RootVerity) || IsInvalidated(ServiceProperty.RootVerity);

    bool IChangedServiceProperties.HasExtensionImagesChanged => IsSet(ServiceProperty.ExtensionImages) || IsInvalidated(ServiceProperty.ExtensionImages);

    bool IChangedServiceProperties.HasMountImagesChanged => IsSet(ServiceProperty.MountImages) || IsInvalidated(ServiceProperty.MountImages);

    bool IChangedServiceProperties.HasOOMScoreAdjustChanged => IsSet(ServiceProperty.OOMScoreAdjust) || IsInvalidated(ServiceProperty.OOMScoreAdjust);

    bool IChangedServiceProperties.HasCoredumpFilterChanged => IsSet(ServiceProperty.CoredumpFilter) || IsInvalidated(ServiceProperty.CoredumpFilter);

    bool IChangedServiceProperties.HasNiceChanged => IsSet(ServiceProperty.Nice) || IsInvalidated(ServiceProperty.Nice);

    bool IChangedServiceProperties.HasIOSchedulingClassChanged => IsSet(ServiceProperty.IOSchedulingClass) || IsInvalidated(ServiceProperty.IOSchedulingClass);

    bool IChangedServiceProperties.HasIOSchedulingPriorityChanged => IsSet(ServiceProperty.IOSchedulingPriority) || IsInvalidated(ServiceProperty.IOSchedulingPriority);

    bool IChangedServiceProperties.HasCPUSchedulingPolicyChanged => IsSet(ServiceProperty.CPUSchedulingPolicy) || IsInvalidated(ServiceProperty.CPUSchedulingPolicy);

    bool IChangedServiceProperties.HasCPUSchedulingPriorityChanged => IsSet(ServiceProperty.CPUSchedulingPriority) || IsInvalidated(ServiceProperty.CPUSchedulingPriority);

    bool IChangedServiceProperties.HasCPUAffinityChanged => IsSet(ServiceProperty.CPUAffinity) || IsInvalidated(ServiceProperty.CPUAffinity);

    bool IChangedServiceProperties.HasCPUAffinityFromNUMAChanged => IsSet(ServiceProperty.CPUAffinityFromNUMA) || IsInvalidated(ServiceProperty.CPUAffinityFromNUMA);

    bool IChangedServiceProperties.HasNUMAPolicyChanged => IsSet(ServiceProperty.NUMAPolicy) || IsInvalidated(ServiceProperty.NUMAPolicy);

    bool IChangedServiceProperties.HasNUMAMaskChanged => IsSet(ServiceProperty.NUMAMask) || IsInvalidated(ServiceProperty.NUMAMask);

    bool IChangedServiceProperties.HasTimerSlackNSecChanged => IsSet(ServiceProperty.TimerSlackNSec) || IsInvalidated(ServiceProperty.TimerSlackNSec);

    bool IChangedServiceProperties.HasCPUSchedulingResetOnForkChanged => IsSet(ServiceProperty.CPUSchedulingResetOnFork) || IsInvalidated(ServiceProperty.CPUSchedulingResetOnFork);

    bool IChangedServiceProperties.HasNonBlockingChanged => IsSet(ServiceProperty.NonBlocking) || IsInvalidated(ServiceProperty.NonBlocking);

    bool IChangedServiceProperties.HasStandardInputChanged => IsSet(ServiceProperty.StandardInput) || IsInvalidated(ServiceProperty.StandardInput);

    bool IChangedServiceProperties.HasStandardInputFileDescriptorNameChanged => IsSet(ServiceProperty.StandardInputFileDescriptorName) || IsInvalidated(ServiceProperty.StandardInputFileDescriptorName);

    bool IChangedServiceProperties.HasStandardInputDataChanged => IsSet(ServiceProperty.StandardInputData) || IsInvalidated(ServiceProperty.StandardInputData);

    bool IChangedServiceProperties.HasStandardOutputChanged => IsSet(ServiceProperty.StandardOutput) || IsInvalidated(ServiceProperty.StandardOutput);

    bool IChangedServiceProperties.HasStandardOutputFileDescriptorNameChanged => IsSet(ServiceProperty.StandardOutputFileDescriptorName) || IsInvalidated(ServiceProperty.StandardOutputFileDescriptorName);

    bool IChangedServiceProperties.HasStandardErrorChanged => IsSet(ServiceProperty.StandardError) || IsInvalidated(ServiceProperty.StandardError);

    bool IChangedServiceProperties.HasStandardErrorFileDescriptorNameChanged => IsSet(ServiceProperty.StandardErrorFileDescriptorName) || IsInvalidated(ServiceProperty.StandardErrorFileDescriptorName);

    bool IChangedServiceProperties.HasTTYPathChanged => IsSet(ServiceProperty.TTYPath) || IsInvalidated(ServiceProperty.TTYPath);

    bool IChangedServiceProperties.HasTTYResetChanged => IsSet(ServiceProperty.TTYReset) || IsInvalidated(ServiceProperty.TTYReset);

    bool IChangedServiceProperties.HasTTYVHangupChanged => IsSet(ServiceProperty.TTYVHangup) || IsInvalidated(ServiceProperty.TTYVHangup);

    bool IChangedServiceProperties.HasTTYVTDisallocateChanged => IsSet(ServiceProperty.TTYVTDisallocate) || IsInvalidated(ServiceProperty.TTYVTDisallocate);

    bool IChangedServiceProperties.HasSyslogPriorityChanged => IsSet(ServiceProperty.SyslogPriority) || IsInvalidated(ServiceProperty.SyslogPriority);

    bool IChangedServiceProperties.HasSyslogIdentifierChanged => IsSet(ServiceProperty.SyslogIdentifier) || IsInvalidated(ServiceProperty.SyslogIdentifier);

    bool IChangedServiceProperties.HasSyslogLevelPrefixChanged => IsSet(ServiceProperty.SyslogLevelPrefix) || IsInvalidated(ServiceProperty.SyslogLevelPrefix);

    bool IChangedServiceProperties.HasSyslogLevelChanged => IsSet(ServiceProperty.SyslogLevel) || IsInvalidated(ServiceProperty.SyslogLevel);

    bool IChangedServiceProperties.HasSyslogFacilityChanged => IsSet(ServiceProperty.SyslogFacility) || IsInvalidated(ServiceProperty.SyslogFacility);

    /// <summary>
    /// Because both flags are ORed, a true result here cannot tell a newly received LogLevelMax
    /// value from a bare invalidation. A caller that must tell them apart, for example to decide
    /// whether to re-read the property, has to call IsSet and IsInvalidated directly instead of
    /// this member.
    /// </summary>
    bool IChangedServiceProperties.HasLogLevelMaxChanged => IsSet(ServiceProperty.LogLevelMax) || IsInvalidated(ServiceProperty.LogLevelMax);

    bool IChangedServiceProperties.HasLogRateLimitIntervalUSecChanged => IsSet(ServiceProperty.LogRateLimitIntervalUSec) || IsInvalidated(ServiceProperty.LogRateLimitIntervalUSec);

    bool IChangedServiceProperties.HasLogRateLimitBurstChanged => IsSet(ServiceProperty.LogRateLimitBurst) || IsInvalidated(ServiceProperty.LogRateLimitBurst);

    bool IChangedServiceProperties.HasLogExtraFieldsChanged => IsSet(ServiceProperty.LogExtraFields) || IsInvalidated(ServiceProperty.LogExtraFields);

    bool IChangedServiceProperties.HasLogNamespaceChanged => IsSet(ServiceProperty.LogNamespace) || IsInvalidated(ServiceProperty.LogNamespace);

    bool IChangedServiceProperties.HasSecureBitsChanged => IsSet(ServiceProperty.SecureBits) || IsInvalidated(ServiceProperty.SecureBits);

    bool IChangedServiceProperties.HasCapabilityBoundingSetChanged => IsSet(ServiceProperty.CapabilityBoundingSet) || IsInvalidated(ServiceProperty.CapabilityBoundingSet);

    bool IChangedServiceProperties.HasAmbientCapabilitiesChanged => IsSet(ServiceProperty.AmbientCapabilities) || IsInvalidated(ServiceProperty.AmbientCapabilities);

    bool IChangedServiceProperties.HasUserChanged => IsSet(ServiceProperty.User) || IsInvalidated(ServiceProperty.User);

    bool IChangedServiceProperties.HasGroupChanged => IsSet(ServiceProperty.Group) || IsInvalidated(ServiceProperty.Group);

    bool IChangedServiceProperties.HasDynamicUserChanged => IsSet(ServiceProperty.DynamicUser) || IsInvalidated(ServiceProperty.DynamicUser);

    bool IChangedServiceProperties.HasRemoveIPCChanged => IsSet(ServiceProperty.RemoveIPC) || IsInvalidated(ServiceProperty.RemoveIPC);

    bool IChangedServiceProperties.HasSetCredentialChanged => IsSet(ServiceProperty.SetCredential) || IsInvalidated(ServiceProperty.SetCredential);

    bool IChangedServiceProperties.HasLoadCredentialChanged => IsSet(ServiceProperty.LoadCredential) || IsInvalidated(ServiceProperty.LoadCredential);

    bool IChangedServiceProperties.HasSupplementaryGroupsChanged => IsSet(ServiceProperty.SupplementaryGroups) || IsInvalidated(ServiceProperty.SupplementaryGroups);

    bool IChangedServiceProperties.HasPAMNameChanged => IsSet(ServiceProperty.PAMName) || IsInvalidated(ServiceProperty.PAMName);

    bool IChangedServiceProperties.HasReadWritePathsChanged => IsSet(ServiceProperty.ReadWritePaths) || IsInvalidated(ServiceProperty.ReadWritePaths);

    bool IChangedServiceProperties.HasReadOnlyPathsChanged => IsSet(ServiceProperty.ReadOnlyPaths) || IsInvalidated(ServiceProperty.ReadOnlyPaths);

    bool IChangedServiceProperties.HasInaccessiblePathsChanged => IsSet(ServiceProperty.InaccessiblePaths) || IsInvalidated(ServiceProperty.InaccessiblePaths);

    bool IChangedServiceProperties.HasExecPathsChanged => IsSet(ServiceProperty.ExecPaths) || IsInvalidated(ServiceProperty.ExecPaths);

    bool IChangedServiceProperties.HasNoExecPathsChanged => IsSet(ServiceProperty.NoExecPaths) || IsInvalidated(ServiceProperty.NoExecPaths);

    bool IChangedServiceProperties.HasMountFlagsChanged => IsSet(ServiceProperty.MountFlags) || IsInvalidated(ServiceProperty.MountFlags);

    bool IChangedServiceProperties.HasPrivateTmpChanged => IsSet(ServiceProperty.PrivateTmp) || IsInvalidated(ServiceProperty.PrivateTmp);

    bool IChangedServiceProperties.HasPrivateDevicesChanged => IsSet(ServiceProperty.PrivateDevices) || IsInvalidated(ServiceProperty.PrivateDevices);

    bool IChangedServiceProperties.HasProtectClockChanged => IsSet(ServiceProperty.ProtectClock) || IsInvalidated(ServiceProperty.ProtectClock);

    bool IChangedServiceProperties.HasProtectKernelTunablesChanged => IsSet(ServiceProperty.ProtectKernelTunables) || IsInvalidated(ServiceProperty.ProtectKernelTunables);

    bool IChangedServiceProperties.HasProtectKernelModulesChanged => IsSet(ServiceProperty.ProtectKernelModules) || IsInvalidated(ServiceProperty.ProtectKernelModules);

    bool IChangedServiceProperties.HasProtectKernelLogsChanged => IsSet(ServiceProperty.ProtectKernelLogs) || IsInvalidated(ServiceProperty.ProtectKernelLogs);

    bool IChangedServiceProperties.HasProtectControlGroupsChanged => IsSet(ServiceProperty.ProtectControlGroups) || IsInvalidated(ServiceProperty.ProtectControlGroups);

    bool IChangedServiceProperties.HasPrivateNetworkChanged => IsSet(ServiceProperty.PrivateNetwork) || IsInvalidated(ServiceProperty.PrivateNetwork);

    bool IChangedServiceProperties.HasPrivateUsersChanged => IsSet(ServiceProperty.PrivateUsers) || IsInvalidated(ServiceProperty.PrivateUsers);

    bool IChangedServiceProperties.HasPrivateMountsChanged => IsSet(ServiceProperty.PrivateMounts) || IsInvalidated(ServiceProperty.PrivateMounts);

    bool IChangedServiceProperties.HasPrivateIPCChanged => IsSet(ServiceProperty.PrivateIPC) || IsInvalidated(ServiceProperty.PrivateIPC);

    bool IChangedServiceProperties.HasProtectHomeChanged => IsSet(ServiceProperty.ProtectHome) || IsInvalidated(ServiceProperty.ProtectHome);

    bool IChangedServiceProperties.HasProtectSystemChanged => IsSet(ServiceProperty.ProtectSystem) || IsInvalidated(ServiceProperty.ProtectSystem);

    bool IChangedServiceProperties.HasSameProcessGroupChanged => IsSet(ServiceProperty.SameProcessGroup) || IsInvalidated(ServiceProperty.SameProcessGroup);

    bool IChangedServiceProperties.HasUtmpIdentifierChanged => IsSet(ServiceProperty.UtmpIdentifier) || IsInvalidated(ServiceProperty.UtmpIdentifier);

    bool IChangedServiceProperties.HasUtmpModeChanged => IsSet(ServiceProperty.UtmpMode) || IsInvalidated(ServiceProperty.UtmpMode);

    bool IChangedServiceProperties.HasSELinuxContextChanged => IsSet(ServiceProperty.SELinuxContext) || IsInvalidated(ServiceProperty.SELinuxContext);

    bool IChangedServiceProperties.HasAppArmorProfileChanged => IsSet(ServiceProperty.AppArmorProfile) || IsInvalidated(ServiceProperty.AppArmorProfile);

    bool IChangedServiceProperties.HasSmackProcessLabelChanged => IsSet(ServiceProperty.SmackProcessLabel) || IsInvalidated(ServiceProperty.SmackProcessLabel);

    bool IChangedServiceProperties.HasIgnoreSIGPIPEChanged => IsSet(ServiceProperty.IgnoreSIGPIPE) || IsInvalidated(ServiceProperty.IgnoreSIGPIPE);

    bool IChangedServiceProperties.HasNoNewPrivilegesChanged => IsSet(ServiceProperty.NoNewPrivileges) || IsInvalidated(ServiceProperty.NoNewPrivileges);

    bool IChangedServiceProperties.HasSystemCallFilterChanged => IsSet(ServiceProperty.SystemCallFilter) || IsInvalidated(ServiceProperty.SystemCallFilter);

    bool IChangedServiceProperties.HasSystemCallArchitecturesChanged => IsSet(ServiceProperty.SystemCallArchitectures) || IsInvalidated(ServiceProperty.SystemCallArchitectures);

    bool IChangedServiceProperties.HasSystemCallErrorNumberChanged => IsSet(ServiceProperty.SystemCallErrorNumber) || IsInvalidated(ServiceProperty.SystemCallErrorNumber);

    bool IChangedServiceProperties.HasSystemCallLogChanged => IsSet(ServiceProperty.SystemCallLog) || IsInvalidated(ServiceProperty.SystemCallLog);

    bool IChangedServiceProperties.HasPersonalityChanged => IsSet(ServiceProperty.Personality) || IsInvalidated(ServiceProperty.Personality);

    bool IChangedServiceProperties.HasLockPersonalityChanged => IsSet(ServiceProperty.LockPersonality) || IsInvalidated(ServiceProperty.LockPersonality);

    bool IChangedServiceProperties.HasRestrictAddressFamiliesChanged => IsSet(ServiceProperty.RestrictAddressFamilies) || IsInvalidated(ServiceProperty.RestrictAddressFamilies);

    bool IChangedServiceProperties.HasRuntimeDirectoryPreserveChanged => IsSet(ServiceProperty.RuntimeDirectoryPreserve) || IsInvalidated(ServiceProperty.RuntimeDirectoryPreserve);

    bool IChangedServiceProperties.HasRuntimeDirectoryModeChanged => IsSet(ServiceProperty.RuntimeDirectoryMode) || IsInvalidated(ServiceProperty.RuntimeDirectoryMode);

    bool IChangedServiceProperties.HasRuntimeDirectoryChanged => IsSet(ServiceProperty.RuntimeDirectory) || IsInvalidated(ServiceProperty.RuntimeDirectory);

    bool IChangedServiceProperties.HasStateDirectoryModeChanged => IsSet(ServiceProperty.StateDirectoryMode) || IsInvalidated(ServiceProperty.StateDirectoryMode);

    bool IChangedServiceProperties.HasStateDirectoryChanged => IsSet(ServiceProperty.StateDirectory) || IsInvalidated(ServiceProperty.StateDirectory);

    bool IChangedServiceProperties.HasCacheDirectoryModeChanged => IsSet(ServiceProperty.CacheDirectoryMode) || IsInvalidated(ServiceProperty.CacheDirectoryMode);

    bool IChangedServiceProperties.HasCacheDirectoryChanged => IsSet(ServiceProperty.CacheDirectory) || IsInvalidated(ServiceProperty.CacheDirectory);

    bool IChangedServiceProperties.HasLogsDirectoryModeChanged => IsSet(ServiceProperty.LogsDirectoryMode) || IsInvalidated(ServiceProperty.LogsDirectoryMode);

    bool IChangedServiceProperties.HasLogsDirectoryChanged => IsSet(ServiceProperty.LogsDirectory) || IsInvalidated(ServiceProperty.LogsDirectory);

    bool IChangedServiceProperties.HasConfigurationDirectoryModeChanged => IsSet(ServiceProperty.ConfigurationDirectoryMode) || IsInvalidated(ServiceProperty.ConfigurationDirectoryMode);

    bool IChangedServiceProperties.HasConfigurationDirectoryChanged => IsSet(ServiceProperty.ConfigurationDirectory) || IsInvalidated(ServiceProperty.ConfigurationDirectory);

    bool IChangedServiceProperties.HasTimeoutCleanUSecChanged => IsSet(ServiceProperty.TimeoutCleanUSec) || IsInvalidated(ServiceProperty.TimeoutCleanUSec);

    bool IChangedServiceProperties.HasMemoryDenyWriteExecuteChanged => IsSet(ServiceProperty.MemoryDenyWriteExecute) || IsInvalidated(ServiceProperty.MemoryDenyWriteExecute);

    bool IChangedServiceProperties.HasRestrictRealtimeChanged => IsSet(ServiceProperty.RestrictRealtime) || IsInvalidated(ServiceProperty.RestrictRealtime);

    bool IChangedServiceProperties.HasRestrictSUIDSGIDChanged => IsSet(ServiceProperty.RestrictSUIDSGID) || IsInvalidated(ServiceProperty.RestrictSUIDSGID);

    bool IChangedServiceProperties.HasRestrictNamespacesChanged => IsSet(ServiceProperty.RestrictNamespaces) || IsInvalidated(ServiceProperty.RestrictNamespaces);

    bool IChangedServiceProperties.HasBindPathsChanged => IsSet(ServiceProperty.BindPaths) || IsInvalidated(ServiceProperty.BindPaths);

    bool IChangedServiceProperties.HasBindReadOnlyPathsChanged => IsSet(ServiceProperty.BindReadOnlyPaths) || IsInvalidated(ServiceProperty.BindReadOnlyPaths);

    bool IChangedServiceProperties.HasTemporaryFileSystemChanged => IsSet(ServiceProperty.TemporaryFileSystem) || IsInvalidated(ServiceProperty.TemporaryFileSystem);

    bool IChangedServiceProperties.HasMountAPIVFSChanged => IsSet(ServiceProperty.MountAPIVFS) || IsInvalidated(ServiceProperty.MountAPIVFS);

    bool IChangedServiceProperties.HasKeyringModeChanged => IsSet(ServiceProperty.KeyringMode) || IsInvalidated(ServiceProperty.KeyringMode);

    bool IChangedServiceProperties.HasProtectProcChanged => IsSet(ServiceProperty.ProtectProc) || IsInvalidated(ServiceProperty.ProtectProc);

    bool IChangedServiceProperties.HasProcSubsetChanged => IsSet(ServiceProperty.ProcSubset) || IsInvalidated(ServiceProperty.ProcSubset);

    bool IChangedServiceProperties.HasProtectHostnameChanged => IsSet(ServiceProperty.ProtectHostname) || IsInvalidated(ServiceProperty.ProtectHostname);

    bool IChangedServiceProperties.HasNetworkNamespacePathChanged => IsSet(ServiceProperty.NetworkNamespacePath) || IsInvalidated(ServiceProperty.NetworkNamespacePath);

    bool IChangedServiceProperties.HasIPCNamespacePathChanged => IsSet(ServiceProperty.IPCNamespacePath) || IsInvalidated(ServiceProperty.IPCNamespacePath);

    bool IChangedServiceProperties.HasKillModeChanged => IsSet(ServiceProperty.KillMode) || IsInvalidated(ServiceProperty.KillMode);

    bool IChangedServiceProperties.HasKillSignalChanged => IsSet(ServiceProperty.KillSignal) || IsInvalidated(ServiceProperty.KillSignal);

    bool IChangedServiceProperties.HasRestartKillSignalChanged => IsSet(ServiceProperty.RestartKillSignal) || IsInvalidated(ServiceProperty.RestartKillSignal);

    bool IChangedServiceProperties.HasFinalKillSignalChanged => IsSet(ServiceProperty.FinalKillSignal) || IsInvalidated(ServiceProperty.FinalKillSignal);

    bool IChangedServiceProperties.HasSendSIGKILLChanged => IsSet(ServiceProperty.SendSIGKILL) || IsInvalidated(ServiceProperty.SendSIGKILL);

    bool IChangedServiceProperties.HasSendSIGHUPChanged => IsSet(ServiceProperty.SendSIGHUP) || IsInvalidated(ServiceProperty.SendSIGHUP);

    /// <summary>
    /// The last of the change queries; it has the same set-or-invalidated rule as the rest. A new
    /// property added to the enum needs its own member of this form to be visible through
    /// IChangedServiceProperties.
    /// </summary>
    bool IChangedServiceProperties.HasWatchdogSignalChanged => IsSet(ServiceProperty.WatchdogSignal) || IsInvalidated(ServiceProperty.WatchdogSignal);

    /// <summary>
    /// Satisfies INullableServiceProperties by running the completeness check and then handing back
    /// the same instance, typed as ServiceProperties, so a caller holding only the nullable view
    /// can validate and switch to the full type in one expression.
    /// </summary>
    ServiceProperties INullableServiceProperties.EnsureAllPropertiesSet()
    {
        // The simple-name call binds to the public EnsureAllPropertiesSet below, not to this
        // explicit implementation, because explicit interface members cannot be called by simple
        // name; this means the method does not recurse. If the check fails, the exception
        // propagates before the return.
        EnsureAllPropertiesSet();

        // Returned only when every expected set bit is present; no copy is made, so later changes
        // to the flag arrays are seen through the returned reference as well.
        return this;
    }

    /// <summary>
    /// Static factory that builds an instance through the constructor's m parameter with the value
    /// false. It is the named entry point for making an instance whose flags are to be filled in
    /// afterwards.
    /// </summary>
    public static ServiceProperties CreateUninitialized()
    {
        return new ServiceProperties(m: false);
    }

    /// <summary>
    /// Shared lookup used by IsSet and IsInvalidated; the caller passes the flag array to read.
    /// FlagIndex picks the byte and FlagMask picks the bit within it. For example, if FlagIndex
    /// gave 1 and FlagMask gave 0x04, the property would be flagged exactly when flags[1] has that
    /// bit on.
    /// </summary>
    private bool HasFlag(byte[] flags, ServiceProperty property)
    {
        // default(ServiceProperty) is treated as no property and always yields false. The &&
        // short-circuits on that value, so FlagIndex and FlagMask are never evaluated for it and
        // cannot index outside the array for it.
        return property != default(ServiceProperty) && (flags[FlagIndex(property)] & FlagMask(property)) != 0;
    }

    /// <summary>
    /// True when a value has been recorded for the property; for the default enum value it is false
    /// whatever the array holds.
    /// </summary>
    public bool IsSet(ServiceProperty property)
    {
        // Reads only the set array; an invalidated property with no stored value returns false
        // here.
        return HasFlag(__set, property);
    }

    /// <summary>
    /// True when the property has been marked invalid; this is independent of IsSet, and both may
    /// be true at once.
    /// </summary>
    public bool IsInvalidated(ServiceProperty property)
    {
        // Reads only the invalidated array, through the same index and mask rules as IsSet.
        return HasFlag(__invalidated, property);
    }

    /// <summary>
    /// Marks a property as invalidated without touching its set bit, so a value that was stored
    /// earlier still reports as set. Calling it twice for the same property leaves the array
    /// unchanged after the first call.
    /// </summary>
    public void SetInvalidated(ServiceProperty property)
    {
        // The default enum value is ignored silently, matching HasFlag, which never reports it; no
        // exception is raised for it.
        if (property != default(ServiceProperty))
        {
            // The bitwise OR turns on only this property's bit and keeps every other bit in the
            // same byte. For example, a byte 0x01 ORed with mask 0x04 becomes 0x05.
            __invalidated[FlagIndex(property)] |= FlagMask(property);
        }
    }

    /// <summary>
    /// Completeness test over the set array only; invalidated bits play no part, so a property that
    /// is only invalidated still counts as missing.
    /// </summary>
    public bool AreAllPropertiesSet()
    {
        // SequenceEqual needs equal lengths and equal bytes at every position. A missing bit fails
        // the test, and so does any extra bit in `__set` that PropertiesAllSet does not have. For
        // example, `__set` {0xFF, 0x01} against {0xFF, 0x03} is false because the 0x02 bit of the
        // second byte is absent.
        return __set.AsSpan().SequenceEqual(PropertiesAllSet);
    }

    /// <summary>
    /// Turns a failed completeness test into an exception. Code that must not read an incomplete
    /// set, such as the INullableServiceProperties conversion above, calls it first.
    /// </summary>
    public void EnsureAllPropertiesSet()
    {
        // Only the set array is checked here, so an instance whose properties were all invalidated
        // but never given values still fails.
        if (!AreAllPropertiesSet())
        {
            // The message embeds the raw set array as hyphen-separated hex pairs through
            // BitConverter.ToString. For example, the bytes {0xFF, 0x01} appear as "FF-01", so the
            // missing bits can be found by comparing against PropertiesAllSet.
            throw new DBusUnexpectedValueException($"Not all properties have been set ({BitConverter.ToString(__set)}).");
        }
    }
}
