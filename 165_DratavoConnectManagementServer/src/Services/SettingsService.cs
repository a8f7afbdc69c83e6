/*
 * Reads, validates and stores the management server's settings, and pushes accepted changes to the
 * components that act on them. Many setters follow one path: reject a null view, load the stored
 * entity by its settings name, throw EntityNotFoundException if it is missing, copy validated
 * fields onto it, then hand it to UpdateSetting. Some then notify a live component such as the
 * proxy, registry client, audit log processor, Pub/Sub client or consistency manager. Logging and
 * syslog settings go to the logging service through LogService instead of the settings store.
 * Blank secrets in a view fall back to the stored value, so a form can be resubmitted without
 * re-sending passwords.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Settings;
using static Dratavo.Connect.Common.Constants;
using Dratavo.Connect.Email;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus;
using Dratavo.Connect.ManagementServer.Services.GoogleCloud;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.Services.Registry;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Connect.TransactionEngine.Transactions;
using Dratavo.Utilities.Extensions;
using Dratavo.Connect.Common.Extensions;
using ErrorCode = Dratavo.Connect.ManagementServer.WebEntities.ErrorCode;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Each call brings its own ApplicationDbContext; the only mutable members are the license
/// notification cache and the health check service that Init sets.
/// </summary>
public class SettingsService : ISettingsService
{
    /// <summary>
    /// Serilog logger tagged with this class as its source context, used for local error and debug
    /// messages; it is separate from LogService, which reads and writes the logging service's
    /// configuration.
    /// </summary>
    private static readonly Serilog.ILogger Log =
        Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Receives every collaborator by injection and only stores them; nothing is called here, and
    /// the health check service is not among them because Init supplies it later.
    /// </summary>
    public SettingsService(IHistoricalStateDatabaseService historicalStateDatabaseService,
        ISettingsDatabaseService settingsDatabaseService,
        ILogService logService,
        ICertificateUtilities certificateUtilities,
        IRegistryServiceClient registryServiceClient,
        IIdentityService identityService,
        ISAMLService samlService,
        ILicenseDatabaseService licenseDatabaseService,
        IDevicesDatabaseService devicesDatabaseService,
        IGlobalProxyService globalProxyService,
        IConsistencyManager consistencyManager,
        IOAuthApiDatabaseService oAuthApiDatabaseService,
        ISecurityDatabaseService securityDatabaseService,
        ISlackService slackService,
        IBrowserNotificationService browserNotificationService,
        IAuditLogProcessorService auditLogProcessorService,
        IAuditLoggingService auditLoggingService,
        IXsightTicketService xSightTicketService, 
        IUserPasswordResetService userPasswordResetService,
        IGoogleCloudPubSubService googleCloudPubSubService)
    {
        HistoricalStateDatabaseService = historicalStateDatabaseService;
        SettingsDatabaseService = settingsDatabaseService;
        LogService = logService;
        CertificateUtilities = certificateUtilities;
        RegistryServiceClient = registryServiceClient;
        IdentityService = identityService;
        ISAMLService = samlService;
        LicenseDatabaseService = licenseDatabaseService;
        DevicesDatabaseService = devicesDatabaseService;
        GlobalProxyService = globalProxyService;
        ConsistencyManager = consistencyManager;
        OAuthApiDatabaseService = oAuthApiDatabaseService;
        SecurityDatabaseService = securityDatabaseService;
        SlackService = slackService;
        BrowserNotificationService = browserNotificationService;
        AuditLogProcessorService = auditLogProcessorService;
        AuditLoggingService = auditLoggingService;
        XSightTicketService = xSightTicketService;
        UserPasswordResetService = userPasswordResetService;
        GoogleCloudPubSubService = googleCloudPubSubService;
    }

    #region Constants
    
    /// <summary>
    /// Bounds in minutes for the front-end login timeout: 30 minutes up to 1440 minutes, which is
    /// 24 hours. The lower bound is only enforced while auto logout is enabled.
    /// </summary>
    private const int FeLoginTimeoutMinimum = 30;
    private const int FeLoginTimeoutMaximum = 1440;
    #endregion

    /// <summary>
    /// Last license notification config read from the store. GetLicenseNotificationConfig fills it,
    /// and SetLicenseNotificationConfig and UpdateLicenseNotificationConfig set it back to null
    /// before writing, so the next read reloads the stored value.
    /// </summary>
    private LicenseNotificationConfig LicenseNotificationConfigCache;
    private IHistoricalStateDatabaseService HistoricalStateDatabaseService { get; }
    private ILicenseDatabaseService LicenseDatabaseService { get; }
    private IDevicesDatabaseService DevicesDatabaseService { get; }
    private IIdentityService IdentityService { get; }
    private ISAMLService ISAMLService { get; }
    private ISettingsDatabaseService SettingsDatabaseService { get; }
    private ICertificateUtilities CertificateUtilities { get; }
    private IGlobalProxyService GlobalProxyService { get; }
    private ILogService LogService { get; }
    private IRegistryServiceClient RegistryServiceClient { get; }
    private IConsistencyManager ConsistencyManager { get; }
    private IOAuthApiDatabaseService OAuthApiDatabaseService { get; }
    private ISecurityDatabaseService SecurityDatabaseService { get; }
    private ISlackService SlackService { get; }
    private IBrowserNotificationService BrowserNotificationService { get; }
    private IAuditLogProcessorService AuditLogProcessorService { get; }
    private IAuditLoggingService AuditLoggingService { get; }
    private IXsightTicketService XSightTicketService { get; }
    private IUserPasswordResetService UserPasswordResetService { get; }
    private IGoogleCloudPubSubService GoogleCloudPubSubService { get; }

    /// <summary>
    /// Supplied by Init rather than the constructor. GetAllSettingsConfigAsync calls it without a
    /// null check, so Init has to run before that method is used.
    /// </summary>
    private IHealthCheckService HealthCheckService { get; set; }

    /// <summary>
    /// Raised after a new external permission cache lifetime has been handed to the store; the int
    /// argument is the new lifetime in minutes.
    /// </summary>
    public event EventHandler<int> OnExternalPermissionCacheLifetimeUpdated;

    /// <summary>
    /// Supplies the health check service read by GetAllSettingsConfigAsync; calling it again
    /// replaces the earlier one.
    /// </summary>
    public void Init(IHealthCheckService healthCheckService)
    {
        HealthCheckService = healthCheckService;
    }

    /// <summary>
    /// Like the other simple getters below, looks the setting up by its constant name, throws
    /// EntityNotFoundException with a setting-specific code when nothing is stored, and wraps the
    /// entity in its view type.
    /// </summary>
    public EmailServerConfigView GetEmailServerConfig(ApplicationDbContext context)
    {
        var emailServerConfig = SettingsDatabaseService.FindSettingByName<EmailServerConfig>(context, Common.Constants.SettingsNames.EmailServerConfig);
        if (emailServerConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.DatabaseEntityNotFound);
        }

        return new EmailServerConfigView(emailServerConfig);
    }

    public SMSConfigView GetSMSConfig(ApplicationDbContext context)
    {
        var smsConfig = SettingsDatabaseService.FindSettingByName<SMSConfig>(context, SettingsNames.SMSConfig);
        if (smsConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundSMSConfigSetting);
        }

        return new SMSConfigView(smsConfig);
    }

    public LicenseNotificationConfigView GetLicenseNotificationConfig(ApplicationDbContext context)
    {
        // Served from the cache when present, so this path does not touch the store until a setter
        // or UpdateLicenseNotificationConfig clears the field.
        if (LicenseNotificationConfigCache is not null)
        {
            return new LicenseNotificationConfigView(LicenseNotificationConfigCache);
        }

        var licenseNotificationConfig = SettingsDatabaseService.FindSettingByName<LicenseNotificationConfig>(
            context, SettingsNames.LicenseNotificationConfigName);
        if (licenseNotificationConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundLicenseNotificationConfigSetting);
        }

        // Only a config that was found is cached; a missing one throws and leaves the cache null,
        // so the next call queries the store again.
        LicenseNotificationConfigCache = licenseNotificationConfig;

        return new LicenseNotificationConfigView(licenseNotificationConfig);
    }

    /// <summary>
    /// Validates a license notification change and saves it. Disabling skips every further check.
    /// Enabling requires a threshold inside the license's device limit and at least one known
    /// notification type. For each of SMS, mail and Slack, that channel must be enabled in settings
    /// and recipients or a channel must be given.
    /// </summary>
    public void SetLicenseNotificationConfig(ApplicationDbContext context,
        LicenseNotificationConfigView licenseNotificationConfigView)
    {
        if (licenseNotificationConfigView == null)
        {
            Log.Error("licenseNotificationConfigView is null");
            throw new InvalidArgumentException(
                ErrorCode.SettingsNullLicenseNotificationConfigSetting,
                "LicenseNotificationConfigView"
            );
        }

        var licenseNotificationConfig = SettingsDatabaseService.FindSettingByName<LicenseNotificationConfig>(
            context, SettingsNames.LicenseNotificationConfigName);
        if (licenseNotificationConfig == null)
        {
            Log.Error("licenseNotificationConfig is null and cannot set licenseNotificationConfig");
            throw new EntityNotFoundException(ErrorCode.NotFoundLicenseNotificationConfigSetting);
        }

        // The cache is cleared before validation, so even a request that throws below leaves the
        // next read going to the store.
        LicenseNotificationConfigCache = null;
        licenseNotificationConfig.Enabled = licenseNotificationConfigView.Enabled;
        // Marks the view as user edited. Only the enabled path saves the view, and
        // UpdateLicenseNotificationConfig checks this flag on the stored config to stop
        // overwriting the threshold and types when a license changes.
        licenseNotificationConfigView.UpdatedByUser = true;

        // When disabling, only the stored entity with its new Enabled value is written; the
        // threshold, types and recipients in the view are neither validated nor saved.
        if (!licenseNotificationConfig.Enabled)
        {
            SettingsDatabaseService.UpdateSetting(context, licenseNotificationConfig,
                SettingsNames.LicenseNotificationConfigName, true);
            return;
        }

        // The enabled license supplies DeviceLimit, the upper bound for the threshold check below.
        var license = LicenseDatabaseService.GetEnabledLicenseInfo(context);

        // The threshold must lie strictly between 0 and the device limit: with a limit of 500,
        // values 1 to 499 pass, while 0 or 500 throw ThresholdInvalid.
        if (licenseNotificationConfigView.DevicesRemainingThreshold <= 0 ||
            licenseNotificationConfigView.DevicesRemainingThreshold >= license.DeviceLimit)
        {
            Log.Error(
                "licenseNotificationConfigView threshold is invalid with threshold value {DevicesRemainingThreshold} and device limit {DeviceLimit}",
                licenseNotificationConfigView.DevicesRemainingThreshold, license.DeviceLimit);
            throw new InvalidArgumentException(
                ErrorCode.ThresholdInvalid, 
                "DevicesRemainingThreshold");
        }

        // At least one notification type is required; a null list and an empty list both fail.
        if (licenseNotificationConfigView.LicenseNotificationTypeEnums == null ||
            licenseNotificationConfigView.LicenseNotificationTypeEnums.Count == 0)
        {
            Log.Error("licenseNotificationConfigView LicenseNotificationTypeEnums is null");
            throw new InvalidArgumentException(
                ErrorCode.NullLicenseNotificationType, 
                "LicenseNotificationTypeEnums");
        }

        // Maps each type to true when it is not Sms, Mail, Alert or Slack, then rejects if any
        // mapped value is true. A list of Alert and Mail passes; any other enum value anywhere in
        // the list fails the whole request.
        if (licenseNotificationConfigView.LicenseNotificationTypeEnums.Select(x => x is not (
            LicenseNotificationTypeEnum.Sms or
                LicenseNotificationTypeEnum.Mail or 
                LicenseNotificationTypeEnum.Alert or
                LicenseNotificationTypeEnum.Slack)).Contains(true))
        {
            throw new InvalidArgumentException(ErrorCode.InvalidLicenseNotificationType, "LicenseNotificationTypeEnums");
        }

        // Alert needs no external channel, so the settings lookup and channel checks run only when
        // SMS, mail or Slack is requested.
        if (licenseNotificationConfigView.LicenseNotificationTypeEnums.Contains(LicenseNotificationTypeEnum.Sms) ||
            licenseNotificationConfigView.LicenseNotificationTypeEnums.Contains(LicenseNotificationTypeEnum.Mail) || licenseNotificationConfigView.LicenseNotificationTypeEnums.Contains(LicenseNotificationTypeEnum.Slack))
        {
            // One read of all settings supplies the SMS, email and Slack configs checked below; a
            // null result is reported with the SMS and email disabled code.
            var settings = SettingsDatabaseService.GetAllSettings(context);
            if (settings == null)
            {
                Log.Error("settings is null and cannot set sms or mail notification for license");
                throw new InvalidArgumentException(
                    ErrorCode.SmsEmailDisabled, 
                    "LicenseNotificationTypeEnums");
            }

            var sms = settings.SmsConfig;
            if (licenseNotificationConfigView.LicenseNotificationTypeEnums.Contains(LicenseNotificationTypeEnum.Sms))
            {
                // The property pattern fails for a null config as well as for one whose Enabled is
                // false.
                if (sms is not { Enabled: true })
                {
                    Log.Error("sms is disabled and cannot set sms notification for license");
                    throw new InvalidArgumentException(
                        ErrorCode.SmsDisabled, 
                        "LicenseNotificationTypeEnums");
                }

                // The recipient list must exist, be non-empty and contain no null, empty or
                // whitespace-only entry; a single blank number rejects the whole list.
                if (licenseNotificationConfigView.SmsRecipientNumbers == null ||
                    !licenseNotificationConfigView.SmsRecipientNumbers.Any() ||
                    licenseNotificationConfigView.SmsRecipientNumbers.Any(string.IsNullOrWhiteSpace))
                {
                    Log.Error("sms numbers are invalid and cannot set sms notification for license");
                    throw new InvalidArgumentException(
                        ErrorCode.NullSmsPhoneNumber, 
                        "SmsRecipientNumbers");
                }
            }

            var email = settings.EmailServiceConfig;
            if (licenseNotificationConfigView.LicenseNotificationTypeEnums.Contains(LicenseNotificationTypeEnum.Mail))
            {
                if (email is not { Enabled: true })
                {
                    Log.Error("mail is disabled and cannot set mail notification for license");
                    throw new InvalidArgumentException(
                        ErrorCode.EmailDisabled, 
                        "LicenseNotificationTypeEnums");
                }

                if (licenseNotificationConfigView.EmailRecipients == null ||
                    !licenseNotificationConfigView.EmailRecipients.Any() ||
                    licenseNotificationConfigView.EmailRecipients.Any(string.IsNullOrWhiteSpace))
                {
                    Log.Error("email recipients are invalid and cannot set mail notification for license");
                    throw new InvalidArgumentException(
                        ErrorCode.NullEmailRecipient, 
                        "EmailRecipients");
                }

                // Each address goes through the email library's validator; one false result
                // rejects the list, with a code distinct from the blank-entry check above.
                if (licenseNotificationConfigView.EmailRecipients.Select(Dratavo.Connect.Email.Utilities.IsValidEmailAddress)
                    .Contains(false))
                {
                    Log.Error("email recipients are invalid and cannot set mail notification for license");
                    throw new InvalidArgumentException(
                        ErrorCode.InvalidLicenseEmailRecipient, 
                        "EmailRecipients");
                }
            }

            var slack = settings.SlackConfig;
            if (licenseNotificationConfigView.LicenseNotificationTypeEnums.Contains(LicenseNotificationTypeEnum.Slack))
            {
                if (slack is not { Enabled: true })
                {
                    Log.Error("Slack is disabled and cannot set Slack notification for license");
                    throw new InvalidArgumentException(
                        ErrorCode.SlackConfigDisabled, "LicenseNotificationTypeEnums");
                }

                // The channel must be non-blank and no longer than
                // SlackMessageTemplate.ChannelMaxLength characters.
                if (string.IsNullOrWhiteSpace(licenseNotificationConfigView.SlackChannel) ||
                    licenseNotificationConfigView.SlackChannel.Length > SlackMessageTemplate.ChannelMaxLength)
                {
                    Log.Error("Slack channel is invalid and cannot set Slack notification for license");
                    throw new InvalidArgumentException(
                        ErrorCode.SlackChannelInvalid, "SlackChannel");
                }
            }
        }

        // On the enabled path the view object itself is handed to UpdateSetting, carrying the
        // UpdatedByUser flag set above.
        SettingsDatabaseService.UpdateSetting(context, licenseNotificationConfigView,
            SettingsNames.LicenseNotificationConfigName, true);
    }

    public GlobalProxyConfigView GetGlobalProxyConfig(ApplicationDbContext context)
    {
        var globalProxyConfig = SettingsDatabaseService.FindSettingByName<GlobalProxyConfig>(context, SettingsNames.GlobalProxyConfig);
        if (globalProxyConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundGlobalProxyConfigSetting);
        }

        return new GlobalProxyConfigView(globalProxyConfig);
    }

    /// <summary>
    /// Merges the view into the stored proxy config through GlobalProxyService, applies it to the
    /// live proxy, then stores it. If ConfigureGlobalProxy throws, UpdateSetting is not reached.
    /// </summary>
    public void SetGlobalProxyConfig(ApplicationDbContext context, GlobalProxyConfigView globalProxyConfigView)
    {
        var globalProxyConfig = SettingsDatabaseService.FindSettingByName<GlobalProxyConfig>(context, SettingsNames.GlobalProxyConfig);
        if (globalProxyConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundGlobalProxyConfigSetting);
        }

        globalProxyConfig = GlobalProxyService.GlobalProxyConfigFromView(globalProxyConfig, globalProxyConfigView);
        GlobalProxyService.ConfigureGlobalProxy(globalProxyConfig);

        SettingsDatabaseService.UpdateSetting(context, globalProxyConfig, SettingsNames.GlobalProxyConfig, true);
    }

    /// <summary>
    /// Tests a proxy configuration taken from the view; neither UpdateSetting nor
    /// ConfigureGlobalProxy is called.
    /// </summary>
    public async Task TestGlobalProxyConfig(ApplicationDbContext context,
        GlobalProxyConfigView globalProxyConfigView)
    {
        // When authentication is required and the view carries a password object without a secret,
        // the stored password is copied in, so a user can test without retyping it. A null
        // password object or an already supplied secret skip this step.
        if (globalProxyConfigView.RequireAuthentication &&
            globalProxyConfigView.Password.IsNotNull() &&
            !globalProxyConfigView.Password.SecretPresent)
        {
            var globalProxyConfig =
                SettingsDatabaseService.FindSettingByName<GlobalProxyConfig>(context, SettingsNames.GlobalProxyConfig);
            if (globalProxyConfig.IsNotNull())
            {
                globalProxyConfigView.Password.Secret = globalProxyConfig.Password;
                globalProxyConfigView.Password.SecretPresent = true;
            }
        }

        // Passes null instead of the stored config as the base for the conversion; the only value
        // this method takes from the store is the password filled in above.
        var globalProxyConfig1 = GlobalProxyService.GlobalProxyConfigFromView(null, globalProxyConfigView: globalProxyConfigView);
        await GlobalProxyService.TestGlobalProxyConfig(globalProxyConfig1).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns only the container name string from the stored RSA key container setting.
    /// </summary>
    public string GetRsaKeyContainerName(ApplicationDbContext context)
    {
        var rsaKeyContainerName = SettingsDatabaseService.FindSettingByName<RsaKeyContainerConfig>(context, SettingsNames.RsaKeyContainerName);
        if (rsaKeyContainerName == null)
        {
            throw new EntityNotFoundException(ErrorCode.DatabaseEntityNotFound);
        }

        return rsaKeyContainerName.RsaKeyContainerName;
    }

    /// <summary>
    /// Reads the current level from the logging service and turns it into LoggingLevels. Any
    /// failure is logged and rethrown as FailedServiceCallException.
    /// </summary>
    public async Task<LoggingConfigView> GetLoggingConfigAsync(ApplicationDbContext context)
    {
        try
        {
            var loggingLevel = await LogService.GetLogLevelAsync().ConfigureAwait(false);

            // The TryParse result is ignored: a text that matches no enum name leaves logLevel at
            // the enum's default value, zero, instead of failing.
            Enum.TryParse(loggingLevel, out LoggingLevels logLevel);
            return new LoggingConfigView { SystemLoggingLevel = logLevel };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fail to get log level config set in LoggingServer");
            throw new FailedServiceCallException(ErrorCode.LoggingServiceRequestFail, $"Fail to get logging config from LoggingServer");
        }
    }

    public async Task<SyslogConfigView> GetSyslogConfigAsync(ApplicationDbContext context)
    {
        try
        {
            var syslogConfig = await LogService.GetSyslogConfigAsync().ConfigureAwait(false);
            // A null answer means the logging service holds no syslog config; a disabled view is
            // returned instead of an error.
            if (syslogConfig == null)
            {
                Log.Debug("No Syslog config set in LoggingServer, use default");
                return new SyslogConfigView { Enabled = false };
            }
            return new SyslogConfigView(syslogConfig);
        }
        catch (Exception exception)
        {
            // Any exception from the call or from building the view becomes
            // FailedServiceCallException, keeping the original as inner exception.
            throw new FailedServiceCallException(
                ErrorCode.LoggingServiceRequestFail,
                $"Failed to get Syslog Config from Logging Service",
                exception
            );
        }
    }

    public MeasurementSystemConfigView GetMeasurementSystemConfig(ApplicationDbContext context)
    {
        var measurementSystemConfig = SettingsDatabaseService.FindSettingByName<MeasurementSystemConfig>(context, SettingsNames.MeasurementSystemConfig);
        if (measurementSystemConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundMeasurementSystemConfigSetting);
        }

        return new MeasurementSystemConfigView(measurementSystemConfig);
    }

    public TransactionTimeoutConfigView GetTransactionTimeoutConfig(ApplicationDbContext context)
    {
        var transWebTimeoutConfig =
            SettingsDatabaseService.FindSettingByName<TransactionTimeoutConfig>(
                context, SettingsNames.TransactionTimeoutConfig);
        if (transWebTimeoutConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundTransactionTimeoutConfigSetting);
        }

        return new TransactionTimeoutConfigView(transWebTimeoutConfig);
    }

    public TransactionTimeoutConfigView GetMetatransactionTimeoutConfig(ApplicationDbContext context)
    {
        var transWebTimeoutConfig =
            SettingsDatabaseService.FindSettingByName<TransactionTimeoutConfig>(
                context, SettingsNames.MetatransactionTimeoutConfig);
        if (transWebTimeoutConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundMetatransactionTimeoutConfigSetting);
        }

        return new TransactionTimeoutConfigView(transWebTimeoutConfig);
    }

    public ConnectionPingIntervalConfigView GetConnectionPingIntervalConfig(ApplicationDbContext context)
    {
        var pingIntervalConfig =
            SettingsDatabaseService.FindSettingByName<ConnectionPingIntervalConfig>(
                context, SettingsNames.ConnectionPingIntervalConfig);
        if (pingIntervalConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundConnectionPingIntervalConfigSetting);
        }

        return new ConnectionPingIntervalConfigView(pingIntervalConfig);
    }

    /// <summary>
    /// Combines two sources: the token timeout stored for the front-end API client and the Enabled
    /// flag of AutoLogoutConfig. There is no not-found check, so a missing AutoLogoutConfig
    /// surfaces as an exception; GetAllSettingsConfigAsync catches that and records a retrieval
    /// error.
    /// </summary>
    public async Task<FeLoginTimeoutConfigView> GetFeLoginTimeoutConfig(ApplicationDbContext context)
    {
        int feRefreshTokenExpiry = await OAuthApiDatabaseService.GetApiClientLoginTimeoutAsync(context, Common.Constants.FrontEndApiClientName).ConfigureAwait(false);
        var autoLogoutConfig = SettingsDatabaseService.FindSettingByName<AutoLogoutConfig>(context, SettingsNames.AutoLogoutConfig);
        return new FeLoginTimeoutConfigView(feRefreshTokenExpiry, autoLogoutConfig.Enabled);
    }

    public PasswordSecurityConfigView GetPasswordSecurityConfig(ApplicationDbContext context)
    {
        var passwordSecurityConfig =
            SettingsDatabaseService.FindSettingByName<PasswordSecurityConfig>(context,
                SettingsNames.PasswordSecurityConfig);
        if (passwordSecurityConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundPasswordSecurityConfigSetting);
        }

        return new PasswordSecurityConfigView(passwordSecurityConfig);
    }

    public DefaultRoleConfigView GetDefaultRoleConfigView(ApplicationDbContext context)
    {
        var defaultRoleConfig =
            SettingsDatabaseService.FindSettingByName<DefaultRoleConfig>(context,
                SettingsNames.DefaultRoleConfig);
        if (defaultRoleConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDefaultRoleConfigSetting);
        }

        return new DefaultRoleConfigView(defaultRoleConfig);
    }
    
    public UniqueGroupNamesConfigView GetUniqueGroupNamesConfigView(ApplicationDbContext context)
    {
        var uniqueGroupNamesConfig = SettingsDatabaseService.FindSettingByName<UniqueGroupNamesConfig>(context,
            SettingsNames.UniqueGroupNamesConfig);
        
        if (uniqueGroupNamesConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundUniqueGroupNamesSetting);
        }

        return new UniqueGroupNamesConfigView(uniqueGroupNamesConfig);
    }

    /// <summary>
    /// Loads the stored email config, applies the view through UpdateEmailServerConfig and stores
    /// the result. Validation there throws before UpdateSetting, so a rejected view is not passed
    /// to the store.
    /// </summary>
    public void SetEmailServerConfig(ApplicationDbContext context,
        EmailServerConfigView emailServerConfigView)
    {
        var emailServerConfig = SettingsDatabaseService.FindSettingByName<EmailServerConfig>(context, Common.Constants.SettingsNames.EmailServerConfig);
        if (emailServerConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.DatabaseEntityNotFound);
        }

        UpdateEmailServerConfig(emailServerConfigView, emailServerConfig);
        SettingsDatabaseService.UpdateSetting(context, emailServerConfig, Common.Constants.SettingsNames.EmailServerConfig, true);
    }

    /// <summary>
    /// Validates the SMS view and stores the view itself; no existing SMS setting is loaded first.
    /// </summary>
    public void SetSMSConfig(ApplicationDbContext context, SMSConfigView smsConfigView)
    {
        if (smsConfigView is null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullSMSConfigSetting, nameof(SMSConfigView));
        }

        // A limit email recipient is required only while SMS is enabled.
        if (smsConfigView.Enabled && string.IsNullOrWhiteSpace(smsConfigView.SmsLimitEmailRecipient))
        {
            throw new InvalidArgumentException(ErrorCode.NullEmail, nameof(SMSConfigView.SmsLimitEmailRecipient));
        }
        
        // Any non-blank recipient must be a valid address even when SMS is disabled; a blank one
        // is accepted when disabled.
        if (!string.IsNullOrWhiteSpace(smsConfigView.SmsLimitEmailRecipient) && !Dratavo.Connect.Email.Utilities.IsValidEmailAddress(smsConfigView.SmsLimitEmailRecipient))
        {
            throw new InvalidArgumentException(ErrorCode.InvalidEmail, nameof(SMSConfigView.SmsLimitEmailRecipient));
        }

        SettingsDatabaseService.UpdateSetting(context, smsConfigView, SettingsNames.SMSConfig, true);
    }

    /// <summary>
    /// Stores the view after only a null check; no field is validated here.
    /// </summary>
    public void SetMeasurementSystemConfig(ApplicationDbContext context, MeasurementSystemConfigView measurementSystemConfig)
    {
        if (measurementSystemConfig == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullMeasurementSystemConfig, "MeasurementSystemConfigView");
        }

        SettingsDatabaseService.UpdateSetting(context, measurementSystemConfig, SettingsNames.MeasurementSystemConfig, true);
    }

    /// <summary>
    /// A change to the default role affects users with no role of their own, so before saving,
    /// those users get their last role-list change updated and are asked to log off.
    /// </summary>
    public async ValueTask SetDefaultRoleConfigView(ApplicationDbContext context, DefaultRoleConfigView defaultRoleConfigView)
    {
        if (defaultRoleConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullDefaultRoleConfig, nameof(DefaultRoleConfigView));
        }

        // Read before the save, so the affected set comes from current role assignments and does
        // not depend on the new default.
        var affectedUsers = await SecurityDatabaseService.GetUserIdsWithoutRoles(context);

        // With no affected users only the setting is saved.
        if (affectedUsers.Count > 0)
        {
            await SecurityDatabaseService.UpdateLastEffectiveRoleListChangeByUserId(context, affectedUsers);
                        
            // Sends the affected user ids and a fixed text identifier to the browser notification
            // service as a logoff request.
            BrowserNotificationService.SendLogoffUsersRequest(
                affectedUsers, 
                "common_permission_change_forced_logout_explanation");
        }
        SettingsDatabaseService.UpdateSetting(context, defaultRoleConfigView, SettingsNames.DefaultRoleConfig, true);
    }
    
    public void SetUniqueGroupNamesConfigView(ApplicationDbContext context, UniqueGroupNamesConfigView uniqueGroupNamesConfigView)
    {
        if (uniqueGroupNamesConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullUniqueGroupNamesConfig, nameof(DefaultRoleConfigView));
        }
        
        SettingsDatabaseService.UpdateSetting(
            context,
            uniqueGroupNamesConfigView,
            SettingsNames.UniqueGroupNamesConfig,
            true);
    }

    /// <summary>
    /// Merges the view with the stored Pub/Sub config, then starts or removes the live client
    /// before storing. If CreateFromConfigAsync throws, UpdateSetting is not reached, so an enabled
    /// config that cannot create a client is not saved.
    /// </summary>
    public async Task SetGoogleCloudPubSubConfigAsync(ApplicationDbContext context,
        GoogleCloudPubSubConfigView googleCloudPubSubConfigView)
    {
        var googleCloudPubSubConfig = SettingsDatabaseService.FindSettingByName<GoogleCloudPubSubConfig>(context, SettingsNames.GoogleCloudPubSubConfig);
        // Returns a new GoogleCloudPubSubConfig rather than the stored entity; this new object is
        // what UpdateSetting receives.
        var updatedConfig = ValidateGoogleCloudPubSubConfigFields(googleCloudPubSubConfigView, googleCloudPubSubConfig);

        if (updatedConfig.Enabled)
        {
            await GoogleCloudPubSubService.CreateFromConfigAsync(updatedConfig).ConfigureAwait(false);
        }
        else
        {
            // Disabling drops the live client; the merged fields are still stored, so they are
            // there for the next enable.
            GoogleCloudPubSubService.RemoveClient();
        }

        SettingsDatabaseService.UpdateSetting(context, updatedConfig, SettingsNames.GoogleCloudPubSubConfig, true);
    }
    
    /// <summary>
    /// Runs the same merge and required-field checks as saving, then tests the credentials; this
    /// method calls neither UpdateSetting nor CreateFromConfigAsync.
    /// </summary>
    public async Task TestGoogleCloudPubSubCredentialsWithoutSavingAsync(
        ApplicationDbContext context, 
        GoogleCloudPubSubConfigView googleCloudPubSubConfigView)
    {
        var existingConfig = SettingsDatabaseService.FindSettingByName<GoogleCloudPubSubConfig>(context, SettingsNames.GoogleCloudPubSubConfig);
        var configForTesting = ValidateGoogleCloudPubSubConfigFields(googleCloudPubSubConfigView, existingConfig);

        await GoogleCloudPubSubService.TestCredentialsWithoutSavingAsync(configForTesting).ConfigureAwait(false);
    }

    /// <summary>
    /// Applies the view to the stored XSight config, stores it, then asks the ticket service to
    /// reload its configuration through the same context, so the reload follows the update.
    /// </summary>
    public void SetXsightConfig(ApplicationDbContext context, XsightConfigView xsightConfigView)
    {
        var xsightConfig = SettingsDatabaseService.FindSettingByName<XsightConfig>(context, SettingsNames.XsightConfig);
        if (xsightConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundXsightConfigSetting);
        }
        UpdateXsightConfig(xsightConfigView, xsightConfig);

        SettingsDatabaseService.UpdateSetting(context, xsightConfig, SettingsNames.XsightConfig, true);
        XSightTicketService.RefreshConfig(context);
    }

    /// <summary>
    /// Validates the requested level and sends it to the logging service; nothing goes to the
    /// settings store.
    /// </summary>
    public void SetLoggingConfig(ApplicationDbContext context, LoggingConfigView loggingConfig)
    {
        // Number of names in LoggingLevels. The check below treats valid levels as the numbers 0
        // to this count minus 1: with six names, any value above 5 or below 0 is rejected.
        int loggingLevelNumber = Enum.GetNames(typeof(LoggingLevels)).Length;
        if (loggingConfig == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullLoggingConfig, nameof(loggingConfig));
        }

        if (loggingConfig.SystemLoggingLevel > (LoggingLevels)(loggingLevelNumber - 1) || loggingConfig.SystemLoggingLevel < 0)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidSystemLogLevel, "SystemLoggingLevel");
        }

        // Sends the level's name, the same form that GetLoggingConfigAsync parses back.
        LogService.SetLogLevel(loggingConfig.SystemLoggingLevel.ToString());
    }

    /// <summary>
    /// Validates the view, then sends it to the logging service as a SyslogConfig built field by
    /// field. Any failure of the call becomes FailedServiceCallException with the original as inner
    /// exception.
    /// </summary>
    public async Task SetSyslogConfigAsync(SyslogConfigView syslogConfigView)
    {
        VerifySyslogConfig(syslogConfigView);
        
        try
        {
            await LogService.SetSyslogConfigAsync(new SyslogConfig
            {
                Enabled = syslogConfigView.Enabled,
                ServerAddress = syslogConfigView.ServerAddress,
                ServerPort = syslogConfigView.ServerPort,
                SyslogMessageFormat = syslogConfigView.SyslogMessageFormat,
                SyslogProtocol = syslogConfigView.SyslogProtocol,
                MessageTemplate = syslogConfigView.MessageTemplate
            }).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            throw new FailedServiceCallException(
                ErrorCode.LoggingServiceRequestFail,
                $"Failed to send syslogs config to Logging Service",
                exception
            );
        }
    }

    /// <summary>
    /// Validates like SetSyslogConfigAsync and asks the logging service to test a connection with
    /// the same field mapping, without saving. A failure to reach the service becomes
    /// FailedServiceCallException; otherwise the returned status becomes a normal return or a
    /// specific exception.
    /// </summary>
    public async Task TestSyslogConnectionAsync( 
        ApplicationDbContext context, SyslogConfigView syslogConfigView)
    {
        VerifySyslogConfig(syslogConfigView);

        SyslogConnectionStatus testResult;
        try
        {
            testResult = await LogService.TestSyslogConnectionAsync(new SyslogConfig()
            {
                Enabled = syslogConfigView.Enabled,
                ServerAddress = syslogConfigView.ServerAddress,
                ServerPort = syslogConfigView.ServerPort,
                SyslogMessageFormat = syslogConfigView.SyslogMessageFormat,
                SyslogProtocol = syslogConfigView.SyslogProtocol,
                MessageTemplate = syslogConfigView.MessageTemplate
            }).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // Only the exception message is carried into FailedServiceCallException; the original
            // exception goes to the debug log.
            Log.Debug(exception, "Cannot send request to LoggingServer"
            );
            throw new FailedServiceCallException(
                ErrorCode.LoggingServiceRequestFail, 
                exception.Message
            );
        }

        // Connected returns normally; ConfigError is reported as an invalid protocol argument,
        // Disconnected as a timeout, and unknown or any unlisted status as a general connection
        // failure.
        switch (testResult)
        {
            case SyslogConnectionStatus.Connected:
                return;
            case SyslogConnectionStatus.ConfigError:
                throw new InvalidArgumentException(
                    ErrorCode.SettingsInvalidSyslogProtocol, 
                    "SyslogProtocol"
                );
            case SyslogConnectionStatus.Disconnected:
                throw new FailedServiceCallException(
                    ErrorCode.SettingsTestSyslogConnectionTimeout, 
                    "syslogConfigView"
                );
            case SyslogConnectionStatus.unknown:
            default:
                throw new FailedServiceCallException(
                    ErrorCode.SyslogConnectionFail, 
                    "syslogConfigView"
                );
        }
    }

    /// <summary>
    /// Loads the stored MobiControl config, applies and validates the view through
    /// UpdateMobiControlConfig, then stores it.
    /// </summary>
    public void SetMobiControlConfig(ApplicationDbContext context, MobiControlConfigView mobiControlConfigView)
    {
        var mobiControlConfig = SettingsDatabaseService.FindSettingByName<MobiControlConfig>(context, SettingsNames.MobiControlConfig);
        if (mobiControlConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundMobicontrolConfigSetting);
        }

        UpdateMobiControlConfig(mobiControlConfigView, mobiControlConfig);

        SettingsDatabaseService.UpdateSetting(context, mobiControlConfig, SettingsNames.MobiControlConfig, true);
    }

    /// <summary>
    /// Requires a non-null view whose Url is an absolute http or https address, then stores the
    /// view.
    /// </summary>
    public void SetSnapConfig(ApplicationDbContext context, SnapConfigView snapConfig)
    {
        if (snapConfig == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullSnapConfig, nameof(snapConfig));
        }

        if (!IsValidUrl(snapConfig.Url))
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidUrl, nameof(snapConfig.Url));
        }

        SettingsDatabaseService.UpdateSetting(context, snapConfig, SettingsNames.SnapConfig, true);
    }

    /// <summary>
    /// Checks the requested timeout against 60000 ms (one minute) and
    /// TransactionSettings.MaxTimeoutInMs, applies it to the transaction engine, and stores it only
    /// when the engine accepts it.
    /// </summary>
    public void SetTransactionTimeoutConfig(ApplicationDbContext context,
        TransactionTimeoutConfigView transactionTimeoutConfigView)
    {
        if (transactionTimeoutConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullTransactionTimeoutConfig,
                nameof(transactionTimeoutConfigView), "Null transaction timeout config.");
        }

        // Both bounds are inclusive: 60000 passes, 59999 fails.
        if (transactionTimeoutConfigView.TimeoutValueInMs < 60000 ||
            transactionTimeoutConfigView.TimeoutValueInMs > 
            TransactionSettings.MaxTimeoutInMs)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidTransactionTimeoutValue,
                nameof(transactionTimeoutConfigView.TimeoutValueInMs),
                $"Timeout value must lie in the range of 60000 to {TransactionSettings.MaxTimeoutInMs} milliseconds."
            );
        }

        // The engine is updated first; if SetTransactionTimeout returns false, nothing is stored
        // and the request fails with the same invalid-value code as the range check.
        if (TransactionSettings.SetTransactionTimeout(transactionTimeoutConfigView.TimeoutValueInMs))
        {
            SettingsDatabaseService.UpdateSetting(context, transactionTimeoutConfigView,
                SettingsNames.TransactionTimeoutConfig, true);
        }
        else
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidTransactionTimeoutValue,
                nameof(transactionTimeoutConfigView.TimeoutValueInMs),
                "Transaction engine failed to update the transaction timeout value.");
        }
    }

    /// <summary>
    /// Same flow as SetTransactionTimeoutConfig for the metatransaction timeout, with
    /// TransactionSettings.MaxMetatransactionTimeoutInMs as the upper bound and its own error
    /// codes.
    /// </summary>
    public void SetMetatransactionTimeoutConfig(ApplicationDbContext context,
        TransactionTimeoutConfigView transactionTimeoutConfigView)
    {
        if (transactionTimeoutConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullMetatransactionTimeoutConfig,
                nameof(transactionTimeoutConfigView), "Null transaction timeout config.");
        }

        if (transactionTimeoutConfigView.TimeoutValueInMs < 60000 ||
            transactionTimeoutConfigView.TimeoutValueInMs >
            TransactionSettings.MaxMetatransactionTimeoutInMs)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidMetatransactionTimeoutValue,
                nameof(transactionTimeoutConfigView.TimeoutValueInMs),
                $"Timeout value must lie in the range of 60000 to " +
                $"{TransactionSettings.MaxMetatransactionTimeoutInMs} milliseconds."
            );
        }

        if (TransactionSettings.SetMetatransactionTimeout(transactionTimeoutConfigView.TimeoutValueInMs))
        {
            SettingsDatabaseService.UpdateSetting(context, transactionTimeoutConfigView,
                SettingsNames.MetatransactionTimeoutConfig, true);
        }
        else
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidMetatransactionTimeoutValue,
                nameof(transactionTimeoutConfigView.TimeoutValueInMs),
                "Transaction engine failed to update the metatransaction timeout value.");
        }
    }

    /// <summary>
    /// Validates the device ping interval, applies it to DeviceConnectionStatusSetting, informs the
    /// consistency manager, then stores it.
    /// </summary>
    public void SetConnectionPingIntervalConfig(ApplicationDbContext context,
        ConnectionPingIntervalConfigView connectionPingIntervalConfigView)
    {
        if (connectionPingIntervalConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullConnectionPingIntervalConfig,
                nameof(connectionPingIntervalConfigView), "Null ping interval config.");
        }

        // Interval bounds in minutes: 60 is one hour and 2880 is 48 hours; both ends are allowed.
        const int minPingIntervalInMins = 60;
        const int maxPingIntervalInMins = 2880;

        if (connectionPingIntervalConfigView.IntervalValueInMin < minPingIntervalInMins ||
            connectionPingIntervalConfigView.IntervalValueInMin > maxPingIntervalInMins)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidConnectionPingIntervalValue,
                nameof(connectionPingIntervalConfigView.IntervalValueInMin),
                $"Ping interval value must lie in the range of {minPingIntervalInMins} to {maxPingIntervalInMins} minutes."
            );
        }

        // The consistency manager is notified and the setting stored only after SetPingInterval
        // accepts the value; a false result throws without storing.
        if (DeviceConnectionStatusSetting.SetPingInterval(connectionPingIntervalConfigView.IntervalValueInMin))
        {
            ConsistencyManager.OnSetConnectionPingIntervalConfig(connectionPingIntervalConfigView.IntervalValueInMin);

            SettingsDatabaseService.UpdateSetting(context, connectionPingIntervalConfigView,
                SettingsNames.ConnectionPingIntervalConfig, true);
        }
        else
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidConnectionPingIntervalValue,
                nameof(connectionPingIntervalConfigView.IntervalValueInMin),
                "Failed to update the ping interval value.");
        }
    }

    /// <summary>
    /// Stores the auto logout flag, then writes the new timeout to the front-end API client record,
    /// and audits the previous and new expiry values that write returns.
    /// </summary>
    public async Task SetFeLoginTimeoutConfigAsync(
        ApplicationDbContext context, 
        FeLoginTimeoutConfigView feLoginTimeoutConfigView)
    {
        if (feLoginTimeoutConfigView == null)
        {
            throw new InvalidArgumentException(
                ErrorCode.SettingsNullFeRefreshTokenTimeoutConfig,
                nameof(feLoginTimeoutConfigView), 
                "Null fe refresh token config.");
        }

        // The 30-minute minimum applies only when auto logout is enabled, the 1440 maximum always:
        // enabled with 10 fails, disabled with 10 passes, and 2000 fails either way.
        if ((feLoginTimeoutConfigView.Enabled && feLoginTimeoutConfigView.TimeoutInMins < FeLoginTimeoutMinimum) ||
            feLoginTimeoutConfigView.TimeoutInMins > FeLoginTimeoutMaximum
        )
        {
            throw new InvalidArgumentException(
                ErrorCode.SettingsInvalidFeRefreshTokenTimeoutValue,
                nameof(feLoginTimeoutConfigView.TimeoutInMins),
                $"Timeout value must be greater than {FeLoginTimeoutMinimum} and less than {FeLoginTimeoutMaximum}."
            );
        }
        
        // AutoLogoutConfig is written as a new object holding only Enabled, before the timeout
        // update; if SetApiClientLoginTimeoutAsync throws, the flag has already been handed to
        // UpdateSetting.
        SettingsDatabaseService.UpdateSetting(context, new AutoLogoutConfig() { Enabled = feLoginTimeoutConfigView.Enabled }, SettingsNames.AutoLogoutConfig);
        
        (var newExpiry, var previousExpiry) = await OAuthApiDatabaseService.SetApiClientLoginTimeoutAsync(context, 
            Common.Constants.FrontEndApiClientName, 
            feLoginTimeoutConfigView.TimeoutInMins)
            .ConfigureAwait(false);
        // The audit entry records the previous and new expiry exactly as returned by the OAuth
        // store.
        AuditLoggingService.FeLoginTimeoutConfigUpdated(previousExpiry, newExpiry);
    }

    /// <summary>
    /// Returns the stored truncation config and, as a side effect, brings the logging service's
    /// copy in line with it. The stored config wins: when the logging service has no copy or either
    /// comparison differs, the stored values are pushed to it.
    /// </summary>
    public async Task<DatabaseTruncationConfigView> GetDatabaseTruncationConfigAsync(ApplicationDbContext context)
    {
        var databaseTruncationConfig =
            SettingsDatabaseService.FindSettingByName<DatabaseTruncationConfig>(
                context, SettingsNames.DatabaseTruncationConfig);
        if (databaseTruncationConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDatabaseTruncationSetting);
        }

        var loggingServiceUnreachable = false;
        try
        {
            var logConfigCopy = await LogService.GetDatabaseTruncationConfigAsync().ConfigureAwait(false);
            if (logConfigCopy == null ||
                !logConfigCopy.ConfigEqualTo(databaseTruncationConfig) ||
                !logConfigCopy.ConfigEqualTo(databaseTruncationConfig.SystemLogs))
            {
                // A missing copy is replaced with a fresh LogDatabaseTruncationConfig; both the
                // general fields and the SystemLogs section are copied onto it before it is sent.
                logConfigCopy = logConfigCopy ?? new LogDatabaseTruncationConfig();
                databaseTruncationConfig.CopyTo(logConfigCopy);
                databaseTruncationConfig.SystemLogs.CopyTo(logConfigCopy);

                await LogService.SetDatabaseTruncationConfigAsync(logConfigCopy).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // Any failure in reading or writing marks the logging service unreachable in the
            // returned view instead of failing the request; the stored config is still returned.
            loggingServiceUnreachable = true;
            Log.Error(ex, "Failed to synchronize DB truncation config with LS, LS service is not accessible");
        }

        return new DatabaseTruncationConfigView(databaseTruncationConfig, loggingServiceUnreachable);
    }

    /// <summary>
    /// A lookup failure is logged rather than thrown, and a missing or failed lookup yields a new
    /// DatabaseReindexingConfig with its default values.
    /// </summary>
    public async Task<DatabaseReindexingConfig> GetDatabaseReindexingConfigAsync(ApplicationDbContext context)
    {
        DatabaseReindexingConfig config = null;
        try
        {
            config = 
                SettingsDatabaseService.FindSettingByName<DatabaseReindexingConfig>(context, SettingsNames.DatabaseReindexingConfig);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to get database reindexing config");
        }
        return config ?? new DatabaseReindexingConfig();
    }
    
    /// <summary>
    /// Validates every truncation section and stores the config. With skipSystemLogs the SystemLogs
    /// section is taken from the stored config and the logging service is not contacted; otherwise
    /// SystemLogs is validated and pushed to the logging service first, so a failed push throws
    /// before the store is updated.
    /// </summary>
    public async Task SetDatabaseTruncationConfig(ApplicationDbContext context, 
        DatabaseTruncationConfigView configView, bool skipSystemLogs = false)
    {
        if (configView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullDatabaseTruncationSetting, nameof(configView),
                "Null database truncation config");
        }
        // Converted before validation, so every check below runs on the object that will be
        // stored.
        var config = configView.ToDatabaseTruncationConfig();

        ValidateTruncationSettings(config.RuleHistory, nameof(config.RuleHistory));
        ValidateTruncationSettings(config.DeviceHistory, nameof(config.DeviceHistory));
        ValidateTruncationSettings(config.AuditHistory, nameof(config.AuditHistory));
        ValidateTruncationSettings(config.DeviceCertsHistory, nameof(config.DeviceCertsHistory));

        // Archive deletion needs a positive time value when turned on; with DeleteArchives off the
        // value is not checked.
        if (config.DeleteArchives && config.DeleteArchivesTimeValue <= 0)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidArchivalDeleteTime, 
                nameof(config.DeleteArchivesTimeValue), "Invalid time for archival folder delete");
        }

        if (skipSystemLogs)
        {
            var oldDbConfig =
                SettingsDatabaseService.FindSettingByName<DatabaseTruncationConfig>(
                    context, SettingsNames.DatabaseTruncationConfig);
            
            // Overwrites whatever SystemLogs the view carried with the stored section, so callers
            // on this path cannot change system log truncation.
            oldDbConfig.SystemLogs.CopyTo(config.SystemLogs);
        }
        else
        {
            ValidateTruncationSettings(config.SystemLogs, nameof(config.SystemLogs));
            // The logging service gets a separate object holding both the general fields and the
            // SystemLogs section.
            var logConfigCopy = new LogDatabaseTruncationConfig();
            config.CopyTo(logConfigCopy);
            config.SystemLogs.CopyTo(logConfigCopy);
            await LogService.SetDatabaseTruncationConfigAsync(logConfigCopy).ConfigureAwait(false);
        }

        SettingsDatabaseService.UpdateSetting(context, config, SettingsNames.DatabaseTruncationConfig, true);
    }

    /// <summary>
    /// Reports the database name and server from MSParameterInfo, not from the settings store, so
    /// it needs no context.
    /// </summary>
    public DatabaseConfigView GetDatabaseConfig()
    {
        return new DatabaseConfigView
        {
            DatabaseName = MSParameterInfo.SqlDbMsName,
            DatabaseLocation = MSParameterInfo.SqlServerName
        };
    }

    /// <summary>
    /// Applies the view to the stored registry config, stores it, then reads it back and configures
    /// the registry client with the reloaded object.
    /// </summary>
    public void SetRegistryServiceConfig(ApplicationDbContext context, RegistryServiceConfigView configView)
    {
        if (configView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullRegistryServiceConfig, nameof(configView));
        }

        var registryServiceConfig =
            SettingsDatabaseService.FindSettingByName<RegistryServiceConfig>(context,
                SettingsNames.RegistryServiceConfigName);
        if (registryServiceConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundRegistryServiceConfigSetting);
        }

        // When the view is disabled only Enabled changes; see UpdateRegistryServiceConfig.
        UpdateRegistryServiceConfig(configView, registryServiceConfig);

        SettingsDatabaseService.UpdateSetting(
            context,
            registryServiceConfig,
            SettingsNames.RegistryServiceConfigName,
            true);

        // The client is configured from a fresh read after UpdateSetting rather than from the
        // object just modified.
        registryServiceConfig =
            SettingsDatabaseService.FindSettingByName<RegistryServiceConfig>(context,
                SettingsNames.RegistryServiceConfigName);

        RegistryServiceClient.Configure(registryServiceConfig);
    }

    /// <summary>
    /// Builds a throwaway registry config from the view, filling blank secrets and the certificate
    /// from the stored config, and tests a connection with it; nothing is stored. A failed test
    /// throws InvalidArgumentException with the error code the client returned.
    /// </summary>
    public async Task TestRegistryServiceConfig(ApplicationDbContext context, RegistryServiceConfigView configView, bool certFileDeleted)
    {
        if (configView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullRegistryServiceConfig, nameof(configView));
        }

        var registryServiceConfig =
            SettingsDatabaseService.FindSettingByName<RegistryServiceConfig>(context,
                SettingsNames.RegistryServiceConfigName);
        if (registryServiceConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundRegistryServiceConfigSetting);
        }

        // Validation runs here even when the view is disabled, unlike saving; it also trims
        // trailing slashes from the view's Url, which the test config below then copies.
        ValidateRegistryServiceConfig(configView, registryServiceConfig);

        // Enabled, Url, UserName and ClientId come straight from the view; only the secrets and
        // certificate may come from the store.
        var configForTesting = new RegistryServiceConfig
        {
            Enabled = configView.Enabled,
            Url = configView.Url,
            UserName = configView.UserName,
            Password = string.IsNullOrWhiteSpace(configView.Password?.Secret)
                ? registryServiceConfig.Password
                : configView.Password.Secret,
            ClientId = configView.ClientId,
            ClientSecret = string.IsNullOrWhiteSpace(configView.ClientSecret?.Secret)
                ? registryServiceConfig.ClientSecret
                : configView.ClientSecret.Secret
        };

        // Certificate source, in order: certFileDeleted clears it for the test, a newly uploaded
        // file is checked and used, otherwise the stored certificate is reused. certFileDeleted
        // wins even when a new file is present.
        if (certFileDeleted)
        {
            configForTesting.CertificateFileName = null;
            configForTesting.CertificateBase64 = null;
        }
        else if (configView.CertificateFile != null)
        {
            ValidateInputCertificate(configView.CertificateFile);
            configForTesting.CertificateFileName = configView.CertificateFile.Name;
            configForTesting.CertificateBase64 = configView.CertificateFile.Content;
        }
        else
        {
            configForTesting.CertificateFileName = registryServiceConfig.CertificateFileName;
            configForTesting.CertificateBase64 = registryServiceConfig.CertificateBase64;
        }

        // errorCode is nullable; its Value is read only when success is false.
        var (success, errorCode) = await RegistryServiceClient.TestRegistryConnection(configForTesting).ConfigureAwait(false);
        if (!success)
        {
            throw new InvalidArgumentException(errorCode.Value, nameof(configView));
        }
    }
    
    /// <summary>
    /// Removes the stored registry client certificate: both the data and the file name are cleared
    /// and the config is stored. This method does not call RegistryServiceClient.Configure.
    /// </summary>
    public void DeleteRegistryServiceCertificate(
        ApplicationDbContext context)
    {
        var registryServiceConfig =
            SettingsDatabaseService.FindSettingByName<RegistryServiceConfig>(context,
                SettingsNames.RegistryServiceConfigName);
        if (registryServiceConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundRegistryServiceConfigSetting);
        }

        // Whitespace-only certificate data counts as none, and the config is then left as it is
        // without a write.
        if (string.IsNullOrWhiteSpace(registryServiceConfig.CertificateBase64))
        {
            return;
        }

        registryServiceConfig.CertificateBase64 = null;
        registryServiceConfig.CertificateFileName = null;

        SettingsDatabaseService.UpdateSetting(
            context,
            registryServiceConfig,
            SettingsNames.RegistryServiceConfigName,
            true);
    }

    /// <summary>
    /// Loads the stored Slack config, applies and validates the view through UpdateSlackConfig,
    /// then stores it.
    /// </summary>
    public void SetSlackConfig(ApplicationDbContext context, SlackConfigView slackConfigView)
    {
        if (slackConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullSlackConfig, nameof(slackConfigView));
        }

        var slackConfig =
            SettingsDatabaseService.FindSettingByName<SlackConfig>(context,
                SettingsNames.SlackConfig);
        if (slackConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundSlackConfigSetting);
        }

        UpdateSlackConfig(slackConfigView, slackConfig);

        SettingsDatabaseService.UpdateSetting(context, slackConfig, SettingsNames.SlackConfig, true);
    }

    /// <summary>
    /// Applies the submitted settings to the freshly loaded Slack entity and sends a test message
    /// to the given channel with the given body, without calling UpdateSetting.
    /// </summary>
    public async Task TestSlackConfigAsync(ApplicationDbContext context, TestSlackConfigView testSlackConfigView)
    {
        if (testSlackConfigView.SlackConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullSlackConfig, nameof(testSlackConfigView.SlackConfigView));
        }

        var slackConfig = SettingsDatabaseService.FindSettingByName<SlackConfig>(context, SettingsNames.SlackConfig);
        if (slackConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundSlackConfigSetting);
        }

        UpdateSlackConfig(testSlackConfigView.SlackConfigView, slackConfig);

        await SlackService.TestSlackConfigAsync(slackConfig, testSlackConfigView.Channel, testSlackConfigView.Body).ConfigureAwait(false);
    }

    /// <summary>
    /// Stores the audit log Enabled flag and passes the updated config to the audit log processor.
    /// When the flag already matches, it returns before writing or notifying.
    /// </summary>
    public void SetAuditLogConfig(ApplicationDbContext context, AuditLogConfigView auditLogConfigView)
    {
        if (auditLogConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullAuditLogConfig, nameof(auditLogConfigView));
        }

        var auditLogConfig = SettingsDatabaseService.FindSettingByName<AuditLogConfig>(
            context,
            SettingsNames.AuditLogConfig);

        if (auditLogConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundAuditLogConfigSetting);
        }

        if (auditLogConfig.Enabled == auditLogConfigView.Enabled)
        {
            return;
        }

        auditLogConfig.Enabled = auditLogConfigView.Enabled;

        SettingsDatabaseService.UpdateSetting(context, auditLogConfig, SettingsNames.AuditLogConfig, true);
        // The processor gets the new config after it has been handed to the store.
        AuditLogProcessorService.UseConfig(auditLogConfig);
    }

    public ExternalPermissionCacheLifetimeConfigView GetExternalPermissionCacheLifetimeConfig(ApplicationDbContext context)
    {
        var kvp = SettingsDatabaseService.FindSettingByName<ExternalPermissionCacheLifetimeConfig>(context,
            SettingsNames.ExternalPermissionCacheLifetimeConfig);
        if (kvp == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundExternalPermissionCacheLifetimeConfigSetting);
        }
        return new ExternalPermissionCacheLifetimeConfigView(kvp);
    }

    /// <summary>
    /// Requires a lifetime of at least 1 minute, stores it on the existing setting, then raises
    /// OnExternalPermissionCacheLifetimeUpdated with the new minutes.
    /// </summary>
    public void SetExternalPermissionCacheLifetimeConfig(ApplicationDbContext context, ExternalPermissionCacheLifetimeConfigView externalPermissionCacheLifetimeConfigView)
    {
        if (externalPermissionCacheLifetimeConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullExternalPermissionCacheLifetime, nameof(externalPermissionCacheLifetimeConfigView));
        }

        // Zero and negative lifetimes are rejected before the store is read.
        if (externalPermissionCacheLifetimeConfigView.ExternalPermissionCacheLifetimeMinutes < 1)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidExternalPermissionCacheLifetimeMinutes, nameof(externalPermissionCacheLifetimeConfigView.ExternalPermissionCacheLifetimeMinutes));
        }

        var kvp = SettingsDatabaseService.FindSettingByName<ExternalPermissionCacheLifetimeConfig>(context, SettingsNames.ExternalPermissionCacheLifetimeConfig);
        if (kvp == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundExternalPermissionCacheLifetimeConfigSetting);
        }

        kvp.ExternalPermissionCacheLifetimeMinutes =
            externalPermissionCacheLifetimeConfigView.ExternalPermissionCacheLifetimeMinutes;

        SettingsDatabaseService.UpdateSetting(context, kvp, SettingsNames.ExternalPermissionCacheLifetimeConfig, true);
        // Raised only after UpdateSetting returns; with no subscribers the null-conditional call
        // does nothing.
        OnExternalPermissionCacheLifetimeUpdated?.Invoke(this, kvp.ExternalPermissionCacheLifetimeMinutes);
    }

    public FileStoreFileRemovalConfigView GetFileStoreFileRemovalConfig(ApplicationDbContext context)
    {
        var kvp = SettingsDatabaseService.FindSettingByName<FileStoreFileRemovalConfig>(context, SettingsNames.FileStoreFileRemovalConfig);
        if (kvp == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundFileStoreFileRemovalConfigSetting);
        }

        return new FileStoreFileRemovalConfigView(kvp);
    }

    /// <summary>
    /// A null delay is accepted and stored as null, clearing any earlier delay; a present value
    /// must be at least 1 day, so 0 or -3 throw.
    /// </summary>
    public void SetFileStoreFileRemovalConfig(ApplicationDbContext context,
        FileStoreFileRemovalConfigView configView)
    {
        if (configView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingNullFileStoreFileRemovalConfig, "configView");
        }

        if (configView.FileRemovalDelayDays.HasValue)
        {
            if (configView.FileRemovalDelayDays.Value < 1)
            {
                throw new InvalidArgumentException(ErrorCode.SettingsInvalidFileStoreFileRemovalDelayZeroOrNegative,
                    nameof(configView.FileRemovalDelayDays));
            }
        }
        
        var kvp = SettingsDatabaseService.FindSettingByName<FileStoreFileRemovalConfig>(context, SettingsNames.FileStoreFileRemovalConfig);
        if (kvp == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundFileStoreFileRemovalConfigSetting);
        }

        kvp.FileRemovalDelayDays = configView.FileRemovalDelayDays;

        SettingsDatabaseService.UpdateSetting(context, kvp, SettingsNames.FileStoreFileRemovalConfig, true);
    }


    /// <summary>
    /// Validates the account lockout and password reset policy, copies all nine fields onto the
    /// stored entity, lets UserPasswordResetService validate the combined result, then stores it.
    /// </summary>
    public void SetAccessControlPolicyConfig(ApplicationDbContext context, AccessControlPolicyConfigView accessControlPolicyConfigView)
    {
        if (accessControlPolicyConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullAccessControlPolicyConfig, nameof(accessControlPolicyConfigView));
        }

        // Allowed failed attempts must be from 1 to 10 inclusive, even when lockout is disabled.
        if (accessControlPolicyConfigView.FailedLoginAttemptsAllowed < 1 || 
            accessControlPolicyConfigView.FailedLoginAttemptsAllowed > 10)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidFailedLoginAttemptsAllowed, nameof(accessControlPolicyConfigView.FailedLoginAttemptsAllowed));
        }

        // The auto reset delay must be at least 1 minute, but only when auto reset is enabled.
        if (accessControlPolicyConfigView.EnableAutoResetLockout && 
            accessControlPolicyConfigView.AutoResetLockoutAfterMinutes < 1)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidAutoResetLockoutAfterMinutes, nameof(accessControlPolicyConfigView.AutoResetLockoutAfterMinutes));
        }

        var accessControlPolicyConfig = SettingsDatabaseService.FindSettingByName<AccessControlPolicyConfig>(
            context,
            SettingsNames.AccessControlPolicyConfig);

        if (accessControlPolicyConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundAccessControlPolicyConfigSetting);
        }

        accessControlPolicyConfig.EnableFailedLoginLockout = accessControlPolicyConfigView.EnableFailedLoginLockout;
        accessControlPolicyConfig.FailedLoginAttemptsAllowed = accessControlPolicyConfigView.FailedLoginAttemptsAllowed;
        accessControlPolicyConfig.EnableAutoResetLockout = accessControlPolicyConfigView.EnableAutoResetLockout;
        accessControlPolicyConfig.AutoResetLockoutAfterMinutes = accessControlPolicyConfigView.AutoResetLockoutAfterMinutes;
        accessControlPolicyConfig.EnableLocalPasswordReset = accessControlPolicyConfigView.EnableLocalPasswordReset;
        accessControlPolicyConfig.LocalPasswordResetTokenTimeoutMinutes = accessControlPolicyConfigView.LocalPasswordResetTokenTimeoutMinutes;
        accessControlPolicyConfig.LocalPasswordResetLinkHost = accessControlPolicyConfigView.LocalPasswordResetLinkHost;
        accessControlPolicyConfig.LocalPasswordResetLinkEmailSubject = accessControlPolicyConfigView.LocalPasswordResetLinkEmailSubject;
        accessControlPolicyConfig.LocalPasswordResetLinkEmailTemplate = accessControlPolicyConfigView.LocalPasswordResetLinkEmailTemplate;

        // Password reset settings are checked by UserPasswordResetService on the merged entity,
        // after the copy above; on failure its error code and message become the
        // InvalidArgumentException.
        if (!UserPasswordResetService.ValidateConfiguration(accessControlPolicyConfig, out var errorCode,
                out var paramNameString, out var messageString))
        {
            throw new InvalidArgumentException(errorCode.Value, messageString);
        }

        SettingsDatabaseService.UpdateSetting(context, accessControlPolicyConfig, SettingsNames.AccessControlPolicyConfig, true);
    }

    public AccessControlPolicyConfigView GetAccessControlPolicyConfig(ApplicationDbContext context)
    {
        var accessControlPolicyConfig = SettingsDatabaseService.FindSettingByName<AccessControlPolicyConfig>(context,
            SettingsNames.AccessControlPolicyConfig);

        if (accessControlPolicyConfig == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundPasswordSecurityConfigSetting);
        }

        return new AccessControlPolicyConfigView(accessControlPolicyConfig);
    }

    /// <summary>
    /// Checks that the port fits an unsigned 16-bit value, stores host and port on the existing
    /// setting, then tells the consistency manager, passing the view.
    /// </summary>
    public async Task SetPrintServerConfigAsync(ApplicationDbContext context, PrintServerConfigView printServerConfigView)
    {
        if (printServerConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullPrintServerConfig, nameof(printServerConfigView));
        }

        // The range is 0 to 65535: 65536 and -1 are rejected, and 0 passes because UInt16.MinValue
        // is 0.
        if (printServerConfigView.Port < UInt16.MinValue || printServerConfigView.Port > UInt16.MaxValue)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidPrintServerConfigPort, nameof(PrintServerConfig.Port));
        }
        
        var printServerConfig = SettingsDatabaseService.FindSettingByName<PrintServerConfig>(context, SettingsNames.PrintServerConfig);

        if (printServerConfig is null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundPrintServerConfigSetting);
        }

        printServerConfig.Host = printServerConfigView.Host;
        printServerConfig.Port = printServerConfigView.Port;

        SettingsDatabaseService.UpdateSetting(context, printServerConfig, SettingsNames.PrintServerConfig, true);
        // Awaited after UpdateSetting, so the consistency manager hears of the change only once it
        // has been handed to the store.
        await ConsistencyManager.OnUpdatePrintServerConfigAsync(printServerConfigView);
    }

    public PrintServerConfigView GetPrintServerConfig(ApplicationDbContext context)
    {
        var printServerConfig = SettingsDatabaseService.FindSettingByName<PrintServerConfig>(context, SettingsNames.PrintServerConfig);

        if (printServerConfig is null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundPrintServerConfigSetting);
        }

        return new PrintServerConfigView(printServerConfig);
    }

    /// <summary>
    /// Gathers every setting into one view for display. Problems reading the store are collected in
    /// errors rather than thrown. Logging-service sections are fetched only when the health check
    /// does not mark that service down, and any collected errors trigger a browser notification
    /// before returning.
    /// </summary>
    public async Task<SettingsConfigView> GetAllSettingsConfigAsync(ApplicationDbContext context)
    {
        var errors = new List<SettingRetrievalError>();
        // The errors list is passed to GetAllSettings to be filled; the same list later receives a
        // front-end login timeout failure.
        var settings = SettingsDatabaseService.GetAllSettings(context, errors);

        // Each section becomes null when its stored setting is null, so one missing setting does
        // not block the rest. Identity and SAML settings come from their own services and are
        // awaited inside the initializer; exceptions from them are not caught here.
        var settingsConfigView = new SettingsConfigView
        {
            MobiControlConfigView = settings.MobiControlConfig == null
                ? null
                : new MobiControlConfigView(settings.MobiControlConfig),
            LicenseNotificationConfigView = settings.LicenseNotificationConfig == null
                ? null
                : new LicenseNotificationConfigView(settings.LicenseNotificationConfig),
            EmailServerConfigView = settings.EmailServiceConfig == null
                ? null
                : new EmailServerConfigView(settings.EmailServiceConfig),
            RegistryServiceConfigView = settings.RegistryServiceConfig == null
                ? null
                : new RegistryServiceConfigView(settings.RegistryServiceConfig),
            SmsConfigView =
                settings.SmsConfig == null ? null : new SMSConfigView(settings.SmsConfig),
            SnapConfigView = settings.SnapConfig == null ? null : new SnapConfigView(settings.SnapConfig),
            TransactionTimeoutConfigView = settings.TransactionTimeoutConfig == null
                ? null
                : new TransactionTimeoutConfigView(settings.TransactionTimeoutConfig),
            ConnectionPingIntervalConfigView = settings.ConnectionPingIntervalConfig == null
                ? null
                : new ConnectionPingIntervalConfigView(settings.ConnectionPingIntervalConfig),
            MeasurementSystemConfigView = settings.MeasurementSystemConfig == null
                ? null
                : new MeasurementSystemConfigView(settings.MeasurementSystemConfig),
            PasswordSecurityConfigView = settings.PasswordSecurityConfig == null
                ? null
                : new PasswordSecurityConfigView(settings.PasswordSecurityConfig),
            GlobalProxyConfigView = settings.GlobalProxyConfig == null
                ? null
                : new GlobalProxyConfigView(settings.GlobalProxyConfig),
            XsightConfigView = settings.XsightConfig == null ? null : new XsightConfigView(settings.XsightConfig),
            GoogleCloudPubSubConfigView = settings.GoogleCloudPubSubConfig == null ? null : new GoogleCloudPubSubConfigView(settings.GoogleCloudPubSubConfig),
            DeviceLogsConfigView = settings.DeviceLogsConfig == null ? null : new DeviceLogsConfigView(settings.DeviceLogsConfig),
            IdentitySettingsView = await IdentityService.GetSettingsAsync(context).ConfigureAwait(false),
            SlackConfigView = settings.SlackConfig == null ? null : new SlackConfigView(settings.SlackConfig),
            AuditLogConfigView = settings.AuditLogConfig == null ? null : new AuditLogConfigView(settings.AuditLogConfig),
            SAMLSettingsView = await ISAMLService.GetEnabledSamlSettingsAsync(context).ConfigureAwait(false),
            AccessControlPolicyConfigView = settings.AccessControlPolicyConfig == null
                ? null
                : new AccessControlPolicyConfigView(settings.AccessControlPolicyConfig),
            ExternalPermissionCacheLifetimeConfigView = settings.ExternalPermissionCacheLifetimeConfig == null
                ? null
                : new ExternalPermissionCacheLifetimeConfigView(settings.ExternalPermissionCacheLifetimeConfig),
            PrintServerConfigView = settings.PrintServerConfig == null ? null : new PrintServerConfigView(settings.PrintServerConfig),
            DatabaseConfigView = GetDatabaseConfig()
        };

        // Becomes true when the logging service is reported down or a call to it fails; it fills
        // the same constructor slot of the truncation view that GetDatabaseTruncationConfigAsync
        // fills with loggingServiceUnreachable.
        var isHealthy = false;
        var healthStatus = HealthCheckService.GetHealthStatus();
        var loggingHealthState =
            healthStatus?.SubComponentHealthStates?.FirstOrDefault(x => x.ComponentType == ComponentType.LoggingService);
        // No logging-service entry, or a null health status, counts as reachable, so the calls are
        // tried. An entry with Status false skips them and leaves LoggingConfigView and
        // SyslogConfigView unset.
        if (loggingHealthState == null || loggingHealthState.Status)
        {
            try
            {
                // A failure in either call is logged at debug level and not added to errors; if
                // the first call fails, SyslogConfigView is not fetched.
                settingsConfigView.LoggingConfigView = await GetLoggingConfigAsync(context).ConfigureAwait(false);
                settingsConfigView.SyslogConfigView = await GetSyslogConfigAsync(context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                isHealthy = true;
                Log.Debug("Failed to get settings from Logging Service: {EMessage}", ex.Message);
            }
        }
        else
        {
            isHealthy = true;
        }

        // Unlike GetDatabaseTruncationConfigAsync, this path does not compare or sync the
        // truncation config with the logging service.
        settingsConfigView.DatabaseTruncationConfigView = settings.DatabaseTruncationConfig == null
            ? null
            : new DatabaseTruncationConfigView(settings.DatabaseTruncationConfig, isHealthy);

        try
        {
            // A failure here does not abort the whole response; it is recorded under the
            // AutoLogoutConfig name.
            settingsConfigView.FeLoginTimeoutConfigView = await GetFeLoginTimeoutConfig(context).ConfigureAwait(false);
        }
        catch (Exception ex)
        { 
            Log.Error(ex, "Fail to retrieve AutoLogoutConfig");
            errors.Add(new SettingRetrievalError(nameof(AutoLogoutConfig), ErrorCode.FailedToRetrieveSetting));
        }

        // One notification carries all collected errors; with none, nothing is sent.
        if (errors.Any())
        {
            BrowserNotificationService.SendSettingsCorruptedNotifcation(errors);
        }

        return settingsConfigView;
    }

    #region Helper Methods

    /// <summary>
    /// Resets the notification defaults for a license: the threshold becomes 1 percent of the
    /// device limit, truncated, and the types become Alert only. A missing config is logged and
    /// ignored, and a config the user has edited is left alone.
    /// </summary>
    public void UpdateLicenseNotificationConfig(ApplicationDbContext applicationDbContext,
        License license)
    {
        var licenseNotificationConfig = SettingsDatabaseService.FindSettingByName<LicenseNotificationConfig>(
            applicationDbContext, SettingsNames.LicenseNotificationConfigName);
        if (licenseNotificationConfig == null)
        {
            Log.Error("Could not set the threshold as LicenseNotificationConfigName is null");
            return;
        }

        if (licenseNotificationConfig.UpdatedByUser)
        {
            return;
        }

        // The cast truncates toward zero: a limit of 250 gives 2.5 and stores 2, 1000 gives 10,
        // and any limit under 100 gives 0.
        licenseNotificationConfig.DevicesRemainingThreshold = (int)(license.DeviceLimit * 0.01);
        // Replaces the whole type list, dropping any SMS, mail or Slack selection.
        licenseNotificationConfig.LicenseNotificationTypeEnums = new List<LicenseNotificationTypeEnum>
        {
            LicenseNotificationTypeEnum.Alert
        };
        
        // Cache cleared so GetLicenseNotificationConfig reloads the new defaults.
        LicenseNotificationConfigCache = null;
        SettingsDatabaseService.UpdateSetting(applicationDbContext, licenseNotificationConfig,
            SettingsNames.LicenseNotificationConfigName, true);
    }

    /// <summary>
    /// Copies the view onto the stored registry entity. Enabled is always copied; the other fields
    /// only when enabled, after ValidateRegistryServiceConfig. A blank password or client secret
    /// keeps the stored value, and the certificate is replaced only when a new file passes
    /// ValidateInputCertificate.
    /// </summary>
    private void UpdateRegistryServiceConfig(RegistryServiceConfigView inputConfigView,
        RegistryServiceConfig registryServiceConfig)
    {
        registryServiceConfig.Enabled = inputConfigView.Enabled;

        // If Registry service Config is enabled, validate and save updated configuration otherwise simply save the Enabled status to false.
        if (inputConfigView.Enabled)
        {
            ValidateRegistryServiceConfig(inputConfigView, registryServiceConfig);

            registryServiceConfig.Url = inputConfigView.Url;
            registryServiceConfig.UserName = inputConfigView.UserName;
            registryServiceConfig.Password = string.IsNullOrWhiteSpace(inputConfigView.Password?.Secret)
                ? registryServiceConfig.Password
                : inputConfigView.Password.Secret;
            registryServiceConfig.ClientId = inputConfigView.ClientId;

            registryServiceConfig.ClientSecret = string.IsNullOrWhiteSpace(inputConfigView.ClientSecret?.Secret)
                ? registryServiceConfig.ClientSecret
                : inputConfigView.ClientSecret.Secret;

            // Without a new file, the stored certificate data and name remain as they were.
            if (inputConfigView.CertificateFile != null)
            {
                ValidateInputCertificate(inputConfigView.CertificateFile);

                registryServiceConfig.CertificateBase64 = inputConfigView.CertificateFile.Content;
                registryServiceConfig.CertificateFileName = inputConfigView.CertificateFile.Name;
            }
        }
    }

    /// <summary>
    /// Trims trailing slashes from the view's Url in place, then requires an absolute http or https
    /// URL, a user name, a client id, and a password and client secret present either in the view
    /// or already stored. The trimmed Url is what the callers copy afterwards.
    /// </summary>
    private void ValidateRegistryServiceConfig(RegistryServiceConfigView inputConfigView,
        RegistryServiceConfig registryServiceConfig)
    {
        // TrimEnd removes every trailing slash, so a Url ending in two slashes loses both.
        inputConfigView.Url = inputConfigView.Url.TrimEnd('/');
        if (!IsValidUrl(inputConfigView.Url))
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidUrl, nameof(inputConfigView.Url));
        }

        // A stored password or client secret satisfies the requirement when the view sends none;
        // user name and client id must come from the view.
        if (string.IsNullOrEmpty(inputConfigView.UserName) ||
            (string.IsNullOrEmpty(inputConfigView.Password?.Secret) && string.IsNullOrEmpty(registryServiceConfig.Password)) ||
            string.IsNullOrEmpty(inputConfigView.ClientId) ||
            (string.IsNullOrEmpty(inputConfigView.ClientSecret?.Secret) && string.IsNullOrEmpty(registryServiceConfig.ClientSecret))
        )
        {
            throw new InvalidArgumentException(
                ErrorCode.SettingsInvalidRegistryServiceConfig,
                nameof(inputConfigView),
                "One or more required field in inputConfigView are not provided."
            );
        }
    }

    /// <summary>
    /// Merges the view with the stored Pub/Sub config field by field, each blank view field falling
    /// back to the stored one. All four values must end up non-blank whether or not the config is
    /// enabled; the result is a new object with Enabled taken from the view.
    /// </summary>
    private static GoogleCloudPubSubConfig ValidateGoogleCloudPubSubConfigFields(
        GoogleCloudPubSubConfigView googleCloudPubSubConfigView,
        GoogleCloudPubSubConfig existingConfig)
    {
        if (googleCloudPubSubConfigView is null)
        {
            throw new InvalidArgumentException(
                ErrorCode.SettingsNullGoogleCloudPubSubConfig,
                nameof(googleCloudPubSubConfigView)
            );
        }
        // A new key file arrives base64 encoded and is decoded to a UTF-8 JSON string; with no
        // file content the stored key is reused. existingConfig may be null, in which case each
        // fallback is null.
        var serviceAccountKeyJson = string.IsNullOrWhiteSpace(googleCloudPubSubConfigView.ServiceAccountKeyJsonFile?.Content)
            ? existingConfig?.ServiceAccountKeyJson
            : googleCloudPubSubConfigView.ServiceAccountKeyJsonFile.ContentFromBase64ToUtf8String();
        
        var projectId = string.IsNullOrWhiteSpace(googleCloudPubSubConfigView.ProjectId)
            ? existingConfig?.ProjectId
            : googleCloudPubSubConfigView.ProjectId;
        
        var printerEventTopicId = string.IsNullOrWhiteSpace(googleCloudPubSubConfigView.PrinterEventTopicId)
            ? existingConfig?.PrinterEventTopicId
            : googleCloudPubSubConfigView.PrinterEventTopicId;

        var healthEventTopicId = string.IsNullOrWhiteSpace(googleCloudPubSubConfigView.HealthEventTopicId)
            ? existingConfig?.HealthEventTopicId
            : googleCloudPubSubConfigView.HealthEventTopicId;

        // With no stored config the view must supply every field; one blank value throws
        // SettingsInvalidGoogleCloudPubSubConfig.
        if (string.IsNullOrWhiteSpace(serviceAccountKeyJson) ||
            string.IsNullOrWhiteSpace(projectId) ||
            string.IsNullOrWhiteSpace(printerEventTopicId) ||
            string.IsNullOrWhiteSpace(healthEventTopicId))
        {
            throw new InvalidArgumentException(
                ErrorCode.SettingsInvalidGoogleCloudPubSubConfig,
                nameof(googleCloudPubSubConfigView)
            );
        }

        return new GoogleCloudPubSubConfig
        {
            ServiceAccountKeyJson = serviceAccountKeyJson,
            ProjectId = projectId,
            PrinterEventTopicId = printerEventTopicId,
            HealthEventTopicId = healthEventTopicId,
            Enabled = googleCloudPubSubConfigView.Enabled,
        };
    }

    /// <summary>
    /// Copies the view onto the stored XSight entity. Enabled is always copied; when enabled, a
    /// valid Url, credentials, a certificate from the view or the store and a parsable
    /// ReporterPublicGuid are required before any other field changes.
    /// </summary>
    private void UpdateXsightConfig(XsightConfigView xsightConfigView, XsightConfig xsightConfig)
    {
        if (xsightConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullXsightConfig, nameof(xsightConfigView));
        }

        xsightConfig.Enabled = xsightConfigView.Enabled;

        // If XSight Config is enabled, validate and save updated configuration otherwise simply save the Enabled status to false.
        if (xsightConfigView.Enabled)
        {
            if (!IsValidUrl(xsightConfigView.Url))
            {
                throw new InvalidArgumentException(ErrorCode.SettingsInvalidUrl, nameof(xsightConfigView.Url));
            }

            // A secret or certificate counts as present when the view sends one or the entity
            // already holds one; ReporterPublicGuid must parse as a Guid.
            if (string.IsNullOrEmpty(xsightConfigView.UserName) ||
                (string.IsNullOrEmpty(xsightConfigView.Password?.Secret) && string.IsNullOrEmpty(xsightConfig.Password)) ||
                string.IsNullOrEmpty(xsightConfigView.ClientId) ||
                (string.IsNullOrEmpty(xsightConfigView.ClientSecret?.Secret) && string.IsNullOrEmpty(xsightConfig.ClientSecret)) ||
                (xsightConfigView.CertificateFile is null && string.IsNullOrWhiteSpace(xsightConfig.CertificateBase64)) ||
                !Guid.TryParse(xsightConfigView.ReporterPublicGuid, out _)
               )
            {
                throw new InvalidArgumentException(
                    ErrorCode.SettingsInvalidXsightConfig,
                    nameof(xsightConfigView),
                    "One or more required field in xsightConfigView are not provided."
                );
            }
            // The thumbprint returned by the certificate check names the certificate file: the
            // thumbprint plus .cer inside the XSight certificate directory.
            if (xsightConfigView.CertificateFile is not null)
            {
                var thumbprint = ValidateInputCertificate(xsightConfigView.CertificateFile);

                xsightConfig.CertificateFileName = xsightConfigView.CertificateFile.Name;
                xsightConfig.CertificateBase64 = xsightConfigView.CertificateFile.Content;
                xsightConfig.CertificateFilePath = Path.Combine(Paths.GetPathXsightCertificate(), $"{thumbprint}.cer");
            }

            // Url is stored as given, without the trailing-slash trimming that the registry and
            // MobiControl paths apply.
            xsightConfig.Url = xsightConfigView.Url;
            xsightConfig.UserName = xsightConfigView.UserName;
            xsightConfig.Password = string.IsNullOrWhiteSpace(xsightConfigView.Password?.Secret)
                ? xsightConfig.Password
                : xsightConfigView.Password.Secret;
            xsightConfig.ClientId = xsightConfigView.ClientId;
            xsightConfig.ClientSecret = string.IsNullOrWhiteSpace(xsightConfigView.ClientSecret?.Secret)
                ? xsightConfig.ClientSecret
                : xsightConfigView.ClientSecret.Secret;
            xsightConfig.GroupId = xsightConfigView.GroupId;
            xsightConfig.ReporterPublicGuid = xsightConfigView.ReporterPublicGuid;
        }
    }

    /// <summary>
    /// Copies the view onto the stored MobiControl entity. When enabled it requires a valid URL,
    /// user name and client id, plus a password, client secret and certificate present in the view
    /// or already stored; it then replaces the certificate if a new file came and fills the
    /// remaining fields.
    /// </summary>
    private void UpdateMobiControlConfig(MobiControlConfigView mobiControlConfigView, MobiControlConfig mobiControlConfig)
    {
        if (mobiControlConfigView == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullMobiControlConfig, nameof(mobiControlConfigView));
        }

        mobiControlConfig.Enabled = mobiControlConfigView.Enabled;

        // If MC Config is enabled, validate and save updated configuration otherwise simply save the Enabled status to false.
        if (mobiControlConfigView.Enabled)
        {
            if (!IsValidUrl(mobiControlConfigView.Url))
            {
                throw new InvalidArgumentException(ErrorCode.SettingsInvalidUrl, nameof(mobiControlConfigView.Url));
            }

            if (string.IsNullOrEmpty(mobiControlConfigView.UserName) ||
                (string.IsNullOrEmpty(mobiControlConfigView.Password?.Secret) && string.IsNullOrEmpty(mobiControlConfig.Password)) ||
                string.IsNullOrEmpty(mobiControlConfigView.ClientId) ||
                (string.IsNullOrEmpty(mobiControlConfigView.ClientSecret?.Secret) && string.IsNullOrEmpty(mobiControlConfig.ClientSecret)) ||
                (mobiControlConfigView.CertificateFile == null && string.IsNullOrWhiteSpace(mobiControlConfig.CertificateBase64))
            )
            {
                throw new InvalidArgumentException(
                    ErrorCode.SettingsInvalidMobiControlConfig,
                    nameof(mobiControlConfigView),
                    "One or more required field in mobiControlConfigView are not provided."
                );
            }

            if (mobiControlConfigView.CertificateFile != null)
            {
                ValidateInputCertificate(mobiControlConfigView.CertificateFile);

                mobiControlConfig.CertificateBase64 = mobiControlConfigView.CertificateFile.Content;
                mobiControlConfig.CertificateFileName = mobiControlConfigView.CertificateFile.Name;
            }

            // Trailing slashes are stripped after validation, so a Url ending in slashes passes
            // IsValidUrl and is saved without them.
            mobiControlConfig.Url = mobiControlConfigView.Url.TrimEnd('/');
            mobiControlConfig.UserName = mobiControlConfigView.UserName;
            mobiControlConfig.Password = string.IsNullOrWhiteSpace(mobiControlConfigView.Password?.Secret)
                ? mobiControlConfig.Password
                : mobiControlConfigView.Password.Secret;
            mobiControlConfig.ClientId = mobiControlConfigView.ClientId;
            mobiControlConfig.ClientSecret = string.IsNullOrWhiteSpace(mobiControlConfigView.ClientSecret?.Secret)
                ? mobiControlConfig.ClientSecret
                : mobiControlConfigView.ClientSecret.Secret;
        }
    }

    /// <summary>
    /// Copies the view onto the stored email entity. When enabled it needs a non-null Host and
    /// FromAddress, then per authentication type checks the required credentials and clears the
    /// ones that type does not use. Shared fields are copied only after the switch succeeds; when
    /// disabled only Enabled changes.
    /// </summary>
    private static void UpdateEmailServerConfig(EmailServerConfigView emailServerConfigView,
        EmailServerConfig emailServerConfig)
    {
        if (emailServerConfigView == null)
        {
            throw new InvalidArgumentException(
                ErrorCode.SettingsNullEmailSeverConfig,
                nameof(EmailServerConfigView)
            );
        }

        emailServerConfig.Enabled = emailServerConfigView.Enabled;
        if (emailServerConfigView.Enabled)
        {
            // Only null is rejected here; an empty Host or FromAddress passes.
            if (emailServerConfigView.Host == null)
            {
                throw new InvalidArgumentException(ErrorCode.SettingsNullEmailSeverHost, nameof(emailServerConfigView.Host));
            }

            if (emailServerConfigView.FromAddress == null)
            {
                throw new InvalidArgumentException(ErrorCode.SettingsNullEmailFromAddress, nameof(emailServerConfigView.FromAddress));
            }

            switch (emailServerConfigView.AuthenticationType)
            {
                // No authentication: every credential field is cleared.
                case EmailAuthenticationType.None:
                {
                    emailServerConfig.Username = null;
                    emailServerConfig.Password = null;
                    emailServerConfig.ClientId = null;
                    emailServerConfig.TenantId = null;
                    emailServerConfig.ClientSecret = null;
                    emailServerConfig.RefreshToken = null;
                    break;
                }
                case EmailAuthenticationType.Basic:
                {
                    // Basic: a blank password keeps the stored one; user name and resolved
                    // password must be non-blank, and every OAuth field is cleared.
                    var resolvedPassword = string.IsNullOrWhiteSpace(emailServerConfigView.Password?.Secret)
                        ? emailServerConfig.Password
                        : emailServerConfigView.Password.Secret;
                    
                    if (string.IsNullOrWhiteSpace(emailServerConfigView.Username) ||
                        string.IsNullOrWhiteSpace(resolvedPassword))
                    {
                        throw new InvalidArgumentException(ErrorCode.SettingsInvalidEmailServerCredential, nameof(EmailServerConfigView));
                    }

                    emailServerConfig.Username = emailServerConfigView.Username;
                    emailServerConfig.Password = resolvedPassword;
                    emailServerConfig.ClientId = null;
                    emailServerConfig.TenantId = null;
                    emailServerConfig.ClientSecret = null;
                    emailServerConfig.RefreshToken = null;
                    break;
                }
                case EmailAuthenticationType.Office365:
                {
                    // Office365: the client secret falls back to the stored one; user name, client
                    // id, tenant id and resolved secret are required, and Password and
                    // RefreshToken are cleared.
                    var resolvedClientSecret = string.IsNullOrWhiteSpace(emailServerConfigView.ClientSecret?.Secret) 
                        ? emailServerConfig.ClientSecret : emailServerConfigView.ClientSecret.Secret;
                    
                    if (string.IsNullOrWhiteSpace(emailServerConfigView.Username) ||
                        string.IsNullOrWhiteSpace(emailServerConfigView.ClientId) ||
                        string.IsNullOrWhiteSpace(emailServerConfigView.TenantId) ||
                        string.IsNullOrWhiteSpace(resolvedClientSecret))
                    {
                        throw new InvalidArgumentException(ErrorCode.SettingsInvalidEmailServerCredential, nameof(EmailServerConfigView));
                    }

                    emailServerConfig.Username = emailServerConfigView.Username;
                    emailServerConfig.Password = null;
                    emailServerConfig.ClientId = emailServerConfigView.ClientId;
                    emailServerConfig.TenantId = emailServerConfigView.TenantId;
                    emailServerConfig.ClientSecret = resolvedClientSecret;
                    emailServerConfig.RefreshToken = null;
                    break;
                }
                case EmailAuthenticationType.GoogleModern:
                {
                    // GoogleModern: both client secret and refresh token fall back to stored
                    // values; tenant id and password are cleared.
                    var resolvedClientSecret = string.IsNullOrWhiteSpace(emailServerConfigView.ClientSecret?.Secret) 
                        ? emailServerConfig.ClientSecret : emailServerConfigView.ClientSecret.Secret;
                    
                    var resolvedRefreshToken = string.IsNullOrWhiteSpace(emailServerConfigView.RefreshToken?.Secret) 
                        ? emailServerConfig.RefreshToken : emailServerConfigView.RefreshToken.Secret;
                    
                    if (string.IsNullOrWhiteSpace(emailServerConfigView.Username) ||
                        string.IsNullOrWhiteSpace(emailServerConfigView.ClientId) ||
                        string.IsNullOrWhiteSpace(resolvedRefreshToken) ||
                        string.IsNullOrWhiteSpace(resolvedClientSecret))
                    {
                        throw new InvalidArgumentException(ErrorCode.SettingsInvalidEmailServerCredential, nameof(EmailServerConfigView));
                    }

                    emailServerConfig.Username = emailServerConfigView.Username;
                    emailServerConfig.ClientId = emailServerConfigView.ClientId;
                    emailServerConfig.ClientSecret = resolvedClientSecret;
                    emailServerConfig.RefreshToken = resolvedRefreshToken;
                    emailServerConfig.Password = null;
                    emailServerConfig.TenantId = null;
                    break;
                }
                // Any other enum value is rejected, with the type named in the message.
                default:
                    throw new InvalidArgumentException(ErrorCode.SettingsInvalidEmailServerCredential, nameof(EmailServerConfigView),
                        $"Unexpected email authentication type {emailServerConfigView.AuthenticationType}");
            }

            // Reached only after the switch has checked the credentials, so a rejected type or
            // credential leaves these fields unchanged.
            emailServerConfig.AuthenticationType = emailServerConfigView.AuthenticationType;
            emailServerConfig.Host = emailServerConfigView.Host;
            emailServerConfig.Port = emailServerConfigView.Port;
            emailServerConfig.EnableSsl = emailServerConfigView.EnableSsl;
            emailServerConfig.FromAddress = emailServerConfigView.FromAddress;
            emailServerConfig.FromDisplayName = emailServerConfigView.FromDisplayName;
        }
    }

    /// <summary>
    /// True only for absolute http or https URLs; relative paths, null and other schemes such as
    /// ftp return false.
    /// </summary>
    private bool IsValidUrl(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uriResult) && 
               (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
    }

    /// <summary>
    /// Decodes the uploaded base64 content and reads its thumbprint, turning bad input into
    /// InvalidArgumentException: non-base64 text gives InvalidCertificateFile, and a cryptographic
    /// failure while reading the certificate gives CertificatePasswordIncorrect. Of the callers in
    /// this class, only UpdateXsightConfig uses the returned thumbprint.
    /// </summary>
    private string ValidateInputCertificate(FileView certificateFile)
    {
        try
        {
            var certFileData = certificateFile.ContentFromBase64ToBytes();
            var thumbprint = CertificateUtilities.GetThumbprintFromCertificateData(certFileData);
            return thumbprint;
        }
        catch (FormatException e)
        {
            Log.Error(e, "File type content is not base64 encoding string, failed to process.");
            throw new InvalidArgumentException(ErrorCode.InvalidCertificateFile, nameof(certificateFile.Content));
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
            Log.Error(e, "Certificate password is incorrect");
            throw new InvalidArgumentException(ErrorCode.CertificatePasswordIncorrect, nameof(certificateFile));
        }        
    }

    /// <summary>
    /// Requires a non-null view, message format and protocol values that are defined members of
    /// their enums, and a non-blank server address; ServerPort is not checked here.
    /// </summary>
    private void VerifySyslogConfig(SyslogConfigView syslogConfigView)
    {
        if (syslogConfigView is null)
        {
            throw new InvalidArgumentException(
                ErrorCode.SettingsNullSyslogConfig, 
                nameof(syslogConfigView)
            );
        }
        
        // Enum.IsDefined rejects numeric values that cast into the enum but match no named member.
        if (!Enum.IsDefined(typeof(SyslogMessageFormat), syslogConfigView.SyslogMessageFormat))
        {
            throw new InvalidArgumentException(
                ErrorCode.SettingsInvalidSyslogMessageFormat, 
                nameof(syslogConfigView.SyslogMessageFormat)
            );
        }
        
        if (!Enum.IsDefined(typeof(SyslogProtocol), syslogConfigView.SyslogProtocol))
        {
            throw new InvalidArgumentException(
                ErrorCode.SettingsInvalidSyslogProtocol, 
                nameof(syslogConfigView.SyslogProtocol)
            );
        }
        
        if (string.IsNullOrWhiteSpace(syslogConfigView.ServerAddress))
        {
            throw new InvalidArgumentException(
                ErrorCode.SettingsInvalidSyslogServerAddress, 
                nameof(syslogConfigView.ServerAddress)
            );
        }
    }

    /// <summary>
    /// Requires an absolute http or https ServerAddress and a bot token; with token rotation it
    /// also needs a client id and a client secret from the view or already stored.
    /// </summary>
    private void ValidateSlackConfig(SlackConfigView inputConfigView, SlackConfig slackConfig)
    {
        if (string.IsNullOrWhiteSpace(inputConfigView.ServerAddress) || !IsValidUrl(inputConfigView.ServerAddress))
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidUrl, nameof(inputConfigView.ServerAddress));
        }

        if (string.IsNullOrEmpty(inputConfigView.BotToken))
        {
            throw new InvalidArgumentException(
                ErrorCode.SettingsInvalidSlackConfig,
                nameof(SlackConfigView),
                "One or more required field in SlackConfigView are not provided."
            );
        }

        if (inputConfigView.UseTokenRotation)
        {
            if (string.IsNullOrEmpty(inputConfigView.ClientId) || 
                (string.IsNullOrEmpty(inputConfigView.ClientSecret?.Secret) && string.IsNullOrEmpty(slackConfig.ClientSecret)))
            {
                throw new InvalidArgumentException(
                    ErrorCode.SettingsInvalidSlackConfig,
                    nameof(SlackConfigView),
                    "One or more required field in SlackConfigView are not provided."
                );
            }
        }        
    }

    /// <summary>
    /// Copies the view onto the stored Slack entity. Enabled is always copied; when enabled and
    /// valid, the address is normalised, the rotation credentials are set or cleared, and the
    /// stored tokens are reset if the bot token changed.
    /// </summary>
    private void UpdateSlackConfig(SlackConfigView inputConfigView, SlackConfig slackConfig)
    {
        slackConfig.Enabled = inputConfigView.Enabled;

        // If Slack Config is enabled, validate and save updated configuration otherwise simply save the Enabled status to false.
        if (inputConfigView.Enabled)
        {
            ValidateSlackConfig(inputConfigView, slackConfig);

            // Adds one trailing slash when it is missing: an address ending in /api becomes /api/,
            // and one already ending in a slash is kept.
            slackConfig.ServerAddress = inputConfigView.ServerAddress.EndsWith("/")
                ? inputConfigView.ServerAddress : inputConfigView.ServerAddress + "/";
            slackConfig.UseTokenRotation = inputConfigView.UseTokenRotation;

            if (inputConfigView.UseTokenRotation)
            {
                slackConfig.ClientId = inputConfigView.ClientId;
                slackConfig.ClientSecret = string.IsNullOrWhiteSpace(inputConfigView.ClientSecret?.Secret)
                    ? slackConfig.ClientSecret
                    : inputConfigView.ClientSecret.Secret;
            }
            else
            {
                // Without rotation, the client credentials are cleared from the entity.
                slackConfig.ClientId = null;
                slackConfig.ClientSecret = null;
            }

            // A new bot token replaces the access token and drops the refresh token; resubmitting
            // the same token keeps both.
            if (slackConfig.BotToken != inputConfigView.BotToken)
            {
                slackConfig.BotToken = inputConfigView.BotToken;
                slackConfig.AccessToken = slackConfig.BotToken;
                slackConfig.RefreshToken = null;
            }
        }
    }

    /// <summary>
    /// Checks one truncation section only when it is enabled: size in GB and time value must both
    /// be positive. settingName picks the error code, and an unknown name throws ArgumentException
    /// from inside the switch, reached only once a value has failed.
    /// </summary>
    private static void ValidateTruncationSettings(TruncationSettings truncationSettings, string settingName)
    {
        if (truncationSettings.Enabled)
        {
            if (truncationSettings.SizeInGb <= 0)
            {
                throw new InvalidArgumentException(
                    settingName switch
                    {
                        nameof(DatabaseTruncationConfig.SystemLogs) => ErrorCode.InvalidLogTruncationSize,
                        nameof(DatabaseTruncationConfig.AuditHistory) =>
                            ErrorCode.InvalidAuditHistoryTruncationSize,
                        nameof(DatabaseTruncationConfig.DeviceHistory) =>
                            ErrorCode.InvalidStateHistoryTruncationSize,
                        nameof(DatabaseTruncationConfig.RuleHistory) =>
                            ErrorCode.InvalidRuleHistoryTruncationSize,
                        nameof(DatabaseTruncationConfig.DeviceCertsHistory) =>
                            ErrorCode.InvalidDeviceCertsHistoryTruncationSize,
                        _ => throw new ArgumentException($"Unknown truncation setting name {settingName}")
                    }, nameof(TruncationSettings.SizeInGb), "Invalid Truncation size for " + settingName);
            }

            // The time check uses the same name-to-code mapping as the size check, with the
            // time-specific codes.
            if (truncationSettings.TimeValue <= 0)
            {
                throw new InvalidArgumentException(
                    settingName switch
                    {
                        nameof(DatabaseTruncationConfig.SystemLogs) => ErrorCode.InvalidLogTruncationTime,
                        nameof(DatabaseTruncationConfig.AuditHistory) =>
                            ErrorCode.InvalidAuditHistoryTruncationTime,
                        nameof(DatabaseTruncationConfig.DeviceHistory) =>
                            ErrorCode.InvalidStateHistoryTruncationTime,
                        nameof(DatabaseTruncationConfig.RuleHistory) => ErrorCode
                            .InvalidRuleHistoryTruncationTime,
                        nameof(DatabaseTruncationConfig.DeviceCertsHistory) =>
                            ErrorCode.InvalidDeviceCertsHistoryTruncationTime,
                        _ => throw new ArgumentException($"Unknown truncation setting name {settingName}")
                    }, nameof(TruncationSettings.TimeValue), "Invalid Truncation time for " + settingName);
            }
        }
    }
    #endregion
}
