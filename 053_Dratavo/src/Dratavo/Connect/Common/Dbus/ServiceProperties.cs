using System;
using Tmds.DBus.Protocol;

namespace Dratavo.Connect.Common.Dbus;

internal sealed partial class ServiceProperties : IChangedServiceProperties, INullableServiceProperties, IServiceProperties
{
    /// <summary>
    /// Bit mask with one bit per property, laid out like __set. The 35 bytes of 255 plus a last
    /// byte of 63 (low six bits) give 35 * 8 + 6 = 286 bits, so the bits past the last property
    /// stay clear and a whole-array compare against __set stays exact.
    /// </summary>
    private static ReadOnlySpan<byte> PropertiesAllSet => [255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 63];
    /// <summary>
    /// Property numbers are 1-based, so number 1 maps to byte 0. Examples: 1 gives byte 0, 8 gives
    /// byte 0, 9 gives byte 1, 286 gives byte 35. A property numbered 0 or above 288 does not map
    /// into the 36-byte arrays.
    /// </summary>
    private static int FlagIndex(ServiceProperty property) => ((int)property - 1) / 8;
    /// <summary>
    /// Bit position within the byte, from the same 1-based number. Examples: 1 gives mask 1, 8
    /// gives mask 128, 9 gives mask 1 again in the next byte.
    /// </summary>
    private static byte FlagMask(ServiceProperty property) => (byte)(1 << (((int)property - 1) % 8));
    /// <summary>
    /// One bit per property, set by that property's setter. A value counts as supplied once its bit
    /// is on, even if the value stored was null or zero. No shown code clears a bit, so a property
    /// stays supplied for the life of the instance.
    /// </summary>
    private byte[] __set = new byte[36];
    /// <summary>
    /// Sized like __set so both use the same FlagIndex and FlagMask layout.
    /// </summary>
    private byte[] __invalidated = new byte[36];
    private string _type;
    private string _restart;
    private string _pIDFile;
    private string _notifyAccess;
    private ulong _restartUSec;
    private ulong _timeoutStartUSec;
    private ulong _timeoutStopUSec;
    private ulong _timeoutAbortUSec;
    private string _timeoutStartFailureMode;
    private string _timeoutStopFailureMode;
    private ulong _runtimeMaxUSec;
    private ulong _watchdogUSec;
    private ulong _watchdogTimestamp;
    private ulong _watchdogTimestampMonotonic;
    private bool _rootDirectoryStartOnly;
    private bool _remainAfterExit;
    private bool _guessMainPID;
    private (int[], int[]) _restartPreventExitStatus;
    private (int[], int[]) _restartForceExitStatus;
    private (int[], int[]) _successExitStatus;
    private uint _mainPID;
    private uint _controlPID;
    private string _busName;
    private uint _fileDescriptorStoreMax;
    private uint _nFileDescriptorStore;
    private string _statusText;
    private int _statusErrno;
    private string _result;
    private string _reloadResult;
    private string _cleanResult;
    private string _uSBFunctionDescriptors;
    private string _uSBFunctionStrings;
    private uint _uID;
    private uint _gID;
    private uint _nRestarts;
    private string _oOMPolicy;
    private ulong _execMainStartTimestamp;
    private ulong _execMainStartTimestampMonotonic;
    private ulong _execMainExitTimestamp;
    private ulong _execMainExitTimestampMonotonic;
    private uint _execMainPID;
    private int _execMainCode;
    private int _execMainStatus;
    private (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] _execCondition;
    private (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] _execConditionEx;
    private (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] _execStartPre;
    private (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] _execStartPreEx;
    private (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] _execStart;
    private (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] _execStartEx;
    private (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] _execStartPost;
    private (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] _execStartPostEx;
    private (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] _execReload;
    private (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] _execReloadEx;
    private (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] _execStop;
    private (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] _execStopEx;
    private (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] _execStopPost;
    private (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] _execStopPostEx;
    private string _slice;
    private string _controlGroup;
    private ulong _memoryCurrent;
    private ulong _memoryAvailable;
    private ulong _cPUUsageNSec;
    private byte[] _effectiveCPUs;
    private byte[] _effectiveMemoryNodes;
    private ulong _tasksCurrent;
    private ulong _iPIngressBytes;
    private ulong _iPIngressPackets;
    private ulong _iPEgressBytes;
    private ulong _iPEgressPackets;
    private ulong _iOReadBytes;
    private ulong _iOReadOperations;
    private ulong _iOWriteBytes;
    private ulong _iOWriteOperations;
    private bool _delegate;
    private string[] _delegateControllers;
    private bool _cPUAccounting;
    private ulong _cPUWeight;
    private ulong _startupCPUWeight;
    private ulong _cPUShares;
    private ulong _startupCPUShares;
    private ulong _cPUQuotaPerSecUSec;
    private ulong _cPUQuotaPeriodUSec;
    private byte[] _allowedCPUs;
    private byte[] _allowedMemoryNodes;
    private bool _iOAccounting;
    private ulong _iOWeight;
    private ulong _startupIOWeight;
    private (string, ulong)[] _iODeviceWeight;
    private (string, ulong)[] _iOReadBandwidthMax;
    private (string, ulong)[] _iOWriteBandwidthMax;
    private (string, ulong)[] _iOReadIOPSMax;
    private (string, ulong)[] _iOWriteIOPSMax;
    private (string, ulong)[] _iODeviceLatencyTargetUSec;
    private bool _blockIOAccounting;
    private ulong _blockIOWeight;
    private ulong _startupBlockIOWeight;
    private (string, ulong)[] _blockIODeviceWeight;
    private (string, ulong)[] _blockIOReadBandwidth;
    private (string, ulong)[] _blockIOWriteBandwidth;
    private bool _memoryAccounting;
    private ulong _defaultMemoryLow;
    private ulong _defaultMemoryMin;
    private ulong _memoryMin;
    private ulong _memoryLow;
    private ulong _memoryHigh;
    private ulong _memoryMax;
    private ulong _memorySwapMax;
    private ulong _memoryLimit;
    private string _devicePolicy;
    private (string, string)[] _deviceAllow;
    private bool _tasksAccounting;
    private ulong _tasksMax;
    private bool _iPAccounting;
    private (int, byte[], uint)[] _iPAddressAllow;
    private (int, byte[], uint)[] _iPAddressDeny;
    private string[] _iPIngressFilterPath;
    private string[] _iPEgressFilterPath;
    private string[] _disableControllers;
    private string _managedOOMSwap;
    private string _managedOOMMemoryPressure;
    private uint _managedOOMMemoryPressureLimit;
    private string _managedOOMPreference;
    private (string, string)[] _bPFProgram;
    private (int, int, ushort, ushort)[] _socketBindAllow;
    private (int, int, ushort, ushort)[] _socketBindDeny;
    private string[] _environment;
    private (string, bool)[] _environmentFiles;
    private string[] _passEnvironment;
    private string[] _unsetEnvironment;
    private uint _uMask;
    private ulong _limitCPU;
    private ulong _limitCPUSoft;
    private ulong _limitFSIZE;
    private ulong _limitFSIZESoft;
    private ulong _limitDATA;
    private ulong _limitDATASoft;
    private ulong _limitSTACK;
    private ulong _limitSTACKSoft;
    private ulong _limitCORE;
    private ulong _limitCORESoft;
    private ulong _limitRSS;
    private ulong _limitRSSSoft;
    private ulong _limitNOFILE;
    private ulong _limitNOFILESoft;
    private ulong _limitAS;
    private ulong _limitASSoft;
    private ulong _limitNPROC;
    private ulong _limitNPROCSoft;
    private ulong _limitMEMLOCK;
    private ulong _limitMEMLOCKSoft;
    private ulong _limitLOCKS;
    private ulong _limitLOCKSSoft;
    private ulong _limitSIGPENDING;
    private ulong _limitSIGPENDINGSoft;
    private ulong _limitMSGQUEUE;
    private ulong _limitMSGQUEUESoft;
    private ulong _limitNICE;
    private ulong _limitNICESoft;
    private ulong _limitRTPRIO;
    private ulong _limitRTPRIOSoft;
    private ulong _limitRTTIME;
    private ulong _limitRTTIMESoft;
    private string _workingDirectory;
    private string _rootDirectory;
    private string _rootImage;
    private (string, string)[] _rootImageOptions;
    private byte[] _rootHash;
    private string _rootHashPath;
    private byte[] _rootHashSignature;
    private string _rootHashSignaturePath;
    private string _rootVerity;
    private (string, bool, (string, string)[])[] _extensionImages;
    private (string, string, bool, (string, string)[])[] _mountImages;
    private int _oOMScoreAdjust;
    private ulong _coredumpFilter;
    private int _nice;
    private int _iOSchedulingClass;
    private int _iOSchedulingPriority;
    private int _cPUSchedulingPolicy;
    private int _cPUSchedulingPriority;
    private byte[] _cPUAffinity;
    private bool _cPUAffinityFromNUMA;
    private int _nUMAPolicy;
    private byte[] _nUMAMask;
    private ulong _timerSlackNSec;
    private bool _cPUSchedulingResetOnFork;
    private bool _nonBlocking;
    private string _standardInput;
    private string _standardInputFileDescriptorName;
    private byte[] _standardInputData;
    private string _standardOutput;
    private string _standardOutputFileDescriptorName;
    private string _standardError;
    private string _standardErrorFileDescriptorName;
    private string _tTYPath;
    private bool _tTYReset;
    private bool _tTYVHangup;
    private bool _tTYVTDisallocate;
    private int _syslogPriority;
    private string _syslogIdentifier;
    private bool _syslogLevelPrefix;
    private int _syslogLevel;
    private int _syslogFacility;
    private int _logLevelMax;
    private ulong _logRateLimitIntervalUSec;
    private uint _logRateLimitBurst;
    private byte[][] _logExtraFields;
    private string _logNamespace;
    private int _secureBits;
    private ulong _capabilityBoundingSet;
    private ulong _ambientCapabilities;
    private string _user;
    private string _group;
    private bool _dynamicUser;
    private bool _removeIPC;
    private (string, byte[])[] _setCredential;
    private (string, string)[] _loadCredential;
    private string[] _supplementaryGroups;
    private string _pAMName;
    private string[] _readWritePaths;
    private string[] _readOnlyPaths;
    private string[] _inaccessiblePaths;
    private string[] _execPaths;
    private string[] _noExecPaths;
    private ulong _mountFlags;
    private bool _privateTmp;
    private bool _privateDevices;
    private bool _protectClock;
    private bool _protectKernelTunables;
    private bool _protectKernelModules;
    private bool _protectKernelLogs;
    private bool _protectControlGroups;
    private bool _privateNetwork;
    private bool _privateUsers;
    private bool _privateMounts;
    private bool _privateIPC;
    private string _protectHome;
    private string _protectSystem;
    private bool _sameProcessGroup;
    private string _utmpIdentifier;
    private string _utmpMode;
    private (bool, string) _sELinuxContext;
    private (bool, string) _appArmorProfile;
    private (bool, string) _smackProcessLabel;
    private bool _ignoreSIGPIPE;
    private bool _noNewPrivileges;
    private (bool, string[]) _systemCallFilter;
    private string[] _systemCallArchitectures;
    private int _systemCallErrorNumber;
    private (bool, string[]) _systemCallLog;
    private string _personality;
    private bool _lockPersonality;
    private (bool, string[]) _restrictAddressFamilies;
    private string _runtimeDirectoryPreserve;
    private uint _runtimeDirectoryMode;
    private string[] _runtimeDirectory;
    private uint _stateDirectoryMode;
    private string[] _stateDirectory;
    private uint _cacheDirectoryMode;
    private string[] _cacheDirectory;
    private uint _logsDirectoryMode;
    private string[] _logsDirectory;
    private uint _configurationDirectoryMode;
    private string[] _configurationDirectory;
    private ulong _timeoutCleanUSec;
    private bool _memoryDenyWriteExecute;
    private bool _restrictRealtime;
    private bool _restrictSUIDSGID;
    private ulong _restrictNamespaces;
    private (string, string, bool, ulong)[] _bindPaths;
    private (string, string, bool, ulong)[] _bindReadOnlyPaths;
    private (string, string)[] _temporaryFileSystem;
    private bool _mountAPIVFS;
    private string _keyringMode;
    private string _protectProc;
    private string _procSubset;
    private bool _protectHostname;
    private string _networkNamespacePath;
    private string _iPCNamespacePath;
    private string _killMode;
    private int _killSignal;
    private int _restartKillSignal;
    private int _finalKillSignal;
    private bool _sendSIGKILL;
    private bool _sendSIGHUP;
    private int _watchdogSignal;

    /// <summary>
    /// Every property is required, so callers using this constructor must supply all of them in the
    /// object initializer or the build fails.
    /// </summary>
    public ServiceProperties()
    {

    }

    /// <summary>
    /// Lets code inside the class create an instance without the required initializers. Properties
    /// created this way start unsupplied, and reading one throws until its setter has run.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private ServiceProperties(bool m)
    {

    }

    /// <summary>
    /// Guard for every getter. It turns a read of a never-supplied value into an exception instead
    /// of returning the field's default, which could not be told apart from a real zero, false or
    /// null.
    /// </summary>
    private void EnsureSet(ServiceProperty property)
    {
        // Checks only this property's bit. Other properties that are still unsupplied do not
        // affect this check.
        if (!HasFlag(__set, property))
        {
            // Supplied values are not checked, so a stored null passes this guard.
            throw new InvalidOperationException("Property is not set.");
        }
    }

    /// <summary>
    /// D-Bus property "Type" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string Type
    {
        get
        {
            // Must run before the field is read. Otherwise a never-supplied string would come back
            // as null with no error.
            EnsureSet(ServiceProperty.Type);
            return _type;
        }
        set
        {
            _type = value;
            // The flag is set after the field is written. A reader that sees the bit on will
            // therefore find the value already stored. The bit is OR'ed in, so setting the value
            // again leaves it on and changes no other property's bit.
            __set[FlagIndex(ServiceProperty.Type)] |= FlagMask(ServiceProperty.Type);
        }
    }

    /// <summary>
    /// D-Bus property "Restart" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string Restart
    {
        get
        {
            EnsureSet(ServiceProperty.Restart);
            return _restart;
        }
        set
        {
            _restart = value;
            __set[FlagIndex(ServiceProperty.Restart)] |= FlagMask(ServiceProperty.Restart);
        }
    }

    /// <summary>
    /// D-Bus property "PIDFile" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string PIDFile
    {
        get
        {
            EnsureSet(ServiceProperty.PIDFile);
            return _pIDFile;
        }
        set
        {
            _pIDFile = value;
            __set[FlagIndex(ServiceProperty.PIDFile)] |= FlagMask(ServiceProperty.PIDFile);
        }
    }

    /// <summary>
    /// D-Bus property "NotifyAccess" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string NotifyAccess
    {
        get
        {
            EnsureSet(ServiceProperty.NotifyAccess);
            return _notifyAccess;
        }
        set
        {
            _notifyAccess = value;
            __set[FlagIndex(ServiceProperty.NotifyAccess)] |= FlagMask(ServiceProperty.NotifyAccess);
        }
    }

    /// <summary>
    /// D-Bus property "RestartUSec" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong RestartUSec
    {
        get
        {
            // Without this guard an unsupplied ulong would read as 0, and a 0 from the bus could
            // not be told apart from a value that never arrived.
            EnsureSet(ServiceProperty.RestartUSec);
            return _restartUSec;
        }
        set
        {
            _restartUSec = value;
            // Same flag update as the other setters. A value of 0 still marks the property as
            // supplied.
            __set[FlagIndex(ServiceProperty.RestartUSec)] |= FlagMask(ServiceProperty.RestartUSec);
        }
    }

    /// <summary>
    /// D-Bus property "TimeoutStartUSec" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong TimeoutStartUSec
    {
        get
        {
            EnsureSet(ServiceProperty.TimeoutStartUSec);
            return _timeoutStartUSec;
        }
        set
        {
            _timeoutStartUSec = value;
            __set[FlagIndex(ServiceProperty.TimeoutStartUSec)] |= FlagMask(ServiceProperty.TimeoutStartUSec);
        }
    }

    /// <summary>
    /// D-Bus property "TimeoutStopUSec" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong TimeoutStopUSec
    {
        get
        {
            EnsureSet(ServiceProperty.TimeoutStopUSec);
            return _timeoutStopUSec;
        }
        set
        {
            _timeoutStopUSec = value;
            __set[FlagIndex(ServiceProperty.TimeoutStopUSec)] |= FlagMask(ServiceProperty.TimeoutStopUSec);
        }
    }

    /// <summary>
    /// D-Bus property "TimeoutAbortUSec" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong TimeoutAbortUSec
    {
        get
        {
            EnsureSet(ServiceProperty.TimeoutAbortUSec);
            return _timeoutAbortUSec;
        }
        set
        {
            _timeoutAbortUSec = value;
            __set[FlagIndex(ServiceProperty.TimeoutAbortUSec)] |= FlagMask(ServiceProperty.TimeoutAbortUSec);
        }
    }

    /// <summary>
    /// D-Bus property "TimeoutStartFailureMode" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string TimeoutStartFailureMode
    {
        get
        {
            EnsureSet(ServiceProperty.TimeoutStartFailureMode);
            return _timeoutStartFailureMode;
        }
        set
        {
            _timeoutStartFailureMode = value;
            __set[FlagIndex(ServiceProperty.TimeoutStartFailureMode)] |= FlagMask(ServiceProperty.TimeoutStartFailureMode);
        }
    }

    /// <summary>
    /// D-Bus property "TimeoutStopFailureMode" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string TimeoutStopFailureMode
    {
        get
        {
            EnsureSet(ServiceProperty.TimeoutStopFailureMode);
            return _timeoutStopFailureMode;
        }
        set
        {
            _timeoutStopFailureMode = value;
            __set[FlagIndex(ServiceProperty.TimeoutStopFailureMode)] |= FlagMask(ServiceProperty.TimeoutStopFailureMode);
        }
    }

    /// <summary>
    /// D-Bus property "RuntimeMaxUSec" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong RuntimeMaxUSec
    {
        get
        {
            EnsureSet(ServiceProperty.RuntimeMaxUSec);
            return _runtimeMaxUSec;
        }
        set
        {
            _runtimeMaxUSec = value;
            __set[FlagIndex(ServiceProperty.RuntimeMaxUSec)] |= FlagMask(ServiceProperty.RuntimeMaxUSec);
        }
    }

    /// <summary>
    /// D-Bus property "WatchdogUSec" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong WatchdogUSec
    {
        get
        {
            EnsureSet(ServiceProperty.WatchdogUSec);
            return _watchdogUSec;
        }
        set
        {
            _watchdogUSec = value;
            __set[FlagIndex(ServiceProperty.WatchdogUSec)] |= FlagMask(ServiceProperty.WatchdogUSec);
        }
    }

    /// <summary>
    /// D-Bus property "WatchdogTimestamp" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong WatchdogTimestamp
    {
        get
        {
            EnsureSet(ServiceProperty.WatchdogTimestamp);
            return _watchdogTimestamp;
        }
        set
        {
            _watchdogTimestamp = value;
            __set[FlagIndex(ServiceProperty.WatchdogTimestamp)] |= FlagMask(ServiceProperty.WatchdogTimestamp);
        }
    }

    /// <summary>
    /// D-Bus property "WatchdogTimestampMonotonic" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong WatchdogTimestampMonotonic
    {
        get
        {
            EnsureSet(ServiceProperty.WatchdogTimestampMonotonic);
            return _watchdogTimestampMonotonic;
        }
        set
        {
            _watchdogTimestampMonotonic = value;
            __set[FlagIndex(ServiceProperty.WatchdogTimestampMonotonic)] |= FlagMask(ServiceProperty.WatchdogTimestampMonotonic);
        }
    }

    /// <summary>
    /// D-Bus property "RootDirectoryStartOnly" of type 'b'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required bool RootDirectoryStartOnly
    {
        // Same guarded read as the other properties. An unsupplied bool would otherwise read as
        // false.
        get
        {
            EnsureSet(ServiceProperty.RootDirectoryStartOnly);
            return _rootDirectoryStartOnly;
        }
        set
        {
            // False is a real value here. Once it is stored the property counts as supplied, just
            // as true would.
            _rootDirectoryStartOnly = value;
            __set[FlagIndex(ServiceProperty.RootDirectoryStartOnly)] |= FlagMask(ServiceProperty.RootDirectoryStartOnly);
        }
    }

    /// <summary>
    /// D-Bus property "RemainAfterExit" of type 'b'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required bool RemainAfterExit
    {
        get
        {
            EnsureSet(ServiceProperty.RemainAfterExit);
            return _remainAfterExit;
        }
        set
        {
            _remainAfterExit = value;
            __set[FlagIndex(ServiceProperty.RemainAfterExit)] |= FlagMask(ServiceProperty.RemainAfterExit);
        }
    }

    /// <summary>
    /// D-Bus property "GuessMainPID" of type 'b'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required bool GuessMainPID
    {
        get
        {
            EnsureSet(ServiceProperty.GuessMainPID);
            return _guessMainPID;
        }
        set
        {
            _guessMainPID = value;
            __set[FlagIndex(ServiceProperty.GuessMainPID)] |= FlagMask(ServiceProperty.GuessMainPID);
        }
    }

    /// <summary>
    /// D-Bus property "RestartPreventExitStatus" of type '(aiai)'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required (int[], int[]) RestartPreventExitStatus
    {
        // The pair of arrays is returned as stored, so callers get the same array instances that
        // were set. Changing an element changes what later reads see.
        get
        {
            EnsureSet(ServiceProperty.RestartPreventExitStatus);
            return _restartPreventExitStatus;
        }
        set
        {
            // The pair and its arrays are stored without checks. A null array inside the pair
            // still marks the property as supplied.
            _restartPreventExitStatus = value;
            __set[FlagIndex(ServiceProperty.RestartPreventExitStatus)] |= FlagMask(ServiceProperty.RestartPreventExitStatus);
        }
    }

    /// <summary>
    /// D-Bus property "RestartForceExitStatus" of type '(aiai)'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required (int[], int[]) RestartForceExitStatus
    {
        get
        {
            EnsureSet(ServiceProperty.RestartForceExitStatus);
            return _restartForceExitStatus;
        }
        set
        {
            _restartForceExitStatus = value;
            __set[FlagIndex(ServiceProperty.RestartForceExitStatus)] |= FlagMask(ServiceProperty.RestartForceExitStatus);
        }
    }

    /// <summary>
    /// D-Bus property "SuccessExitStatus" of type '(aiai)'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required (int[], int[]) SuccessExitStatus
    {
        get
        {
            EnsureSet(ServiceProperty.SuccessExitStatus);
            return _successExitStatus;
        }
        set
        {
            _successExitStatus = value;
            __set[FlagIndex(ServiceProperty.SuccessExitStatus)] |= FlagMask(ServiceProperty.SuccessExitStatus);
        }
    }

    /// <summary>
    /// D-Bus property "MainPID" of type 'u'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required uint MainPID
    {
        get
        {
            // Guarded like the others. A 0 that was actually supplied comes back normally, while a
            // 0 that was never supplied throws.
            EnsureSet(ServiceProperty.MainPID);
            return _mainPID;
        }
        set
        {
            _mainPID = value;
            __set[FlagIndex(ServiceProperty.MainPID)] |= FlagMask(ServiceProperty.MainPID);
        }
    }

    /// <summary>
    /// D-Bus property "ControlPID" of type 'u'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required uint ControlPID
    {
        get
        {
            EnsureSet(ServiceProperty.ControlPID);
            return _controlPID;
        }
        set
        {
            _controlPID = value;
            __set[FlagIndex(ServiceProperty.ControlPID)] |= FlagMask(ServiceProperty.ControlPID);
        }
    }

    /// <summary>
    /// D-Bus property "BusName" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string BusName
    {
        get
        {
            EnsureSet(ServiceProperty.BusName);
            return _busName;
        }
        set
        {
            _busName = value;
            __set[FlagIndex(ServiceProperty.BusName)] |= FlagMask(ServiceProperty.BusName);
        }
    }

    /// <summary>
    /// D-Bus property "FileDescriptorStoreMax" of type 'u'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required uint FileDescriptorStoreMax
    {
        get
        {
            EnsureSet(ServiceProperty.FileDescriptorStoreMax);
            return _fileDescriptorStoreMax;
        }
        set
        {
            _fileDescriptorStoreMax = value;
            __set[FlagIndex(ServiceProperty.FileDescriptorStoreMax)] |= FlagMask(ServiceProperty.FileDescriptorStoreMax);
        }
    }

    /// <summary>
    /// D-Bus property "NFileDescriptorStore" of type 'u'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required uint NFileDescriptorStore
    {
        get
        {
            EnsureSet(ServiceProperty.NFileDescriptorStore);
            return _nFileDescriptorStore;
        }
        set
        {
            _nFileDescriptorStore = value;
            __set[FlagIndex(ServiceProperty.NFileDescriptorStore)] |= FlagMask(ServiceProperty.NFileDescriptorStore);
        }
    }

    /// <summary>
    /// D-Bus property "StatusText" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string StatusText
    {
        get
        {
            EnsureSet(ServiceProperty.StatusText);
            return _statusText;
        }
        set
        {
            _statusText = value;
            __set[FlagIndex(ServiceProperty.StatusText)] |= FlagMask(ServiceProperty.StatusText);
        }
    }

    /// <summary>
    /// D-Bus property "StatusErrno" of type 'i'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required int StatusErrno
    {
        get
        {
            // The signed value from the bus is kept as it is. Negative numbers pass through
            // unchanged.
            EnsureSet(ServiceProperty.StatusErrno);
            return _statusErrno;
        }
        set
        {
            _statusErrno = value;
            __set[FlagIndex(ServiceProperty.StatusErrno)] |= FlagMask(ServiceProperty.StatusErrno);
        }
    }

    /// <summary>
    /// D-Bus property "Result" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string Result
    {
        get
        {
            EnsureSet(ServiceProperty.Result);
            return _result;
        }
        set
        {
            _result = value;
            __set[FlagIndex(ServiceProperty.Result)] |= FlagMask(ServiceProperty.Result);
        }
    }

    /// <summary>
    /// D-Bus property "ReloadResult" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string ReloadResult
    {
        get
        {
            EnsureSet(ServiceProperty.ReloadResult);
            return _reloadResult;
        }
        set
        {
            _reloadResult = value;
            __set[FlagIndex(ServiceProperty.ReloadResult)] |= FlagMask(ServiceProperty.ReloadResult);
        }
    }

    /// <summary>
    /// D-Bus property "CleanResult" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string CleanResult
    {
        get
        {
            EnsureSet(ServiceProperty.CleanResult);
            return _cleanResult;
        }
        set
        {
            _cleanResult = value;
            __set[FlagIndex(ServiceProperty.CleanResult)] |= FlagMask(ServiceProperty.CleanResult);
        }
    }

    /// <summary>
    /// D-Bus property "USBFunctionDescriptors" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string USBFunctionDescriptors
    {
        get
        {
            EnsureSet(ServiceProperty.USBFunctionDescriptors);
            return _uSBFunctionDescriptors;
        }
        set
        {
            _uSBFunctionDescriptors = value;
            __set[FlagIndex(ServiceProperty.USBFunctionDescriptors)] |= FlagMask(ServiceProperty.USBFunctionDescriptors);
        }
    }

    /// <summary>
    /// D-Bus property "USBFunctionStrings" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string USBFunctionStrings
    {
        get
        {
            EnsureSet(ServiceProperty.USBFunctionStrings);
            return _uSBFunctionStrings;
        }
        set
        {
            _uSBFunctionStrings = value;
            __set[FlagIndex(ServiceProperty.USBFunctionStrings)] |= FlagMask(ServiceProperty.USBFunctionStrings);
        }
    }

    /// <summary>
    /// D-Bus property "UID" of type 'u'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required uint UID
    {
        get
        {
            EnsureSet(ServiceProperty.UID);
            return _uID;
        }
        set
        {
            _uID = value;
            __set[FlagIndex(ServiceProperty.UID)] |= FlagMask(ServiceProperty.UID);
        }
    }

    /// <summary>
    /// D-Bus property "GID" of type 'u'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required uint GID
    {
        get
        {
            EnsureSet(ServiceProperty.GID);
            return _gID;
        }
        set
        {
            _gID = value;
            __set[FlagIndex(ServiceProperty.GID)] |= FlagMask(ServiceProperty.GID);
        }
    }

    /// <summary>
    /// D-Bus property "NRestarts" of type 'u'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required uint NRestarts
    {
        get
        {
            EnsureSet(ServiceProperty.NRestarts);
            return _nRestarts;
        }
        set
        {
            _nRestarts = value;
            __set[FlagIndex(ServiceProperty.NRestarts)] |= FlagMask(ServiceProperty.NRestarts);
        }
    }

    /// <summary>
    /// D-Bus property "OOMPolicy" of type 's'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required string OOMPolicy
    {
        get
        {
            EnsureSet(ServiceProperty.OOMPolicy);
            return _oOMPolicy;
        }
        set
        {
            _oOMPolicy = value;
            __set[FlagIndex(ServiceProperty.OOMPolicy)] |= FlagMask(ServiceProperty.OOMPolicy);
        }
    }

    /// <summary>
    /// D-Bus property "ExecMainStartTimestamp" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong ExecMainStartTimestamp
    {
        get
        {
            EnsureSet(ServiceProperty.ExecMainStartTimestamp);
            return _execMainStartTimestamp;
        }
        set
        {
            _execMainStartTimestamp = value;
            __set[FlagIndex(ServiceProperty.ExecMainStartTimestamp)] |= FlagMask(ServiceProperty.ExecMainStartTimestamp);
        }
    }

    /// <summary>
    /// D-Bus property "ExecMainStartTimestampMonotonic" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong ExecMainStartTimestampMonotonic
    {
        get
        {
            EnsureSet(ServiceProperty.ExecMainStartTimestampMonotonic);
            return _execMainStartTimestampMonotonic;
        }
        set
        {
            _execMainStartTimestampMonotonic = value;
            __set[FlagIndex(ServiceProperty.ExecMainStartTimestampMonotonic)] |= FlagMask(ServiceProperty.ExecMainStartTimestampMonotonic);
        }
    }

    /// <summary>
    /// D-Bus property "ExecMainExitTimestamp" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong ExecMainExitTimestamp
    {
        get
        {
            EnsureSet(ServiceProperty.ExecMainExitTimestamp);
            return _execMainExitTimestamp;
        }
        set
        {
            _execMainExitTimestamp = value;
            __set[FlagIndex(ServiceProperty.ExecMainExitTimestamp)] |= FlagMask(ServiceProperty.ExecMainExitTimestamp);
        }
    }

    /// <summary>
    /// D-Bus property "ExecMainExitTimestampMonotonic" of type 't'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required ulong ExecMainExitTimestampMonotonic
    {
        get
        {
            EnsureSet(ServiceProperty.ExecMainExitTimestampMonotonic);
            return _execMainExitTimestampMonotonic;
        }
        set
        {
            _execMainExitTimestampMonotonic = value;
            __set[FlagIndex(ServiceProperty.ExecMainExitTimestampMonotonic)] |= FlagMask(ServiceProperty.ExecMainExitTimestampMonotonic);
        }
    }

    /// <summary>
    /// D-Bus property "ExecMainPID" of type 'u'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required uint ExecMainPID
    {
        get
        {
            EnsureSet(ServiceProperty.ExecMainPID);
            return _execMainPID;
        }
        set
        {
            _execMainPID = value;
            __set[FlagIndex(ServiceProperty.ExecMainPID)] |= FlagMask(ServiceProperty.ExecMainPID);
        }
    }

    /// <summary>
    /// D-Bus property "ExecMainCode" of type 'i'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required int ExecMainCode
    {
        get
        {
            EnsureSet(ServiceProperty.ExecMainCode);
            return _execMainCode;
        }
        set
        {
            _execMainCode = value;
            __set[FlagIndex(ServiceProperty.ExecMainCode)] |= FlagMask(ServiceProperty.ExecMainCode);
        }
    }

    /// <summary>
    /// D-Bus property "ExecMainStatus" of type 'i'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required int ExecMainStatus
    {
        get
        {
            EnsureSet(ServiceProperty.ExecMainStatus);
            return _execMainStatus;
        }
        set
        {
            _execMainStatus = value;
            __set[FlagIndex(ServiceProperty.ExecMainStatus)] |= FlagMask(ServiceProperty.ExecMainStatus);
        }
    }

    /// <summary>
    /// D-Bus property "ExecCondition" of type 'a(sasbttttuii)'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] ExecCondition
    {
        get
        {
            // Returns the stored array itself, not a copy. Changes made through the result are
            // visible to later readers of this instance.
            EnsureSet(ServiceProperty.ExecCondition);
            return _execCondition;
        }
        set
        {
            // Null and empty arrays are both accepted, and either one marks the property as
            // supplied.
            _execCondition = value;
            __set[FlagIndex(ServiceProperty.ExecCondition)] |= FlagMask(ServiceProperty.ExecCondition);
        }
    }

    /// <summary>
    /// D-Bus property "ExecConditionEx" of type 'a(sasasttttuii)'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] ExecConditionEx
    {
        get
        {
            EnsureSet(ServiceProperty.ExecConditionEx);
            return _execConditionEx;
        }
        set
        {
            // This list has a different element shape from ExecCondition: the third item is a
            // string array instead of a bool. Each list has its own flag, so supplying one does
            // not mark the other as supplied.
            _execConditionEx = value;
            __set[FlagIndex(ServiceProperty.ExecConditionEx)] |= FlagMask(ServiceProperty.ExecConditionEx);
        }
    }

    /// <summary>
    /// D-Bus property "ExecStartPre" of type 'a(sasbttttuii)'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] ExecStartPre
    {
        get
        {
            EnsureSet(ServiceProperty.ExecStartPre);
            return _execStartPre;
        }
        set
        {
            // The element layout matches the D-Bus signature in the summary: a string, a string
            // array, a bool, four ulongs, and a nested (uint, int, int).
            _execStartPre = value;
            __set[FlagIndex(ServiceProperty.ExecStartPre)] |= FlagMask(ServiceProperty.ExecStartPre);
        }
    }

    /// <summary>
    /// D-Bus property "ExecStartPreEx" of type 'a(sasasttttuii)'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] ExecStartPreEx
    {
        get
        {
            EnsureSet(ServiceProperty.ExecStartPreEx);
            return _execStartPreEx;
        }
        set
        {
            // The Ex variant has its own flag bit, separate from ExecStartPre.
            _execStartPreEx = value;
            __set[FlagIndex(ServiceProperty.ExecStartPreEx)] |= FlagMask(ServiceProperty.ExecStartPreEx);
        }
    }

    /// <summary>
    /// D-Bus property "ExecStart" of type 'a(sasbttttuii)'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] ExecStart
    {
        get
        {
            // Like every getter, this read does not depend on the order in which properties were
            // supplied. Only this property's own bit is checked.
            EnsureSet(ServiceProperty.ExecStart);
            return _execStart;
        }
        set
        {
            // Writing a new array replaces the reference. Arrays handed out before the write are
            // not updated.
            _execStart = value;
            __set[FlagIndex(ServiceProperty.ExecStart)] |= FlagMask(ServiceProperty.ExecStart);
        }
    }

    /// <summary>
    /// D-Bus property "ExecStartEx" of type 'a(sasasttttuii)'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required (string, string[], string[], ulong, ulong, ulong, ulong, (uint, int, int))[] ExecStartEx
    {
        get
        {
            EnsureSet(ServiceProperty.ExecStartEx);
            return _execStartEx;
        }
        set
        {
            // Stored as given. This setter makes no check that it agrees with ExecStart.
            _execStartEx = value;
            __set[FlagIndex(ServiceProperty.ExecStartEx)] |= FlagMask(ServiceProperty.ExecStartEx);
        }
    }

    /// <summary>
    /// D-Bus property "ExecStartPost" of type 'a(sasbttttuii)'.
    /// </summary>
    /// <exception cref="InvalidOperationException">The value is accessed before it has been set.</exception>
    public required (string, string[], bool, ulong, ulong, ulong, ulong, (uint, int, int))[] ExecStartPost
    {
        get
        {
            EnsureSet(ServiceProperty.ExecStartPost);
            return _execStartPost;
        }
        set
        {
            // This is the last property with an accessor here. Its flag goes in the byte and bit
            // given by its own 1-based number in ServiceProperty.
            _execStartPost = value;
            __set[FlagIndex(ServiceProperty.ExecStartPost)] |= FlagMask(ServiceProperty.ExecStartPost);
        }
    }
}
