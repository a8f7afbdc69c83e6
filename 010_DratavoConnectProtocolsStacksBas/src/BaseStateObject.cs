using System.Collections.Concurrent;
using System.Text.Json.Serialization;

using CommCommon;

using Microsoft.FeatureManagement;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.RateLimiting;
using Dratavo.Connect.Protocols.Stacks.Base.Storage;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Protocols.Stacks.Base;

//Each method can NEVER be blocking/long running....at most it should be write objects to disk (under a write lock)
//There is one instance of this for the entire application!! 
public abstract class BaseStateObject : BaseParserObject, IStateObject
{
    /// <summary>
    ///     Source of truth for certificate data for this component
    /// </summary>
    protected List<CertificateData> CertificateDataList { get; } = new();
    /// <summary>
    /// AutoReset is false, so the timer fires once per Start.
    /// </summary>
    public System.Timers.Timer MsCertificateActivationTimer { get; set; } = new() { AutoReset = false };
    /// <summary>
    /// This buffer is taken off the transaction's remaining lifetime, so a device response can
    /// still get back before the expiry.
    /// </summary>
    public virtual int TransactionResponseBufferTimeInMs { get; set; } = 10000;

    /// <summary>
    ///     Minimum timeout that we give to the transaction message before sending it onwards to device (lower bound)
    ///     If there is no requestExpirationTime that comes with the transaction message, we will just use this value
    /// </summary>
    public int MinimumTransportTimeoutInMs { get; set; } = 60000;

    /// <summary>
    /// This interval is in seconds, while the timeouts above it are in milliseconds.
    /// </summary>
    public int MessageExpirationCleanupIntervalSeconds { get; set; } = 300;

    /// <summary>
    ///     The timeout in seconds used when send and notify device are downloading the MSI installer bundle.
    ///     The default download timeout for notify device is 3600 seconds.
    /// </summary>
    public int InstallerPackageDownloadTimeoutSeconds { get; set; } = 5400;

    public abstract ComponentType PaComponentType { get; }

    public abstract void AddOrUpdateSettings(string apiId, string apiInstanceId, SettingsNG settings);

    public SemaphoreSlim ClusterRoleChangeSemaphore { get; } = new(1, 1);
    /// <summary>
    /// These are shared across threads, so access goes through the concurrent collections and the
    /// one-slot semaphore rather than plain locks.
    /// </summary>
    public ConcurrentDictionary<string, object> AssignedDevices { get; } = new();

    /// <summary>
    ///     In modern DRATAVO Migrate, ActivateCertificate requests are never sent unless
    ///     the PA has sent all certificate data to the server.
    ///     This will cause other messages to be queued up (as per the original Internal Messaging)
    ///     Issues - The MsGracePeriod logic is challenging. Sometimes tasks are distributed
    ///     just before ActiveCertificate can make the switch. Then the PA has
    ///     already signed a message with the old certificate, so the PA has
    ///     to re-sign the message with the new certificate in the grace period
    ///     We don't want to do re-signing
    /// </summary>
    public ConcurrentDictionary<string, CertificateActivationDto> ActivateCertificateQueue = new();

    /// <summary>
    /// This acts as a flag so only one certificate activation runs at a time.
    /// </summary>
    public InterlockedToggle IsCertificateActivationInProgress = new();

    public ConcurrentDictionary<string, BaseApiDefinitions> ApiDefinitionsDictionary { get; } = new();

    /// <summary>
    /// Settings are keyed by the pair of api id and api instance id. Lookups below reject a blank
    /// part of the key instead of querying with it.
    /// </summary>
    public ConcurrentDictionary<(string, string), SettingsNG> ApiSettingsDictionary { get; } = new();
    /// <summary>
    /// Sizes are in bytes: 1 GiB, 10 MiB and 800 MiB.
    /// </summary>
    public FileStoreModule FileStoreModule { get; set; } = new(1024 * 1024 * 1024L, 10 * 1024 * 1024L, 800 * 1024 * 1024L, 120, 100);

    public RateLimitingModule RateLimitingModule { get; set; } = new();

    public LazyProperty<BufferedStatusMessageModule> BufferedStatusMsgModule { get; set; } = new(() => new BufferedStatusMessageModule());

    public override string ParserObjectName => "StateObject";

    public virtual void GetInitialConnectionParameters(ProtocolAdapterInfoMessage protocolAdapterInfoMessage)
    {
        // The double Value unwraps a lazily computed, wrapped runtime identifier.
        protocolAdapterInfoMessage.RuntimeIdentifier = RuntimeIdentifier.CurrentRuntimeNormalized.Value.Value;
        protocolAdapterInfoMessage.PaPurpose = PaPurpose.ToString();

        if (!string.IsNullOrEmpty(OneTimeInitSettings?.OverridePaName))
        {
            protocolAdapterInfoMessage.OverridePaName = OneTimeInitSettings?.OverridePaName;
        }
    }

    public virtual void AddCertificateData(CertificateData certificateData)
    {
        // Holds at most one entry per pair of certificate type and connected component. A newer
        // entry replaces the old one, which makes re-adding idempotent. The list is not
        // synchronized.
        var existingItem = CertificateDataList.FirstOrDefault(x => x.CertificateType == certificateData.CertificateType && x.ComponentConnectedTo == certificateData.ComponentConnectedTo);
        if (existingItem != null)
        {
            CertificateDataList.Remove(existingItem);
        }

        CertificateDataList.Add(certificateData);
    }

    /// <summary>
    /// This returns the live list, not a copy, so callers' changes affect this state.
    /// </summary>
    public virtual List<CertificateData> GetCertificateList() => CertificateDataList;

    public void AddOrUpdateApiDefinitions(string apiId, BaseApiDefinitions apiDefinitions)
    {
        ApiDefinitionsDictionary[apiId] = apiDefinitions;
    }

    /// <summary>
    /// This CLUSTER identity is only relevant for devices and messages that 
    /// approach the PA when in cluster mode.
    /// This id must always be used when checking what PA should handle
    /// Devices/behaviour/transactions
    /// Since the server cannot know which node a device will end up at
    /// and because this id is consistent across different nodes within the cluster
    ///  but not consistent across clusters or when not in a cluster
    /// In PA v10 this will likely get replaced with coordinator role configuration sent from the server when the PA first connects
    /// </summary>
    public string ComponentId { get; set; }

    public string ActiveComponentId
    {
        get
        {
            // In a cluster every node reports the shared cluster id, so device and transaction
            // ownership stays the same whichever node is reached.
            if (IsPartOfCluster)
            {
                return ClusterSettings.ClusterPaComponentId;
            }

            return ComponentId;
        }
    }

    /// <summary>
    /// IP Address which this PA has registered with the Device Proxy
    /// </summary>
    public string IpAddress { get; set; }
    public string TenantId { get; set; }
    public HostIpInfo HostIpInfo { get; set; }

    public bool IsRunningInValidationMode { get; set; }

    public BaseClusterSettingsNG ClusterSettings { get; set; }
    public bool IsPartOfCluster => ClusterSettings != null;
    public TelemetrySettings TelemetrySettings { get; set; }

    public ExponentialBackoff DelayedReconnectToTransactionEngine { get; set; }
    public IFeatureManagerSnapshot FeatureManagerSnapshot { get; set; }
    public bool DirectPrintFeatureEnabled { get; set; }

    public ProtocolAdapterPurpose PaPurpose { get; set; }

    [JsonIgnore] public OneTimeInitSettings OneTimeInitSettings { get; set; }

    public TimeSpan CalculateTransactionTransportTimeout(long? unixTransactionExpiryTime)
    {
        if (unixTransactionExpiryTime != null)
        {
            // The remaining time is the expiry minus now minus the buffer. For example, an expiry
            // 100000 ms away with a 10000 ms buffer gives 90000 ms. Anything below the 60000 ms
            // minimum, including an already passed expiry, is raised to that minimum.
            var timeInMs = unixTransactionExpiryTime.Value - DateTimeOffset.Now.ToUnixTimeMilliseconds() - TransactionResponseBufferTimeInMs;
            return TimeSpan.FromMilliseconds(Math.Max(MinimumTransportTimeoutInMs, timeInMs));
        }

        return TimeSpan.FromMilliseconds(MinimumTransportTimeoutInMs);
    }

    public IEnumerable<TApiDefinitions> GetAllApiDefinitions<TApiDefinitions>() where TApiDefinitions : BaseApiDefinitions
    {
        // The cast is unchecked by filtering, so a stored definition of a different type throws
        // InvalidCastException when enumerated.
        return ApiDefinitionsDictionary.Values.Select(x => (TApiDefinitions)x);
    }

    public TApiDefinitions GetApiDefinitions<TApiDefinitions>(string apiId) where TApiDefinitions : BaseApiDefinitions
    {
        // Null when the API has no loaded definitions or they are of another type.
        return !string.IsNullOrEmpty(apiId) && ApiDefinitionsDictionary.TryGetValue(apiId, out var apiDefinitions) ? apiDefinitions as TApiDefinitions : null;
    }

    public SettingsNG GetSettings(string apiId, string apiInstanceId)
    {
        if (!string.IsNullOrWhiteSpace(apiId) && !string.IsNullOrWhiteSpace(apiInstanceId) && ApiSettingsDictionary.TryGetValue((apiId, apiInstanceId), out var settings))
        {
            return settings;
        }

        return null;
    }

    public bool TryRemoveApiSettings(string apiId, string apiInstanceId, out SettingsNG removedSettings)
    {
        removedSettings = null;
        if (string.IsNullOrWhiteSpace(apiId) || string.IsNullOrWhiteSpace(apiInstanceId))
        {
            return false;
        }

        return ApiSettingsDictionary.TryRemove((apiId, apiInstanceId), out removedSettings);
    }

    public override object GetObjectValue(string key)
    {
        switch (key)
        {
            case null: return null;

            case nameof(ComponentId): return ComponentId;

            case nameof(ActiveComponentId): return ActiveComponentId;

            case nameof(IpAddress): return IpAddress;

            default: return base.GetObjectValue(key);
        }
    }

    public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
    {
        switch (key)
        {
            // Identity fields are read-only through this path. Setting them or a null key reports
            // failure instead of falling through to the base class.
            case null:
            case nameof(ComponentId):
            case nameof(ActiveComponentId):
            case nameof(IpAddress):
                return false;

            default: return base.TrySetValue(key, value, canAddNewItem);
        }
    }
}
