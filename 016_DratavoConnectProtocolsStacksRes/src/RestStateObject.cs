/*
 * Holds the process-wide state of the REST protocol adapter in one object reached through
 * Instance, since the constructor is private. It extends the base state object with REST settings,
 * tuning values, discovery data and the webhook receiver's address, token and handler. It also
 * keeps a certificate list with at most one entry per certificate type and component. Properties
 * marked JsonIgnore stay out of the JSON form, while the discovery block is written under
 * camelCase names. UpdateConnectCaCertPublicPem derives the Base64 PEM and hash that other code
 * reads through two read-only properties.
 */
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Serialization;
using CommCommon;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator;
using Dratavo.PrintServer.Common.LanguageConverter;
using ComponentType = Dratavo.Connect.Common.ComponentType;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.Connect.Protocols.Stacks.Rest;
#nullable enable

public class RestStateObject : BaseStateObject<RestAPI, RestSettings, RestClusterSettings>, IRestStateObject
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Created once when the class is first used; every caller shares this object and its mutable
    /// settings.
    /// </summary>
    public static RestStateObject Instance { get; } = new RestStateObject();
    public CertificateInMemoryStorage WhrCertificateStorage { get; } = new CertificateInMemoryStorage();
    /// <summary>
    /// Explicit interface member that forwards to GetAllSettingsForApi as resolved on this class,
    /// so callers holding IRestStateObject reach the same settings.
    /// </summary>
    List<RestSettings> IRestStateObject.GetAllSettingsForApi(string apiId) => GetAllSettingsForApi(apiId);
    /// <summary>
    /// Filled through AddCertificateData and handed out as-is by GetCertificateList.
    /// </summary>
    private List<CertificateData> restCertificateDataList = new List<CertificateData>();

    [JsonIgnore]
    public int RefreshTokenWindow { get; set; } = 60;

    [JsonIgnore]
    public int? NumberOfConcurrentConnections { get; set; } = 1000;

    [JsonIgnore]
    public int HttpClientTimeoutSeconds { get; set; } = 120; // Defaults to 2 minutes

    [JsonIgnore]
    public FileDownloadFromDeviceSettings FileDownloadFromDeviceSettings { get; set; } = FileDownloadFromDeviceSettings.Default;

    /// <summary>
    /// Unlike most settings here, this one and PicPeriodicJobSettings have no JsonIgnore, so they
    /// appear in serialized output.
    /// </summary>
    public NewDeviceSettings NewDeviceSettings { get; set; } = NewDeviceSettings.Default;

    public PicPeriodicJobSettings PicPeriodicJobSettings { get; set; } = PicPeriodicJobSettings.Default;

    [JsonIgnore]
    public int SearchHikvisionTimeoutSeconds { get; set; } = 5; // Default value
    
    [JsonIgnore]
    public FirmwareUpdateSettings FirmwareUpdateSettings { get; set; } = FirmwareUpdateSettings.Default;

    [JsonIgnore]
    public TcpConnectionSettings TcpConnectionSettings { get; set; } = TcpConnectionSettings.Default;
    private RestStateObject()
    { }

    public override void GetInitialConnectionParameters(ProtocolAdapterInfoMessage protocolAdapterInfoMessage)
    {
        // Base fills the shared parameters first; the webhook receiver address is added afterwards
        // and is null until WhrAddress is set.
        base.GetInitialConnectionParameters(protocolAdapterInfoMessage);
        protocolAdapterInfoMessage.WebhookReceiverAddress = WhrAddress;
    }

    public override ComponentType PaComponentType => ComponentType.RestPA;


    #region Discovery

    [JsonPropertyName("manufacturer")]
    public string? Manufacturer { get; set; }

    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("version")]
    public string? Version { get; set; }

    [JsonPropertyName("uptime")]
    public double Uptime { get; set; }

    [JsonPropertyName("startupTime")]
    public DateTimeOffset StartupTime { get; set; }

    [JsonPropertyName("whrAddress")]
    public string? WhrAddress { get; set; }

    [JsonIgnore]
    public string? ConnectCaCertPublicPem { get; private set; }

    [JsonIgnore]
    public string? ConnectCaCertPublicPemHashSha256 { get; private set; }


    #endregion

    [JsonIgnore]
    public string? WebhookReceiverAccessToken { get; set; }
    public WebhookReceiverHandler? WhrHandler { get; set; }

    [JsonIgnore]
    public bool UsePinvokeForArp { get; set; }
    [JsonIgnore]
    public RestBulkActionSettings? BulkActionSettings { get; set; }
    [JsonIgnore] public NewDeviceHelper? NewDeviceHelper { get; set; }
    [JsonIgnore] public NewDeviceNotifier? NewDeviceNotifier { get; set; }
    [JsonIgnore] public ILanguageConverterService? LanguageConverterService  { get; set; }

    public bool IsInitialized(string apiId, string apiInstanceId)
    {
        // A null or empty id on either side returns false without a lookup; otherwise the
        // dictionary is checked for the (apiId, apiInstanceId) pair, so ("a", "") gives false.
        if (string.IsNullOrEmpty(apiInstanceId) || string.IsNullOrEmpty(apiId))
        {
            return false;
        }

        return ApiSettingsDictionary.ContainsKey((apiId, apiInstanceId));
    }

    /// <summary>
    /// Adds certificate data, replacing an existing entry with the same certificate type and connected component.
    /// </summary>
    public void AddCertificateData(CertificateData certificateData)
    {
        // Only the first match is removed, so the list holds one entry per type and component as
        // long as entries arrive through this method alone.
        var existingPairError = restCertificateDataList.FirstOrDefault(x =>
            x.CertificateType == certificateData.CertificateType &&
            x.ComponentConnectedTo == certificateData.ComponentConnectedTo);

        if (existingPairError != null)
        {
            restCertificateDataList.Remove(existingPairError);
        }

        restCertificateDataList.Add(certificateData);
    }

    public List<CertificateData> GetCertificateList()
    {
        // Returns the stored list itself, so changes made through it or by later
        // AddCertificateData calls show up for every holder.
        return restCertificateDataList;
    }

    public void UpdateConnectCaCertPublicPem(X509Certificate2 caCert)
    {
        try
        {
            // The exported PEM text is encoded as UTF-8 and hashed with SHA-256; both bytes and
            // hash are stored as Base64, so ConnectCaCertPublicPem holds Base64 of the PEM text,
            // not the PEM itself.
            var (exportedCertPem, _) = PemHelper.ExportCert(caCert, false);
            var exportedCert = Encoding.UTF8.GetBytes(exportedCertPem);
            var exportedCertSha256 = SHA256.HashData(exportedCert);

            ConnectCaCertPublicPem = Convert.ToBase64String(exportedCert);
            ConnectCaCertPublicPemHashSha256 = Convert.ToBase64String(exportedCertSha256);
        }
        catch (Exception e)
        {
            // Both properties are assigned only after export and hashing succeed, so a failure
            // there leaves the earlier values in place.
            Log.Error("Failed to update Connect root certificate public data", e);
        }
    }
}
