/*
 * Holds the REST adapter's shared runtime state as a single process-wide instance reached through
 * Instance. That state covers tunable limits and timeouts, device-reporting fields, the webhook
 * receiver address and handler, and certificate data. Other code reads values such as
 * UsePinvokeForArp and the search timeout from it. The base state object holds per-API settings
 * keyed by (apiId, apiInstanceId), and certificate entries are kept one per certificate type and
 * connected component.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using CommCommon;
using System.Linq;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

/// <summary>
///     Manages the commonly used objects of the program.
/// </summary>
public class RestStateObject : BaseStateObject<RestAPI, RestSettings, RestClusterSettings>, IRestStateObject, IStateObject
{
    /// <summary>
    /// AddCertificateData keeps one entry here per (CertificateType, ComponentConnectedTo) pair.
    /// </summary>
    private List<CertificateData> restCertificateDataList = new();
    public CertificateInMemoryStorage WhrCertificateStorage { get; } = new CertificateInMemoryStorage();

    [JsonIgnore] public int RefreshTokenWindow { get; set; } = 60;

    [JsonIgnore] public int? NumberOfConcurrentConnections { get; set; } = 1000;

    [JsonIgnore] public int HttpClientTimeoutSeconds { get; set; } = 120;

    [JsonIgnore]
    public FileDownloadFromDeviceSettings FileDownloadFromDeviceSettings { get; set; } =
        FileDownloadFromDeviceSettings.Default;

    public NewDeviceSettings NewDeviceSettings { get; set; } = NewDeviceSettings.Default;

    public PicPeriodicJobSettings PicPeriodicJobSettings { get; set; } = PicPeriodicJobSettings.Default;

    /// <summary>
    /// Defaults to 5 seconds; OnApiSearch passes it as the discovery timeout for one fixed ApiId.
    /// </summary>
    [JsonIgnore] public int SearchHikvisionTimeoutSeconds { get; set; } = 5;

    [JsonIgnore] public FirmwareUpdateSettings FirmwareUpdateSettings { get; set; } = FirmwareUpdateSettings.Default;

    /// <summary>
    /// The constructor is private so that the static Instance is the only object of this class.
    /// </summary>
    private RestStateObject()
    {
    }

    public override void GetInitialConnectionParameters(ProtocolAdapterInfoMessage protocolAdapterInfoMessage)
    {
        base.GetInitialConnectionParameters(protocolAdapterInfoMessage);
        // The base fills the common fields first, and then the webhook receiver address is copied
        // from WhrAddress.
        protocolAdapterInfoMessage.WebhookReceiverAddress = WhrAddress;
    }

    public override ComponentType PaComponentType => ComponentType.ProtocolAdapterRest;

    /// <summary>
    ///     A global static Log object.
    /// </summary>
    private static readonly ILogWrapper Log =
        GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    ///     Singleton instance of a REST program.
    /// </summary>
    public static RestStateObject Instance { get; } = new();

    #region UI related functions

    /// <summary>
    ///     Gets or sets the hardware manufacturer for the device.
    /// </summary>
    [JsonPropertyName("manufacturer")]
    public string Manufacturer { get; set; }

    /// <summary>
    ///     Gets or sets the hardware model for the device.
    /// </summary>
    [JsonPropertyName("type")]
    public string Type { get; set; }
    /// <summary>
    ///     Gets or sets the OS version for the device
    /// </summary>
    
    [JsonPropertyName("version")]
    public string Version { get; set; }

    /// <summary>
    ///     Gets the uptime.
    /// </summary>
    [JsonPropertyName("uptime")]
    public double Uptime { get; set; }

    /// <summary>
    ///     Gets the startup time.
    /// </summary>

    [JsonPropertyName("startupTime")]
    public DateTimeOffset StartupTime { get; set; }

    /// <summary>
    ///     Gets the WHR address.
    /// </summary>

    [JsonPropertyName("whrAddress")]
    public string WhrAddress { get; set; }

    /// <summary>
    /// Holds the Base64 of the UTF-8 PEM text of the CA certificate; only
    /// UpdateConnectCaCertPublicPem sets it.
    /// </summary>
    [JsonIgnore] public string ConnectCaCertPublicPem { get; private set; }

    /// <summary>
    /// Holds the Base64 of the SHA-256 hash over those same PEM bytes, so it matches the decoded
    /// content of ConnectCaCertPublicPem.
    /// </summary>
    [JsonIgnore] public string ConnectCaCertPublicPemHashSha256 { get; private set; }

    [JsonIgnore] public string WebhookReceiverAccessToken { get; set; }

    public WebhookReceiverHandler WhrHandler { get; set; }

    /// <summary>
    /// Passed to Locator.LocateNamedDevices when an API search uses Macs or Tags.
    /// </summary>
    [JsonIgnore] public bool UsePinvokeForArp { get; set; }

    [JsonIgnore] public RestBulkActionSettings BulkActionSettings { get; set; }

    #endregion

    public bool IsInitialized(string apiId, string apiInstanceId)
    {
        // A null or empty id on either side returns false without touching the dictionary.
        if (string.IsNullOrEmpty(apiInstanceId) || string.IsNullOrEmpty(apiId))
        {
            return false;
        }

        // The lookup key is the tuple (apiId, apiInstanceId), so the same instance id under
        // another apiId is a different entry.
        return ApiSettingsDictionary.ContainsKey((apiId, apiInstanceId));
    }

    List<RestSettings> IRestStateObject.GetAllSettingsForApi(string apiId)
    {
        return base.GetAllSettingsForApi(apiId);
    }

    public void AddCertificateData(CertificateData certificateData)
    {
        // A certificate with the same type and connected component replaces the existing one, so
        // adding twice for the same pair leaves one entry, now at the end of the list.
        var existingCert = restCertificateDataList
            .FirstOrDefault(x => x.CertificateType == certificateData.CertificateType &&
                                x.ComponentConnectedTo == certificateData.ComponentConnectedTo);

        if (existingCert != null)
        {
            restCertificateDataList.Remove(existingCert);
        }

        restCertificateDataList.Add(certificateData);
    }

    public List<CertificateData> GetCertificateList()
    {
        // Returns the live list, not a copy, so changes made by the caller affect the stored data.
        return restCertificateDataList;
    }

    public void UpdateConnectCaCertPublicPem(System.Security.Cryptography.X509Certificates.X509Certificate2 caCert)
    {
        try
        {
            var pemCaCert = Dratavo.IoT.Common.Certificate.PemHelper.ExportCert(caCert).Item1;
            var caCertPemBytes = Encoding.UTF8.GetBytes(pemCaCert);
            var caCertPemHashSha256 = SHA256.HashData(caCertPemBytes);
            ConnectCaCertPublicPem = Convert.ToBase64String(caCertPemBytes);
            ConnectCaCertPublicPemHashSha256 = Convert.ToBase64String(caCertPemHashSha256);
        }
        catch (Exception e)
        {
            // An exception in the export or hashing is logged and leaves both properties
            // unchanged, since they are assigned only after those steps.
            Log.Error($"Failed to update Connect root certificate public data", e);
        }
    }
}
