using System.Text.Json.Serialization;

using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

/// <summary>
/// Container for every settings view sent to the web interface; any member may be null if the
/// caller does not fill it.
/// </summary>
public class SettingsConfigView
{
    /// <summary>
    /// Parameterless only. A freshly built instance has every member null, and the caller sets the
    /// sections it sends.
    /// </summary>
    public SettingsConfigView()
    {
    }

    /// <summary>
    /// Every member carries both a Newtonsoft and a System.Text.Json name, so either serializer
    /// writes the same keys. The two must be kept equal when one changes.
    /// </summary>
    [JsonProperty("mobiControlConfigView")]
    [JsonPropertyName("mobiControlConfigView")]
    public MobiControlConfigView MobiControlConfigView { get; set; }

    [JsonProperty("databaseConfigView")]
    [JsonPropertyName("databaseConfigView")]
    public DatabaseConfigView DatabaseConfigView { get; set; }

    [JsonProperty("emailServerConfigView")]
    [JsonPropertyName("emailServerConfigView")]
    public EmailServerConfigView EmailServerConfigView { get; set; }

    [JsonProperty("databaseTruncationConfigView")]
    [JsonPropertyName("databaseTruncationConfigView")]
    public DatabaseTruncationConfigView DatabaseTruncationConfigView { get; set; }

    [JsonProperty("identitySettingsView")]
    [JsonPropertyName("identitySettingsView")]
    public IdentitySettingsView IdentitySettingsView { get; set; }

    /// <summary>
    /// The JSON name is lower camel case "samlSettingsView", not the property's upper-case
    /// spelling.
    /// </summary>
    [JsonProperty("samlSettingsView")]
    [JsonPropertyName("samlSettingsView")]
    public SAMLSettingsView SAMLSettingsView { get; set; }

    [JsonProperty("loggingConfigView")]
    [JsonPropertyName("loggingConfigView")]
    public LoggingConfigView LoggingConfigView { get; set; }

    [JsonProperty("registryServiceConfigView")]
    [JsonPropertyName("registryServiceConfigView")]
    public RegistryServiceConfigView RegistryServiceConfigView { get; set; }

    /// <summary>
    /// The JSON name "smsConfigView" is spelled differently from the type SMSConfigView.
    /// </summary>
    [JsonProperty("smsConfigView")]
    [JsonPropertyName("smsConfigView")]
    public SMSConfigView SmsConfigView { get; set; }

    [JsonProperty("snapConfigView")]
    [JsonPropertyName("snapConfigView")]
    public SnapConfigView SnapConfigView { get; set; }

    /// <summary>
    /// A section left null is still written as a null value by default, not omitted.
    /// </summary>
    [JsonProperty("transactionTimeoutConfigView")]
    [JsonPropertyName("transactionTimeoutConfigView")]
    public TransactionTimeoutConfigView TransactionTimeoutConfigView { get; set; }

    [JsonProperty("connectionPingIntervalConfigView")]
    [JsonPropertyName("connectionPingIntervalConfigView")]
    public ConnectionPingIntervalConfigView ConnectionPingIntervalConfigView { get; set; }

    [JsonProperty("measurementSystemConfigView")]
    [JsonPropertyName("measurementSystemConfigView")]
    public MeasurementSystemConfigView MeasurementSystemConfigView { get; set; }

    [JsonProperty("licenseNotificationConfigView")]
    [JsonPropertyName("licenseNotificationConfigView")]
    public LicenseNotificationConfigView LicenseNotificationConfigView { get; set; }

    [JsonProperty("passwordSecurityConfigView")]
    [JsonPropertyName("passwordSecurityConfigView")]
    public PasswordSecurityConfigView PasswordSecurityConfigView { get; set; }

    [JsonProperty("globalProxyConfigView")]
    [JsonPropertyName("globalProxyConfigView")]
    public GlobalProxyConfigView GlobalProxyConfigView { get; set; }

    [JsonProperty("syslogConfigView")]
    [JsonPropertyName("syslogConfigView")]
    public SyslogConfigView SyslogConfigView { get; set; }

    [JsonProperty("deviceLogsConfigView")]
    [JsonPropertyName("deviceLogsConfigView")]
    public DeviceLogsConfigView DeviceLogsConfigView { get; set; }

    [JsonProperty("xsightConfigView")]
    [JsonPropertyName("xsightConfigView")]
    public XsightConfigView XsightConfigView { get; set; }

    [JsonProperty("feLoginTimeoutConfigView")]
    [JsonPropertyName("feLoginTimeoutConfigView")]
    public FeLoginTimeoutConfigView FeLoginTimeoutConfigView { get; set; }

    [JsonProperty("slackConfigView")]
    [JsonPropertyName("slackConfigView")]
    public SlackConfigView SlackConfigView { get; set; }

    [JsonProperty("auditLogConfigView")]
    [JsonPropertyName("auditLogConfigView")]
    public AuditLogConfigView AuditLogConfigView { get; set; }

    /// <summary>
    /// The JSON name "accessControlPolicyView" differs from the property name; clients depend on
    /// it, so changing either breaks them.
    /// </summary>
    [JsonProperty("accessControlPolicyView")]
    [JsonPropertyName("accessControlPolicyView")]
    public AccessControlPolicyConfigView AccessControlPolicyConfigView { get; set; }

    /// <summary>
    /// The JSON names of these members are part of the web contract; renaming one breaks clients
    /// reading or posting it.
    /// </summary>
    [JsonProperty("externalPermissionCacheLifetimeConfigView")]
    [JsonPropertyName("externalPermissionCacheLifetimeConfigView")]
    public ExternalPermissionCacheLifetimeConfigView ExternalPermissionCacheLifetimeConfigView { get; set; }

    /// <summary>
    /// Added members need both attributes too, or the two serializers will disagree on the key.
    /// </summary>
    [JsonProperty("googleCloudPubSubConfigView")]
    [JsonPropertyName("googleCloudPubSubConfigView")]
    public GoogleCloudPubSubConfigView GoogleCloudPubSubConfigView { get; set; }

    /// <summary>
    /// The JSON key equals the property name in lower camel case, as for the other members.
    /// </summary>
    [JsonProperty("printServerConfigView")]
    [JsonPropertyName("printServerConfigView")]
    public PrintServerConfigView PrintServerConfigView { get; set; }
}
