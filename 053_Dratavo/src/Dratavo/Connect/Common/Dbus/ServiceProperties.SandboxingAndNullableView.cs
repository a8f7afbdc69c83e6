/*
 * Keeps a block of service settings in backing fields, alongside a bitset, __set, that records
 * which settings have been assigned. Each required property's setter stores the value in its field
 * and then ORs that property's bit into __set. FlagIndex picks the word and FlagMask picks the
 * bit, both from the property's ServiceProperty key. Each required getter passes the same key to
 * EnsureSet before returning the field. The explicit INullableServiceProperties members further
 * down read a separate group of fields without EnsureSet: they ask IsSet first and return null
 * when it answers false, so callers can test for absence instead.
 */
using System;
using System.Runtime.CompilerServices;

namespace Dratavo.Connect.Common.Dbus;

internal sealed partial class ServiceProperties : IChangedServiceProperties, INullableServiceProperties, IServiceProperties
{
    /// <summary>
    /// Because this property is marked required, the compiler makes an object initializer assign it
    /// unless the constructor used carries SetsRequiredMembers. An instance built the ordinary way
    /// therefore passes through this setter, and records its bit, as part of construction.
    /// </summary>
    public required bool PrivateUsers
    {
        get
        {
            // The key given to EnsureSet must be the same one the setter flags. If a getter were
            // paired with another property's key, its check would consult the wrong bit.
            EnsureSet(ServiceProperty.PrivateUsers);
            return _privateUsers;
        }
        set
        {
            // The field is written before the flag, so by the time the bit is recorded the field
            // already holds the new value.
            _privateUsers = value;
            // The compound OR only adds this property's bit and keeps every other bit in the same
            // word. For example, a word holding 0b0101 ORed with a mask of 0b0010 becomes 0b0111.
            // Assigning the property again overwrites the field but leaves the bit as it was, and
            // no setter in this group ever clears a bit.
            __set[FlagIndex(ServiceProperty.PrivateUsers)] |= FlagMask(ServiceProperty.PrivateUsers);
        }
    }

    /// <summary>
    /// Follows the same store-then-flag pattern as PrivateUsers. When a property is added to this
    /// group, its EnsureSet call and its FlagIndex and FlagMask arguments must all name the new
    /// ServiceProperty member; otherwise reads and writes track another property's bit.
    /// </summary>
    public required bool PrivateMounts
    {
        get
        {
            EnsureSet(ServiceProperty.PrivateMounts);
            return _privateMounts;
        }
        set
        {
            _privateMounts = value;
            __set[FlagIndex(ServiceProperty.PrivateMounts)] |= FlagMask(ServiceProperty.PrivateMounts);
        }
    }

    public required bool PrivateIPC
    {
        get
        {
            EnsureSet(ServiceProperty.PrivateIPC);
            return _privateIPC;
        }
        set
        {
            _privateIPC = value;
            __set[FlagIndex(ServiceProperty.PrivateIPC)] |= FlagMask(ServiceProperty.PrivateIPC);
        }
    }

    /// <summary>
    /// The setter accepts whatever reference it is given and still marks the property as assigned.
    /// That includes null at run time, since the non-nullable annotation is not enforced, so a set
    /// flag does not by itself prove the string is non-null.
    /// </summary>
    public required string ProtectHome
    {
        get
        {
            EnsureSet(ServiceProperty.ProtectHome);
            return _protectHome;
        }
        set
        {
            _protectHome = value;
            __set[FlagIndex(ServiceProperty.ProtectHome)] |= FlagMask(ServiceProperty.ProtectHome);
        }
    }

    public required string ProtectSystem
    {
        get
        {
            EnsureSet(ServiceProperty.ProtectSystem);
            return _protectSystem;
        }
        set
        {
            _protectSystem = value;
            __set[FlagIndex(ServiceProperty.ProtectSystem)] |= FlagMask(ServiceProperty.ProtectSystem);
        }
    }

    public required bool SameProcessGroup
    {
        get
        {
            EnsureSet(ServiceProperty.SameProcessGroup);
            return _sameProcessGroup;
        }
        set
        {
            _sameProcessGroup = value;
            __set[FlagIndex(ServiceProperty.SameProcessGroup)] |= FlagMask(ServiceProperty.SameProcessGroup);
        }
    }

    public required string UtmpIdentifier
    {
        get
        {
            EnsureSet(ServiceProperty.UtmpIdentifier);
            return _utmpIdentifier;
        }
        set
        {
            _utmpIdentifier = value;
            __set[FlagIndex(ServiceProperty.UtmpIdentifier)] |= FlagMask(ServiceProperty.UtmpIdentifier);
        }
    }

    public required string UtmpMode
    {
        get
        {
            EnsureSet(ServiceProperty.UtmpMode);
            return _utmpMode;
        }
        set
        {
            _utmpMode = value;
            __set[FlagIndex(ServiceProperty.UtmpMode)] |= FlagMask(ServiceProperty.UtmpMode);
        }
    }

    /// <summary>
    /// The value is a two-part value tuple, so the getter returns a copy of the struct; the setter
    /// likewise copies the caller's tuple into the field.
    /// </summary>
    public required (bool, string) SELinuxContext
    {
        get
        {
            EnsureSet(ServiceProperty.SELinuxContext);
            return _sELinuxContext;
        }
        set
        {
            _sELinuxContext = value;
            __set[FlagIndex(ServiceProperty.SELinuxContext)] |= FlagMask(ServiceProperty.SELinuxContext);
        }
    }

    public required (bool, string) AppArmorProfile
    {
        get
        {
            EnsureSet(ServiceProperty.AppArmorProfile);
            return _appArmorProfile;
        }
        set
        {
            _appArmorProfile = value;
            __set[FlagIndex(ServiceProperty.AppArmorProfile)] |= FlagMask(ServiceProperty.AppArmorProfile);
        }
    }

    public required (bool, string) SmackProcessLabel
    {
        get
        {
            EnsureSet(ServiceProperty.SmackProcessLabel);
            return _smackProcessLabel;
        }
        set
        {
            _smackProcessLabel = value;
            __set[FlagIndex(ServiceProperty.SmackProcessLabel)] |= FlagMask(ServiceProperty.SmackProcessLabel);
        }
    }

    /// <summary>
    /// For a bool, the field's default false and an assigned false hold the same value. Only the
    /// bit recorded by the setter tells the two apart.
    /// </summary>
    public required bool IgnoreSIGPIPE
    {
        get
        {
            EnsureSet(ServiceProperty.IgnoreSIGPIPE);
            return _ignoreSIGPIPE;
        }
        set
        {
            _ignoreSIGPIPE = value;
            __set[FlagIndex(ServiceProperty.IgnoreSIGPIPE)] |= FlagMask(ServiceProperty.IgnoreSIGPIPE);
        }
    }

    public required bool NoNewPrivileges
    {
        get
        {
            EnsureSet(ServiceProperty.NoNewPrivileges);
            return _noNewPrivileges;
        }
        set
        {
            _noNewPrivileges = value;
            __set[FlagIndex(ServiceProperty.NoNewPrivileges)] |= FlagMask(ServiceProperty.NoNewPrivileges);
        }
    }

    /// <summary>
    /// Returning the tuple copies the struct, but the string[] inside it is the same array the
    /// field holds. Changing that array's elements through the returned tuple therefore alters what
    /// this object stores, without any setter running or any flag changing.
    /// </summary>
    public required (bool, string[]) SystemCallFilter
    {
        get
        {
            EnsureSet(ServiceProperty.SystemCallFilter);
            return _systemCallFilter;
        }
        set
        {
            _systemCallFilter = value;
            __set[FlagIndex(ServiceProperty.SystemCallFilter)] |= FlagMask(ServiceProperty.SystemCallFilter);
        }
    }

    public required string[] SystemCallArchitectures
    {
        get
        {
            EnsureSet(ServiceProperty.SystemCallArchitectures);
            // Callers receive the stored array itself, not a copy, so writing into it changes what
            // later reads of this property return.
            return _systemCallArchitectures;
        }
        set
        {
            // The setter keeps the caller's array reference. Later edits the caller makes to that
            // array show through this property as well, and a null array is stored and flagged
            // like any other value.
            _systemCallArchitectures = value;
            __set[FlagIndex(ServiceProperty.SystemCallArchitectures)] |= FlagMask(ServiceProperty.SystemCallArchitectures);
        }
    }

    public required int SystemCallErrorNumber
    {
        get
        {
            EnsureSet(ServiceProperty.SystemCallErrorNumber);
            return _systemCallErrorNumber;
        }
        set
        {
            _systemCallErrorNumber = value;
            __set[FlagIndex(ServiceProperty.SystemCallErrorNumber)] |= FlagMask(ServiceProperty.SystemCallErrorNumber);
        }
    }

    public required (bool, string[]) SystemCallLog
    {
        get
        {
            EnsureSet(ServiceProperty.SystemCallLog);
            return _systemCallLog;
        }
        set
        {
            _systemCallLog = value;
            __set[FlagIndex(ServiceProperty.SystemCallLog)] |= FlagMask(ServiceProperty.SystemCallLog);
        }
    }

    public required string Personality
    {
        get
        {
            EnsureSet(ServiceProperty.Personality);
            return _personality;
        }
        set
        {
            _personality = value;
            __set[FlagIndex(ServiceProperty.Personality)] |= FlagMask(ServiceProperty.Personality);
        }
    }

    public required bool LockPersonality
    {
        get
        {
            EnsureSet(ServiceProperty.LockPersonality);
            return _lockPersonality;
        }
        set
        {
            _lockPersonality = value;
            __set[FlagIndex(ServiceProperty.LockPersonality)] |= FlagMask(ServiceProperty.LockPersonality);
        }
    }

    public required (bool, string[]) RestrictAddressFamilies
    {
        get
        {
            EnsureSet(ServiceProperty.RestrictAddressFamilies);
            return _restrictAddressFamilies;
        }
        set
        {
            _restrictAddressFamilies = value;
            __set[FlagIndex(ServiceProperty.RestrictAddressFamilies)] |= FlagMask(ServiceProperty.RestrictAddressFamilies);
        }
    }

    public required string RuntimeDirectoryPreserve
    {
        get
        {
            EnsureSet(ServiceProperty.RuntimeDirectoryPreserve);
            return _runtimeDirectoryPreserve;
        }
        set
        {
            _runtimeDirectoryPreserve = value;
            __set[FlagIndex(ServiceProperty.RuntimeDirectoryPreserve)] |= FlagMask(ServiceProperty.RuntimeDirectoryPreserve);
        }
    }

    /// <summary>
    /// Each directory setting here is a pair of independent properties, a uint mode and a string[]
    /// list, each with its own bit. Assigning one of the pair does not mark the other.
    /// </summary>
    public required uint RuntimeDirectoryMode
    {
        get
        {
            EnsureSet(ServiceProperty.RuntimeDirectoryMode);
            return _runtimeDirectoryMode;
        }
        set
        {
            _runtimeDirectoryMode = value;
            __set[FlagIndex(ServiceProperty.RuntimeDirectoryMode)] |= FlagMask(ServiceProperty.RuntimeDirectoryMode);
        }
    }

    public required string[] RuntimeDirectory
    {
        get
        {
            EnsureSet(ServiceProperty.RuntimeDirectory);
            return _runtimeDirectory;
        }
        set
        {
            _runtimeDirectory = value;
            __set[FlagIndex(ServiceProperty.RuntimeDirectory)] |= FlagMask(ServiceProperty.RuntimeDirectory);
        }
    }

    public required uint StateDirectoryMode
    {
        get
        {
            EnsureSet(ServiceProperty.StateDirectoryMode);
            return _stateDirectoryMode;
        }
        set
        {
            _stateDirectoryMode = value;
            __set[FlagIndex(ServiceProperty.StateDirectoryMode)] |= FlagMask(ServiceProperty.StateDirectoryMode);
        }
    }

    public required string[] StateDirectory
    {
        get
        {
            EnsureSet(ServiceProperty.StateDirectory);
            return _stateDirectory;
        }
        set
        {
            _stateDirectory = value;
            __set[FlagIndex(ServiceProperty.StateDirectory)] |= FlagMask(ServiceProperty.StateDirectory);
        }
    }

    public required uint CacheDirectoryMode
    {
        get
        {
            EnsureSet(ServiceProperty.CacheDirectoryMode);
            return _cacheDirectoryMode;
        }
        set
        {
            _cacheDirectoryMode = value;
            __set[FlagIndex(ServiceProperty.CacheDirectoryMode)] |= FlagMask(ServiceProperty.CacheDirectoryMode);
        }
    }

    public required string[] CacheDirectory
    {
        get
        {
            EnsureSet(ServiceProperty.CacheDirectory);
            return _cacheDirectory;
        }
        set
        {
            _cacheDirectory = value;
            __set[FlagIndex(ServiceProperty.CacheDirectory)] |= FlagMask(ServiceProperty.CacheDirectory);
        }
    }

    public required uint LogsDirectoryMode
    {
        get
        {
            EnsureSet(ServiceProperty.LogsDirectoryMode);
            return _logsDirectoryMode;
        }
        set
        {
            _logsDirectoryMode = value;
            __set[FlagIndex(ServiceProperty.LogsDirectoryMode)] |= FlagMask(ServiceProperty.LogsDirectoryMode);
        }
    }

    public required string[] LogsDirectory
    {
        get
        {
            EnsureSet(ServiceProperty.LogsDirectory);
            return _logsDirectory;
        }
        set
        {
            _logsDirectory = value;
            __set[FlagIndex(ServiceProperty.LogsDirectory)] |= FlagMask(ServiceProperty.LogsDirectory);
        }
    }

    public required uint ConfigurationDirectoryMode
    {
        get
        {
            EnsureSet(ServiceProperty.ConfigurationDirectoryMode);
            return _configurationDirectoryMode;
        }
        set
        {
            _configurationDirectoryMode = value;
            __set[FlagIndex(ServiceProperty.ConfigurationDirectoryMode)] |= FlagMask(ServiceProperty.ConfigurationDirectoryMode);
        }
    }

    public required string[] ConfigurationDirectory
    {
        get
        {
            EnsureSet(ServiceProperty.ConfigurationDirectory);
            return _configurationDirectory;
        }
        set
        {
            _configurationDirectory = value;
            __set[FlagIndex(ServiceProperty.ConfigurationDirectory)] |= FlagMask(ServiceProperty.ConfigurationDirectory);
        }
    }

    /// <summary>
    /// Assignment is tracked by the flag, not by the value, so a stored 0 still counts as assigned
    /// and passes the getter's check like any other number.
    /// </summary>
    public required ulong TimeoutCleanUSec
    {
        get
        {
            EnsureSet(ServiceProperty.TimeoutCleanUSec);
            return _timeoutCleanUSec;
        }
        set
        {
            _timeoutCleanUSec = value;
            __set[FlagIndex(ServiceProperty.TimeoutCleanUSec)] |= FlagMask(ServiceProperty.TimeoutCleanUSec);
        }
    }

    public required bool MemoryDenyWriteExecute
    {
        get
        {
            EnsureSet(ServiceProperty.MemoryDenyWriteExecute);
            return _memoryDenyWriteExecute;
        }
        set
        {
            _memoryDenyWriteExecute = value;
            __set[FlagIndex(ServiceProperty.MemoryDenyWriteExecute)] |= FlagMask(ServiceProperty.MemoryDenyWriteExecute);
        }
    }

    public required bool RestrictRealtime
    {
        get
        {
            EnsureSet(ServiceProperty.RestrictRealtime);
            return _restrictRealtime;
        }
        set
        {
            _restrictRealtime = value;
            __set[FlagIndex(ServiceProperty.RestrictRealtime)] |= FlagMask(ServiceProperty.RestrictRealtime);
        }
    }

    public required bool RestrictSUIDSGID
    {
        get
        {
            EnsureSet(ServiceProperty.RestrictSUIDSGID);
            return _restrictSUIDSGID;
        }
        set
        {
            _restrictSUIDSGID = value;
            __set[FlagIndex(ServiceProperty.RestrictSUIDSGID)] |= FlagMask(ServiceProperty.RestrictSUIDSGID);
        }
    }

    public required ulong RestrictNamespaces
    {
        get
        {
            EnsureSet(ServiceProperty.RestrictNamespaces);
            return _restrictNamespaces;
        }
        set
        {
            _restrictNamespaces = value;
            __set[FlagIndex(ServiceProperty.RestrictNamespaces)] |= FlagMask(ServiceProperty.RestrictNamespaces);
        }
    }

    /// <summary>
    /// The array holds value tuples inline as its elements. Replacing an element of the array
    /// returned by the getter rewrites this object's stored entry, and the flag is untouched
    /// because no setter runs.
    /// </summary>
    public required (string, string, bool, ulong)[] BindPaths
    {
        get
        {
            EnsureSet(ServiceProperty.BindPaths);
            return _bindPaths;
        }
        set
        {
            _bindPaths = value;
            __set[FlagIndex(ServiceProperty.BindPaths)] |= FlagMask(ServiceProperty.BindPaths);
        }
    }

    public required (string, string, bool, ulong)[] BindReadOnlyPaths
    {
        get
        {
            EnsureSet(ServiceProperty.BindReadOnlyPaths);
            return _bindReadOnlyPaths;
        }
        set
        {
            _bindReadOnlyPaths = value;
            __set[FlagIndex(ServiceProperty.BindReadOnlyPaths)] |= FlagMask(ServiceProperty.BindReadOnlyPaths);
        }
    }

    /// <summary>
    /// Same sharing rule as BindPaths: the two-part tuples live inside the stored array, so edits
    /// through the getter's result reach this object directly.
    /// </summary>
    public required (string, string)[] TemporaryFileSystem
    {
        get
        {
            EnsureSet(ServiceProperty.TemporaryFileSystem);
            return _temporaryFileSystem;
        }
        set
        {
            _temporaryFileSystem = value;
            __set[FlagIndex(ServiceProperty.TemporaryFileSystem)] |= FlagMask(ServiceProperty.TemporaryFileSystem);
        }
    }

    public required bool MountAPIVFS
    {
        get
        {
            EnsureSet(ServiceProperty.MountAPIVFS);
            return _mountAPIVFS;
        }
        set
        {
            _mountAPIVFS = value;
            __set[FlagIndex(ServiceProperty.MountAPIVFS)] |= FlagMask(ServiceProperty.MountAPIVFS);
        }
    }

    /// <summary>
    /// Like the other string settings in this group, the value is kept as given, with no trimming
    /// or validation before it is flagged.
    /// </summary>
    public required string KeyringMode
    {
        get
        {
            EnsureSet(ServiceProperty.KeyringMode);
            return _keyringMode;
        }
        set
        {
            _keyringMode = value;
            __set[FlagIndex(ServiceProperty.KeyringMode)] |= FlagMask(ServiceProperty.KeyringMode);
        }
    }

    public required string ProtectProc
    {
        get
        {
            EnsureSet(ServiceProperty.ProtectProc);
            return _protectProc;
        }
        set
        {
            _protectProc = value;
            __set[FlagIndex(ServiceProperty.ProtectProc)] |= FlagMask(ServiceProperty.ProtectProc);
        }
    }

    public required string ProcSubset
    {
        get
        {
            EnsureSet(ServiceProperty.ProcSubset);
            return _procSubset;
        }
        set
        {
            _procSubset = value;
            __set[FlagIndex(ServiceProperty.ProcSubset)] |= FlagMask(ServiceProperty.ProcSubset);
        }
    }

    public required bool ProtectHostname
    {
        get
        {
            EnsureSet(ServiceProperty.ProtectHostname);
            return _protectHostname;
        }
        set
        {
            _protectHostname = value;
            __set[FlagIndex(ServiceProperty.ProtectHostname)] |= FlagMask(ServiceProperty.ProtectHostname);
        }
    }

    public required string NetworkNamespacePath
    {
        get
        {
            EnsureSet(ServiceProperty.NetworkNamespacePath);
            return _networkNamespacePath;
        }
        set
        {
            _networkNamespacePath = value;
            __set[FlagIndex(ServiceProperty.NetworkNamespacePath)] |= FlagMask(ServiceProperty.NetworkNamespacePath);
        }
    }

    public required string IPCNamespacePath
    {
        get
        {
            EnsureSet(ServiceProperty.IPCNamespacePath);
            return _iPCNamespacePath;
        }
        set
        {
            _iPCNamespacePath = value;
            __set[FlagIndex(ServiceProperty.IPCNamespacePath)] |= FlagMask(ServiceProperty.IPCNamespacePath);
        }
    }

    public required string KillMode
    {
        get
        {
            EnsureSet(ServiceProperty.KillMode);
            return _killMode;
        }
        set
        {
            _killMode = value;
            __set[FlagIndex(ServiceProperty.KillMode)] |= FlagMask(ServiceProperty.KillMode);
        }
    }

    public required int KillSignal
    {
        get
        {
            EnsureSet(ServiceProperty.KillSignal);
            return _killSignal;
        }
        set
        {
            _killSignal = value;
            __set[FlagIndex(ServiceProperty.KillSignal)] |= FlagMask(ServiceProperty.KillSignal);
        }
    }

    public required int RestartKillSignal
    {
        get
        {
            EnsureSet(ServiceProperty.RestartKillSignal);
            return _restartKillSignal;
        }
        set
        {
            _restartKillSignal = value;
            __set[FlagIndex(ServiceProperty.RestartKillSignal)] |= FlagMask(ServiceProperty.RestartKillSignal);
        }
    }

    public required int FinalKillSignal
    {
        get
        {
            EnsureSet(ServiceProperty.FinalKillSignal);
            return _finalKillSignal;
        }
        set
        {
            _finalKillSignal = value;
            __set[FlagIndex(ServiceProperty.FinalKillSignal)] |= FlagMask(ServiceProperty.FinalKillSignal);
        }
    }

    public required bool SendSIGKILL
    {
        get
        {
            EnsureSet(ServiceProperty.SendSIGKILL);
            return _sendSIGKILL;
        }
        set
        {
            _sendSIGKILL = value;
            __set[FlagIndex(ServiceProperty.SendSIGKILL)] |= FlagMask(ServiceProperty.SendSIGKILL);
        }
    }

    public required bool SendSIGHUP
    {
        get
        {
            EnsureSet(ServiceProperty.SendSIGHUP);
            return _sendSIGHUP;
        }
        set
        {
            _sendSIGHUP = value;
            __set[FlagIndex(ServiceProperty.SendSIGHUP)] |= FlagMask(ServiceProperty.SendSIGHUP);
        }
    }

    /// <summary>
    /// This is where the required group ends. The members below implement
    /// INullableServiceProperties with getters only, so they cannot assign a value or raise a flag.
    /// </summary>
    public required int WatchdogSignal
    {
        get
        {
            EnsureSet(ServiceProperty.WatchdogSignal);
            return _watchdogSignal;
        }
        set
        {
            _watchdogSignal = value;
            __set[FlagIndex(ServiceProperty.WatchdogSignal)] |= FlagMask(ServiceProperty.WatchdogSignal);
        }
    }

    /// <summary>
    /// Explicit interface implementation: this member can be reached only through a reference typed
    /// as INullableServiceProperties. Instead of EnsureSet it tests IsSet, so an unassigned
    /// property reads as null.
    /// </summary>
    string? INullableServiceProperties.Type
    {
        get
        {
            // For a string, null comes back both when the bit is clear and when the bit is set but
            // the stored value is itself null. Through this view the two cases cannot be told
            // apart.
            return IsSet(ServiceProperty.Type) ? _type : null;
        }
    }

    string? INullableServiceProperties.Restart
    {
        get
        {
            return IsSet(ServiceProperty.Restart) ? _restart : null;
        }
    }

    string? INullableServiceProperties.PIDFile
    {
        get
        {
            return IsSet(ServiceProperty.PIDFile) ? _pIDFile : null;
        }
    }

    string? INullableServiceProperties.NotifyAccess
    {
        get
        {
            return IsSet(ServiceProperty.NotifyAccess) ? _notifyAccess : null;
        }
    }

    ulong? INullableServiceProperties.RestartUSec
    {
        get
        {
            // The conditional is target-typed to ulong?. A clear bit yields null, while an
            // assigned 0 yields 0, so for value-typed entries the two cases stay distinct.
            return IsSet(ServiceProperty.RestartUSec) ? _restartUSec : null;
        }
    }

    ulong? INullableServiceProperties.TimeoutStartUSec
    {
        get
        {
            return IsSet(ServiceProperty.TimeoutStartUSec) ? _timeoutStartUSec : null;
        }
    }

    ulong? INullableServiceProperties.TimeoutStopUSec
    {
        get
        {
            return IsSet(ServiceProperty.TimeoutStopUSec) ? _timeoutStopUSec : null;
        }
    }

    ulong? INullableServiceProperties.TimeoutAbortUSec
    {
        get
        {
            return IsSet(ServiceProperty.TimeoutAbortUSec) ? _timeoutAbortUSec : null;
        }
    }

    string? INullableServiceProperties.TimeoutStartFailureMode
    {
        get
        {
            return IsSet(ServiceProperty.TimeoutStartFailureMode) ? _timeoutStartFailureMode : null;
        }
    }

    string? INullableServiceProperties.TimeoutStopFailureMode
    {
        get
        {
            return IsSet(ServiceProperty.TimeoutStopFailureMode) ? _timeoutStopFailureMode : null;
        }
    }

    ulong? INullableServiceProperties.RuntimeMaxUSec
    {
        get
        {
            return IsSet(ServiceProperty.RuntimeMaxUSec) ? _runtimeMaxUSec : null;
        }
    }

    ulong? INullableServiceProperties.WatchdogUSec
    {
        get
        {
            return IsSet(ServiceProperty.WatchdogUSec) ? _watchdogUSec : null;
        }
    }

    ulong? INullableServiceProperties.WatchdogTimestamp
    {
        get
        {
            return IsSet(ServiceProperty.WatchdogTimestamp) ? _watchdogTimestamp : null;
        }
    }

    ulong? INullableServiceProperties.WatchdogTimestampMonotonic
    {
        get
        {
            return IsSet(ServiceProperty.WatchdogTimestampMonotonic) ? _watchdogTimestampMonotonic : null;
        }
    }

    /// <summary>
    /// Three outcomes: null when the bit is clear, otherwise the stored true or false.
    /// </summary>
    bool? INullableServiceProperties.RootDirectoryStartOnly
    {
        get
        {
            return IsSet(ServiceProperty.RootDirectoryStartOnly) ? _rootDirectoryStartOnly : null;
        }
    }

    bool? INullableServiceProperties.RemainAfterExit
    {
        get
        {
            return IsSet(ServiceProperty.RemainAfterExit) ? _remainAfterExit : null;
        }
    }

    bool? INullableServiceProperties.GuessMainPID
    {
        get
        {
            return IsSet(ServiceProperty.GuessMainPID) ? _guessMainPID : null;
        }
    }

    (int[], int[])? INullableServiceProperties.RestartPreventExitStatus
    {
        get
        {
            // The nullable wraps the whole tuple. An unassigned property gives null; an assigned
            // one gives a tuple whose two int[] parts are the stored references, so callers can
            // change their elements in place.
            return IsSet(ServiceProperty.RestartPreventExitStatus) ? _restartPreventExitStatus : null;
        }
    }

    (int[], int[])? INullableServiceProperties.RestartForceExitStatus
    {
        get
        {
            return IsSet(ServiceProperty.RestartForceExitStatus) ? _restartForceExitStatus : null;
        }
    }

    (int[], int[])? INullableServiceProperties.SuccessExitStatus
    {
        get
        {
            return IsSet(ServiceProperty.SuccessExitStatus) ? _successExitStatus : null;
        }
    }

    uint? INullableServiceProperties.MainPID
    {
        get
        {
            return IsSet(ServiceProperty.MainPID) ? _mainPID : null;
        }
    }

    /// <summary>
    /// Reading an unassigned value here is an ordinary path that returns null, unlike the required
    /// getters above, which route every read through EnsureSet.
    /// </summary>
    uint? INullableServiceProperties.ControlPID
    {
        get
        {
            return IsSet(ServiceProperty.ControlPID) ? _controlPID : null;
        }
    }

    string? INullableServiceProperties.BusName
    {
        get
        {
            return IsSet(ServiceProperty.BusName) ? _busName : null;
        }
    }

    uint? INullableServiceProperties.FileDescriptorStoreMax
    {
        get
        {
            return IsSet(ServiceProperty.FileDescriptorStoreMax) ? _fileDescriptorStoreMax : null;
        }
    }

    uint? INullableServiceProperties.NFileDescriptorStore
    {
        get
        {
            return IsSet(ServiceProperty.NFileDescriptorStore) ? _nFileDescriptorStore : null;
        }
    }

    string? INullableServiceProperties.StatusText
    {
        get
        {
            return IsSet(ServiceProperty.StatusText) ? _statusText : null;
        }
    }

    /// <summary>
    /// An assigned 0 comes back as 0 rather than null, because the check looks only at the bit and
    /// never at the stored number.
    /// </summary>
    int? INullableServiceProperties.StatusErrno
    {
        get
        {
            return IsSet(ServiceProperty.StatusErrno) ? _statusErrno : null;
        }
    }

    string? INullableServiceProperties.Result
    {
        get
        {
            return IsSet(ServiceProperty.Result) ? _result : null;
        }
    }

    string? INullableServiceProperties.ReloadResult
    {
        get
        {
            return IsSet(ServiceProperty.ReloadResult) ? _reloadResult : null;
        }
    }

    string? INullableServiceProperties.CleanResult
    {
        get
        {
            return IsSet(ServiceProperty.CleanResult) ? _cleanResult : null;
        }
    }

    string? INullableServiceProperties.USBFunctionDescriptors
    {
        get
        {
            return IsSet(ServiceProperty.USBFunctionDescriptors) ? _uSBFunctionDescriptors : null;
        }
    }

    string? INullableServiceProperties.USBFunctionStrings
    {
        get
        {
            return IsSet(ServiceProperty.USBFunctionStrings) ? _uSBFunctionStrings : null;
        }
    }

    uint? INullableServiceProperties.UID
    {
        get
        {
            return IsSet(ServiceProperty.UID) ? _uID : null;
        }
    }

    uint? INullableServiceProperties.GID
    {
        get
        {
            return IsSet(ServiceProperty.GID) ? _gID : null;
        }
    }

    uint? INullableServiceProperties.NRestarts
    {
        get
        {
            return IsSet(ServiceProperty.NRestarts) ? _nRestarts : null;
        }
    }

    string? INullableServiceProperties.OOMPolicy
    {
        get
        {
            return IsSet(ServiceProperty.OOMPolicy) ? _oOMPolicy : null;
        }
    }

    ulong? INullableServiceProperties.ExecMainStartTimestamp
    {
        get
        {
            return IsSet(ServiceProperty.ExecMainStartTimestamp) ? _execMainStartTimestamp : null;
        }
    }

    /// <summary>
    /// Each timestamp and its Monotonic partner have separate bits, so one of the pair can come
    /// back with a value while the other reads as null.
    /// </summary>
    ulong? INullableServiceProperties.ExecMainStartTimestampMonotonic
    {
        get
        {
            return IsSet(ServiceProperty.ExecMainStartTimestampMonotonic) ? _execMainStartTimestampMonotonic : null;
        }
    }

    ulong? INullableServiceProperties.ExecMainExitTimestamp
    {
        get
        {
            return IsSet(ServiceProperty.ExecMainExitTimestamp) ? _execMainExitTimestamp : null;
        }
    }

    ulong? INullableServiceProperties.ExecMainExitTimestampMonotonic
    {
        get
        {
            return IsSet(ServiceProperty.ExecMainExitTimestampMonotonic) ? _execMainExitTimestampMonotonic : null;
        }
    }

    uint? INullableServiceProperties.ExecMainPID
    {
        get
        {
            return IsSet(ServiceProperty.ExecMainPID) ? _execMainPID : null;
        }
    }

    int? INullableServiceProperties.ExecMainCode
    {
        get
        {
            return IsSet(ServiceProperty.ExecMainCode) ? _execMainCode : null;
        }
    }

    int? INullableServiceProperties.ExecMainStatus
    {
        get
        {
            return IsSet(ServiceProperty.ExecMainStatus) ? _execMainStatus : null;
        }
    }

    (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[]? INullableServiceProperties.ExecCondition
    {
        get
        {
            // The nullable applies to the array, not its elements. When the property is assigned,
            // the stored array of eight-part tuples comes back, with a three-part tuple as the
            // last part; when it is not, the result is null.
            return IsSet(ServiceProperty.ExecCondition) ? _execCondition : null;
        }
    }

    (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[]? INullableServiceProperties.ExecConditionEx
    {
        get
        {
            // Differs in shape from ExecCondition only in the third tuple part, which is a
            // string[] rather than a bool. The two are separate properties with separate bits, so
            // either may be assigned while the other reads as null.
            return IsSet(ServiceProperty.ExecConditionEx) ? _execConditionEx : null;
        }
    }

    (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[]? INullableServiceProperties.ExecStartPre
    {
        get
        {
            // Same shape as ExecCondition, but it checks only its own ServiceProperty bit,
            // independent of the other Exec entries.
            return IsSet(ServiceProperty.ExecStartPre) ? _execStartPre : null;
        }
    }

    (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[]? INullableServiceProperties.ExecStartPreEx
    {
        get
        {
            return IsSet(ServiceProperty.ExecStartPreEx) ? _execStartPreEx : null;
        }
    }

    (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[]? INullableServiceProperties.ExecStart
    {
        get
        {
            // Returns the field's array reference unchanged when assigned. Element edits made
            // through the result land in this object's stored state, and no flag records them.
            return IsSet(ServiceProperty.ExecStart) ? _execStart : null;
        }
    }

    (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[]? INullableServiceProperties.ExecStartEx
    {
        get
        {
            // The Ex form of ExecStart, with the string[] third part. Its presence is tracked
            // apart from ExecStart, so code that wants whichever form exists has to query both.
            return IsSet(ServiceProperty.ExecStartEx) ? _execStartEx : null;
        }
    }

    (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[]? INullableServiceProperties.ExecStartPost
    {
        get
        {
            return IsSet(ServiceProperty.ExecStartPost) ? _execStartPost : null;
        }
    }

    (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[]? INullableServiceProperties.ExecStartPostEx
    {
        get
        {
            // Last member of the view: same rule as the other Ex entries, giving null on a clear
            // bit and otherwise the stored array itself.
            return IsSet(ServiceProperty.ExecStartPostEx) ? _execStartPostEx : null;
        }
    }
}
