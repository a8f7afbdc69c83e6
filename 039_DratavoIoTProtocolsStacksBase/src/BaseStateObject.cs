/*
 * Holds a protocol adapter's shared runtime state: identity and network data, cluster settings,
 * certificates, API definitions and per-instance settings, together with file-store, rate-limiting
 * and status-buffer modules. API definitions are keyed by apiId, and settings by the (apiId,
 * apiInstanceId) pair, in concurrent dictionaries. The generic subclass narrows these to concrete
 * definition, settings and cluster-settings types, and it stores only settings of its own type.
 * Through the parser-object key interface, ComponentId, ActiveComponentId and IpAddress can be
 * read but not written. The class also derives transport timeouts from transaction expiry times.
 */
using System.Collections.Concurrent;
using System.Text.Json.Serialization;
using CommCommon;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.RateLimiting;
using Dratavo.IoT.Protocols.Stacks.Base.Storage;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
  public abstract partial class BaseStateObject : BaseParserObject, IStateObject
  {
    public abstract ComponentType PaComponentType { get; }

    public abstract void AddOrUpdateSettings(string apiId, string apiInstanceId, SettingsNG settings);

    public override string ParserObjectName => "StateObject";

    public virtual void GetInitialConnectionParameters(ProtocolAdapterInfoMessage protocolAdapterInfoMessage)
    {
      // The message's existing name is replaced only when a non-empty override is configured.
      if (!string.IsNullOrEmpty(OneTimeInitSettings?.OverridePaName))
      {
        protocolAdapterInfoMessage.OverridePaName = OneTimeInitSettings?.OverridePaName;
      }
    }

    public virtual void AddCertificateData(CertificateData certificateData)
    {
      // An entry with the same CertificateType and ComponentConnectedTo is replaced, so adds made
      // through here keep one entry per pair.
      var existingCertificateData = CertificateDataList.FirstOrDefault(x =>
        x.CertificateType == certificateData.CertificateType &&
        x.ComponentConnectedTo == certificateData.ComponentConnectedTo);

      if (existingCertificateData is not null)
      {
        CertificateDataList.Remove(existingCertificateData);
      }

      CertificateDataList.Add(certificateData);
    }

    public virtual List<CertificateData> GetCertificateList()
    {
      // Returns the stored list itself, so changes made by callers alter this state.
      return CertificateDataList;
    }

    public string ComponentId { get; set; }

    /// <summary>
    /// A cluster member reports the cluster's id instead of its own ComponentId.
    /// </summary>
    public string ActiveComponentId
    {
      get
      {
        // When not in cluster mode, return the ComponentId
        // When in cluster mode, return the ClusterPaComponentId 
        return IsPartOfCluster is false ? ComponentId : ClusterSettings.ClusterPaComponentId;
      }
    }

    public string IpAddress { get; set; }

    public string TenantId { get; set; }

    public HostIpInfo HostIpInfo { get; set; }

    public bool IsRunningInValidationMode { get; set; }

    public BaseClusterSettingsNG ClusterSettings { get; set; }

    /// <summary>
    /// Cluster membership is derived only from ClusterSettings being non-null.
    /// </summary>
    public bool IsPartOfCluster => ClusterSettings is not null;

    public TelemetrySettings TelemetrySettings { get; set; }

    protected List<CertificateData> CertificateDataList { get; } = [];

    /// <summary>
    /// AutoReset is false, so each Start fires the timer once.
    /// </summary>
    public System.Timers.Timer MsCertificateActivationTimer { get; set; } = new() { AutoReset = false };

    /// <summary>
    /// The initial and maximum count are both 1, so only one holder passes at a time.
    /// </summary>
    public SemaphoreSlim ClusterRoleChangeSemaphore { get; } = new(1, 1);

    public ConcurrentDictionary<string, object> AssignedDevices { get; } = [];

    public FileStoreModule FileStoreModule { get; set; } = new(1024 * 1024 * 1024, 10 * 1024 * 1024, 800 * 1024 * 1024, 120, 100);

    public RateLimitingModule RateLimitingModule { get; set; } = new();

    public ExponentialBackoff DelayedReconnectToTransactionEngine { get; set; }

    public LazyProperty<BufferedStatusMessageModule> BufferedStatusMsgModule { get; set; } = new(() => new BufferedStatusMessageModule());

    public virtual int TransactionResponseBufferTimeInMs { get; set; } = 10 * 1000; // Default 10 seconds

    public int MinimumTransportTimeoutInMs { get; set; } = 60 * 1000; // Default 60 seconds

    public int MessageExpirationCleanupIntervalSeconds { get; set; } = 300;

    public int InstallerPackageDownloadTimeoutSeconds { get; set; } = 5400; // 90 mins

    [JsonIgnore]
    public OneTimeInitSettings OneTimeInitSettings { get; set; }

    /// <summary>
    /// Calculates the transport timeout based on the transaction expiry time
    /// </summary>
    /// <param name="unixTransactionExpiryTime">Expiry time of the transaction in Unix</param>
    /// <returns>
    /// The calculated transport timeout
    /// </returns>
    public TimeSpan CalculateTransactionTransportTimeout(long? unixTransactionExpiryTime)
    {
      // Example with the defaults: an expiry 100000 ms from now gives 100000 - 10000 = 90000 ms.
      // An expiry 30000 ms from now gives 20000 ms, which is raised to the 60000 ms minimum. A
      // null, zero or past expiry also ends at 60000 ms.
      unixTransactionExpiryTime ??= 0;

      if (unixTransactionExpiryTime.Value is > 0)
      {
        var transportTimeoutInMs = unixTransactionExpiryTime.Value - DateTimeOffset.Now.ToUnixTimeMilliseconds() - TransactionResponseBufferTimeInMs;
        return TimeSpan.FromMilliseconds(Math.Max(MinimumTransportTimeoutInMs, transportTimeoutInMs));
      }

      return TimeSpan.FromMilliseconds(MinimumTransportTimeoutInMs);
    }

    public IEnumerable<TApiDefinitions> GetAllApiDefinitions<TApiDefinitions>()
      where TApiDefinitions : BaseApiDefinitions
    {
      // Enumerates the live dictionary lazily. A stored definition that is not a TApiDefinitions
      // throws InvalidCastException during enumeration.
      return ApiDefinitionsDictionary.Values.Select(def => (TApiDefinitions)def);
    }

    public void AddOrUpdateApiDefinitions(string apiId, BaseApiDefinitions apiDefinitions)
    {
      ApiDefinitionsDictionary[apiId] = apiDefinitions;
    }

    public SettingsNG GetSettings(string apiId, string apiInstanceId)
    {
      // A blank id returns null without looking anything up.
      if (!string.IsNullOrWhiteSpace(apiId) && !string.IsNullOrWhiteSpace(apiInstanceId))
      {
        if (ApiSettingsDictionary.TryGetValue((apiId, apiInstanceId), out SettingsNG settings))
        {
          return settings;
        }
      }

      return null;
    }

    public bool TryRemoveApiSettings(string apiId, string apiInstanceId, out SettingsNG removedSettings)
    {
      // removedSettings stays null when an id is blank or the key is absent.
      removedSettings = null;
      return !string.IsNullOrWhiteSpace(apiId) &&
             !string.IsNullOrWhiteSpace(apiInstanceId) &&
             ApiSettingsDictionary.TryRemove((apiId, apiInstanceId), out removedSettings);
    }

    #region Resiliency Specific

    public ConcurrentDictionary<string, CertificateActivationDto> ActivateCertificateQueue = new();
    public InterlockedToggle IsCertificateActivationInProgress = new();

    #endregion

    public ConcurrentDictionary<string, BaseApiDefinitions> ApiDefinitionsDictionary { get; } = new();
    /// <summary>
    /// The key is the (apiId, apiInstanceId) tuple, so one API can hold settings for many
    /// instances.
    /// </summary>
    public ConcurrentDictionary<(string, string), SettingsNG> ApiSettingsDictionary { get; } = new();
    
    public override object GetObjectValue(string key)
    {
      // A null key yields null. The three identity keys are read directly, and every other key
      // goes to the base parser object.
      return key switch
      {
        null => null,
        nameof(ComponentId) => ComponentId,
        nameof(ActiveComponentId) => ActiveComponentId,
        nameof(IpAddress) => IpAddress,
        _ => base.GetObjectValue(key)
      };
    }

    public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
    {
      // These keys refuse writes by returning false, which keeps them read-only through the key
      // interface.
      return key switch
      {
        null => false,
        nameof(ComponentId) => false,
        nameof(ActiveComponentId) => false,
        nameof(IpAddress) => false,
        _ => base.TrySetValue(key, value, canAddNewItem)
      };
    }
  }

  public abstract class BaseStateObject<TApiDefinitions, TSettings, TClusterSettings> : BaseStateObject
    where TApiDefinitions : BaseApiDefinitions
    where TSettings : SettingsNG
    where TClusterSettings : BaseClusterSettingsNG
  {
    public TApiDefinitions GetApiDefinitions(string apiId)
    {
      return GetApiDefinitions<TApiDefinitions>(apiId);
    }

    public IEnumerable<TApiDefinitions> GetAllApiDefinitions()
    {
      return GetAllApiDefinitions<TApiDefinitions>();
    }

    public TSettings GetSettings(string apiId, string apiInstanceId)
    {
      // Returns null when stored settings exist but are not a TSettings.
      return base.GetSettings(apiId, apiInstanceId) as TSettings;
    }

    public List<TSettings> GetAllSettings()
    {
      // An entry that is not a TSettings becomes a null element in the list rather than being
      // skipped.
      return ApiSettingsDictionary
        .Select(kvp => kvp.Value as TSettings)
        .ToList();
    }

    public List<TSettings> GetAllSettingsForApi(string apiId)
    {
      return ApiSettingsDictionary
        .Where(kvp => kvp.Key.Item1 == apiId)
        .Select(kvp => kvp.Value as TSettings)
        .ToList();
    }

    public TSettings FindSettingsForApi(string apiId, Func<TSettings, bool> predicate)
    {
      // Dictionary order is not defined, so when several settings match, which one is returned is
      // arbitrary. Returns null when none match.
      return ApiSettingsDictionary
        .Where(kvp => kvp.Key.Item1 == apiId)
        .Select(kvp => kvp.Value as TSettings)
        .FirstOrDefault(predicate);
    }

    /// <summary>
    /// Returns null when the stored cluster settings are of another type, even though
    /// IsPartOfCluster is then true.
    /// </summary>
    public new TClusterSettings ClusterSettings => base.ClusterSettings as TClusterSettings;

    public override void AddOrUpdateSettings(string apiId, string apiInstanceId, SettingsNG settings)
    {
      // Blank ids or settings of the wrong type are ignored silently, with no error.
      if (string.IsNullOrWhiteSpace(apiId) || string.IsNullOrWhiteSpace(apiInstanceId) || settings is not TSettings typedSettings)
      {
        return;
      }

      ApiSettingsDictionary[(apiId, apiInstanceId)] = typedSettings;
    }
  }
}
