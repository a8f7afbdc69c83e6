/*
 * Stores each settings object as a JSON row keyed by name, encrypting secret fields before saving
 * and decrypting them after loading. Writes go through UpdateSetting, which serializes the new
 * object over an existing row, saves, and audits the change when the JSON differs. Reads go
 * through FindSettingByName or GetAllSettings, and both funnel into DeserializeObject. That method
 * turns decryption and JSON failures into SettingRetrievalError values instead of throwing, so one
 * bad row yields a null config rather than failing the whole read. The generic EncryptPassword and
 * DecryptPassword switches mirror each other field by field.
 */
using System.Reflection;
using System.Text.Json;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
///     Error wrapper for pairing error with setting name
/// </summary>
/// <param name="name">The name of the setting</param>
/// <param name="errorCode">The error code</param>
/// <param name="parameter">Parameter passed to ErrorCode Exception</param>
public class SettingRetrievalError(string name, ErrorCode errorCode, string? parameter = null)
{
    /// <summary>
    /// Row name of the failing setting; for a missing row this is the name that was looked up.
    /// </summary>
    public string? Name { get; } = name;
    /// <summary>
    /// Set only for decryption failures, where it carries the exception's parameter naming the
    /// config and field, e.g. "EmailServerConfig.Password"; null for missing rows and invalid JSON.
    /// </summary>
    public string? Parameter { get; } = parameter;
    public ErrorCode ErrorCode { get; } = errorCode;
}

/// <summary>
///     Provides all database operation for <see cref="DataStructures.Settings.Setting"/>
/// </summary>
public class SettingsDatabaseService : ISettingsDatabaseService
{
    /// <summary>
    /// The Serilog context is this class, taken from the static initializer's declaring type.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    ///     Construct new instance of <see cref="SettingsDatabaseService"/>
    /// </summary>
    /// <param name="encryptionService"></param>
    /// <param name="auditLoggingService"></param>
    public SettingsDatabaseService(IEncryptionService encryptionService, IAuditLoggingService auditLoggingService)
    {
        EncryptionService = encryptionService;
        AuditLoggingService = auditLoggingService;
    }

    /// <summary>
    /// Used by the string overloads of EncryptPassword and DecryptPassword for every secret field.
    /// </summary>
    private IEncryptionService EncryptionService { get; }

    private IAuditLoggingService AuditLoggingService { get; }

    /// <summary>
    ///     Returns first settings that has name <paramref name="name"/>
    /// </summary>
    public T? FindSettingByName<T>(ApplicationDbContext context, string name) where T : class
    {
        // The row is matched by exact name; when no row exists, or its JSON or decryption fails,
        // the result is null and the error detail is discarded.
        var configSetting = context.Settings.FirstOrDefault(setting => setting.Name == name);
        var result = configSetting is not null
            ? DeserializeObject<T>(configSetting, out _)
            : null;
        return result;
    }

    /// <summary>
    ///  Updates a setting with name <paramref name="name"/>
    /// </summary>
    public void UpdateSetting<T>(ApplicationDbContext context, T t, string name, bool logAudit = true)
    {
        // Unlike reads, writes require the row to exist already; this method never inserts a
        // setting.
        var configSetting = context.Settings.FirstOrDefault(setting => setting.Name == name);

        if (configSetting == null)
        {
            throw new FailedOperationException(ErrorCode.FailedToRetrieveSetting, $"Failed to retrieve setting '{name}'");
        }

        // Captured before serialization so the audit entry can include the previous JSON and the
        // comparison below has the old value.
        var existingSettingJson = configSetting.Json;

        // Encrypts secret fields on the caller's object in place before serializing, so the stored
        // JSON holds ciphertext and the caller's object keeps the encrypted values afterwards,
        // including the one passed to the audit log.
        EncryptPassword(t);
        configSetting.Json = JsonSerializer.Serialize(t);
        context.SaveChanges();

        // The audit is skipped when the caller opts out or when the newly serialized JSON is
        // character-for-character equal to the old one.
        if (logAudit && !string.Equals(existingSettingJson, configSetting.Json, StringComparison.Ordinal))
        {
            AuditLoggingService.GlobalSettingsUpdated(name, t, existingSettingJson);
        }
    }

    /// <summary>
    ///   Get all setting stored in Settings
    /// </summary>
    public SettingsConfig GetAllSettings(ApplicationDbContext context, IList<SettingRetrievalError>? errors = null)
    {
        var settings = new SettingsConfig();
        // All rows are loaded in one query and the local function below searches this in-memory
        // list, so the many lookups cost no further database trips.
        var configSetting = context.Settings.ToList();

        // A missing row and a failed deserialization both add an entry to errors when a list was
        // supplied and return null, so the matching SettingsConfig property stays null and the
        // remaining settings still load.
        T? Get<T>(string settingName) where T : class
        {
            var setting = configSetting.FirstOrDefault(x => x.Name == settingName);

            if (setting == null)
            {
                errors?.Add(new SettingRetrievalError(settingName, ErrorCode.FailedToRetrieveSetting));
                return null;
            }

            var result = DeserializeObject<T>(setting, out var error);

            if (error != null)
            {
                errors?.Add(error);
            }

            return result;
        }

        // The string keys are the stored row names and must match exactly; a few differ from their
        // type names, e.g. LicenseNotificationConfigName.
        settings.MobiControlConfig = Get<MobiControlConfig>("MobiControlConfig");
        settings.LicenseNotificationConfig = Get<LicenseNotificationConfig>("LicenseNotificationConfigName");
        settings.DatabaseTruncationConfig = Get<DatabaseTruncationConfig>("DatabaseTruncationConfig");
        settings.EmailServiceConfig = Get<EmailServerConfig>("EmailServerConfig");
        settings.SnapConfig = Get<SnapConfig>("SnapConfig");
        settings.SmsConfig = Get<SMSConfig>("SMSConfig");
        settings.RegistryServiceConfig = Get<RegistryServiceConfig>("RegistryServiceConfigName");
        settings.MeasurementSystemConfig = Get<MeasurementSystemConfig>("MeasurementSystemConfig");
        settings.TransactionTimeoutConfig = Get<TransactionTimeoutConfig>("TransactionTimeoutConfig");
        settings.ConnectionPingIntervalConfig = Get<ConnectionPingIntervalConfig>("ConnectionPingIntervalConfig");
        settings.PasswordSecurityConfig = Get<PasswordSecurityConfig>("PasswordSecurityConfig");
        settings.GlobalProxyConfig = Get<GlobalProxyConfig>("GlobalProxyConfig");
        settings.GoogleCloudPubSubConfig = Get<GoogleCloudPubSubConfig>("GoogleCloudPubSubConfig");
        settings.XsightConfig = Get<XsightConfig>("XsightConfig");
        settings.DefaultRoleConfig = Get<DefaultRoleConfig>("DefaultRoleConfig");
        settings.DeviceLogsConfig = Get<DeviceLogsConfig>("DeviceLogsConfig");
        settings.SlackConfig = Get<SlackConfig>("SlackConfig");
        settings.AuditLogConfig = Get<AuditLogConfig>("AuditLogConfig");
        settings.AccessControlPolicyConfig = Get<AccessControlPolicyConfig>("AccessControlPolicyConfig");
        settings.PrintServerConfig = Get<PrintServerConfig>("PrintServerConfig");
        settings.PasswordHashingConfig = Get<PasswordHashingConfig>("PasswordHashingConfig");
        settings.ExternalPermissionCacheLifetimeConfig = Get<ExternalPermissionCacheLifetimeConfig>("ExternalPermissionCacheLifetimeConfig");
        return settings;
    }

    /// <summary>
    /// Shared by both read paths; it returns the object with secret fields already decrypted, or
    /// null with error set. A stored JSON value of null yields null with no error, because the
    /// decrypt switch matches no case for null.
    /// </summary>
    private T? DeserializeObject<T>(Setting configJson, out SettingRetrievalError? error) where T : class
    {
        try
        {
            // Set first so every successful return leaves error null; each catch overwrites it.
            error = null;
            var result = JsonSerializer.Deserialize<T>(configJson.Json);
            DecryptPassword(result);
            return result;
        }
        // Occurs if the user has a mismatched encryption key
        catch (FailedOperationException e)
        {
            // Decryption failures reach here from the string DecryptPassword, whose exception
            // parameter names the config and field.
            error = new SettingRetrievalError(configJson.Name, ErrorCode.SettingsDecryptionError, e.Parameter);
            return null;
        }
        catch (Exception e)
        {
            // Any other exception, such as a JSON parse failure, is logged with the raw setting
            // and reported as invalid JSON.
            Log.Error(e, "Failed to deserialize config json '{ConfigJson}' to type '{Name}'", configJson, typeof(T).Name);
            error = new SettingRetrievalError(configJson.Name, ErrorCode.SettingsInvalidJson);
            return null;
        }
    }

    /// <summary>
    /// Types not listed here are stored unchanged. Blank fields are skipped, so the string
    /// overload's blank check never throws from these calls; for a type whose only case has a when
    /// guard, a blank field simply matches no case.
    /// </summary>
    private void EncryptPassword<T>(T setting)
    {
        switch (setting)
        {
            case EmailServerConfig settings:
            {
                if (!string.IsNullOrWhiteSpace(settings.Password))
                {
                    settings.Password = EncryptPassword(settings.Password, nameof(EmailServerConfig), nameof(EmailServerConfig.Password));
                }

                if (!string.IsNullOrWhiteSpace(settings.ClientSecret))
                {
                    settings.ClientSecret = EncryptPassword(settings.ClientSecret, nameof(EmailServerConfig), nameof(EmailServerConfig.ClientSecret));
                }

                if (!string.IsNullOrWhiteSpace(settings.RefreshToken))
                {
                    settings.RefreshToken = EncryptPassword(settings.RefreshToken, nameof(EmailServerConfig), nameof(EmailServerConfig.RefreshToken));
                }

                break;
            }
            case GoogleCloudPubSubConfig settings when !string.IsNullOrWhiteSpace(settings.ServiceAccountKeyJson):
            {
                settings.ServiceAccountKeyJson = EncryptPassword(settings.ServiceAccountKeyJson, nameof(GoogleCloudPubSubConfig), nameof(GoogleCloudPubSubConfig.ServiceAccountKeyJson));
                break;
            }
            case XsightConfig settings when !string.IsNullOrWhiteSpace(settings.Password):
            {
                settings.Password = EncryptPassword(settings.Password, nameof(XsightConfig), nameof(XsightConfig.Password));
                break;
            }
            // Both fields are checked separately, so either may be blank while the other is still
            // encrypted.
            case RegistryServiceConfig settings:
            {
                if (!string.IsNullOrWhiteSpace(settings.Password))
                {
                    settings.Password = EncryptPassword(settings.Password, nameof(RegistryServiceConfig), nameof(RegistryServiceConfig.Password));
                }

                if (!string.IsNullOrWhiteSpace(settings.ClientSecret))
                {
                    settings.ClientSecret = EncryptPassword(settings.ClientSecret, nameof(RegistryServiceConfig), nameof(RegistryServiceConfig.ClientSecret));
                }

                break;
            }
            case GlobalProxyConfig settings when !string.IsNullOrWhiteSpace(settings.Password):
                settings.Password = EncryptPassword(settings.Password, nameof(GlobalProxyConfig), nameof(GlobalProxyConfig.Password));
                break;
        }
    }

    /// <summary>
    /// Mirrors EncryptPassword&lt;T&gt; field by field; a field encrypted there but not decrypted
    /// here would reach callers as ciphertext.
    /// </summary>
    private void DecryptPassword<T>(T setting)
    {
        switch (setting)
        {
            case EmailServerConfig settings:
            {
                if (!string.IsNullOrWhiteSpace(settings.Password))
                {
                    settings.Password = DecryptPassword(settings.Password, nameof(EmailServerConfig), nameof(EmailServerConfig.Password));
                }

                if (!string.IsNullOrWhiteSpace(settings.ClientSecret))
                {
                    settings.ClientSecret = DecryptPassword(settings.ClientSecret, nameof(EmailServerConfig), nameof(EmailServerConfig.ClientSecret));
                }

                if (!string.IsNullOrWhiteSpace(settings.RefreshToken))
                {
                    settings.RefreshToken = DecryptPassword(settings.RefreshToken, nameof(EmailServerConfig), nameof(EmailServerConfig.RefreshToken));
                }

                break;
            }
            case GoogleCloudPubSubConfig settings when !string.IsNullOrWhiteSpace(settings.ServiceAccountKeyJson):
            {
                settings.ServiceAccountKeyJson = DecryptPassword(settings.ServiceAccountKeyJson, nameof(GoogleCloudPubSubConfig), nameof(GoogleCloudPubSubConfig.ServiceAccountKeyJson));
                break;
            }
            case XsightConfig settings when !string.IsNullOrWhiteSpace(settings.Password):
            {
                settings.Password = DecryptPassword(settings.Password, nameof(XsightConfig), nameof(XsightConfig.Password));
                break;
            }
            case RegistryServiceConfig settings:
            {
                if (!string.IsNullOrWhiteSpace(settings.Password))
                {
                    settings.Password = DecryptPassword(settings.Password, nameof(RegistryServiceConfig), nameof(RegistryServiceConfig.Password));
                }

                // Unlike every other field, a decryption failure here returns the stored text
                // unchanged instead of throwing, so this setting never reports a decryption error
                // for this field.
                if (!string.IsNullOrWhiteSpace(settings.ClientSecret))
                {
                    // Shipped 2025.4 but did not encrypt the values, we will have to allow them to
                    // return the unencrypted value until they re-encrypt it by updating their config
                    settings.ClientSecret = DecryptPassword(settings.ClientSecret, nameof(RegistryServiceConfig), nameof(RegistryServiceConfig.ClientSecret), allowUnencrypted: true);
                }

                break;
            }
            case GlobalProxyConfig settings when !string.IsNullOrWhiteSpace(settings.Password):
                settings.Password = DecryptPassword(settings.Password, nameof(GlobalProxyConfig), nameof(GlobalProxyConfig.Password));
                break;
        }
    }

    /// <summary>
    /// Throws NoServicePasswordOnModification for blank input; the callers above check for blank
    /// first, so this is a guard rather than the normal path.
    /// </summary>
    private string EncryptPassword(string plaintext, string configName, string fieldName)
    {
        Log.Debug("Encrypting field '{FieldName}' for config {ConfigName}", fieldName, configName);

        if (string.IsNullOrWhiteSpace(plaintext))
        {
            Log.Error("Unable to encrypt field '{FieldName}' for config {ConfigName}", fieldName, configName);
            throw new FailedOperationException(ErrorCode.NoServicePasswordOnModification);
        }

        var encrypted = EncryptionService.Encrypt(plaintext);
        Log.Information("Successfully encrypted field '{FieldName}' for config {ConfigName}", fieldName, configName);
        return encrypted;
    }

    /// <summary>
    /// Returns the decrypted text on success. On failure it returns the input unchanged when
    /// allowUnencrypted is set, and otherwise throws a FailedOperationException whose parameter is
    /// "configName.fieldName", which DeserializeObject turns into a SettingsDecryptionError.
    /// </summary>
    private string? DecryptPassword(string password, string configName, string fieldName, bool allowUnencrypted = false)
    {
        Log.Debug("Decrypting field '{FieldName}' for config {ConfigName}", fieldName, configName);

        if (!EncryptionService.TryDecrypt(password, out var decrypted))
        {
            if (allowUnencrypted)
            {
                Log.Warning("Failed to decrypt field '{FieldName}' for config {ConfigName}. Returning as-is.", fieldName, configName);
                return password;
            }

            Log.Error("Failed to decrypt field '{FieldName}' for config {ConfigName}", fieldName, configName);
            throw new FailedOperationException(ErrorCode.FailedToRetrieveSetting, "Failed to decrypt setting", paramater: $"{configName}.{fieldName}");
        }

        Log.Information("Successfully decrypted field '{FieldName}' for config {ConfigName}", fieldName, configName);
        return decrypted;
    }
}
