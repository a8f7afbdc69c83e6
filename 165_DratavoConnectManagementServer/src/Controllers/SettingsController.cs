using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using FeatureGateAttribute = Microsoft.FeatureManagement.Mvc.FeatureGateAttribute;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// HTTP endpoints under api/settings. Each action hands the request's DatabaseContext and body
    /// to a service and returns 200 with no body or with the returned view. Writes require
    /// GlobalSettings Update. Several reads carry ConnectAuthorize with no permission type, so they
    /// are not limited to GlobalSettings Read. Keep that split in mind when adding an endpoint.
    /// </summary>
    public class SettingsController : BaseApiController
    {
        /// <summary>
        /// All four services are injected and stored without null checks. The getter-only
        /// properties below are assigned only here.
        /// </summary>
        public SettingsController(ISettingsService settingsService, ISmsService smsService, IGlobalActionFiringService globalActionFiringService, IFeatureToggleService featureToggleService)
        {
            SettingsService = settingsService;
            SMSService = smsService;
            GlobalActionFiringService = globalActionFiringService;
            FeatureToggleService = featureToggleService;
        }

        private ISettingsService SettingsService { get; }
        private ISmsService SMSService { get; }
        private IGlobalActionFiringService GlobalActionFiringService { get; }
        private IFeatureToggleService FeatureToggleService { get; }

        /// <summary>
        ///  Gets the database configuration for the Database.
        /// </summary>
        /// <returns>Returns the Database configuration.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DatabaseConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/database")]
        [HttpGet]
        public IActionResult GetDatabaseConfiguration()
        {
            // This is the only read here that does not pass the request's DatabaseContext to the
            // service.
            return Ok(SettingsService.GetDatabaseConfig());
        }

        /// <summary>
        /// Gets the email server configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <returns>Returns the email server configuration.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(EmailServerConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Internal system errors.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/email-server")]
        [HttpGet]
        public IActionResult GetEmailServerConfig()
        {
            // This read carries ConnectAuthorize without the GlobalSettings Read requirement used
            // by GetDatabaseConfiguration.
            return Ok(SettingsService.GetEmailServerConfig(DatabaseContext));
        }

        /// <summary>
        /// Gets the logging configuration.
        /// </summary>
        /// <returns>Returns the logging configuration.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(LoggingConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/logging")]
        [HttpGet]
        public async Task<IActionResult> GetLoggingConfigAsync()
        {
            var loggingConfigView = await SettingsService.GetLoggingConfigAsync(DatabaseContext);
            return Ok(loggingConfigView);
        }

        /// <summary>
        /// Retrieve configuration data for syslog
        /// </summary>
        /// <returns>Returns syslog configuration.</returns>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SyslogConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/syslog-config")]
        [HttpGet]
        public async Task<IActionResult> GetSyslogConfigAsync()
        {
            // The syslog read is awaited, while the syslog setter is awaited without a context
            // argument.
            var loggingConfigView = await SettingsService.GetSyslogConfigAsync(DatabaseContext);
            return Ok(loggingConfigView);
        }

        /// <summary>
        /// Gets the measurement system configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <returns>Returns the measurement system configuration.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(MeasurementSystemConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/measurement-system")]
        [HttpGet]
        public IActionResult GetMeasurementSystemConfig()
        {
            // Like the email server read, this needs only ConnectAuthorize and no GlobalSettings
            // permission.
            return Ok(SettingsService.GetMeasurementSystemConfig(DatabaseContext));
        }

        /// <summary>
        /// Sets the email server configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="emailServerConfigView">The EmailServerConfigView object containing the email server configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/email-server")]
        [HttpPut]
        [DbContextTransactionFilter]
        public IActionResult SetEmailServerConfig([FromBody] EmailServerConfigView emailServerConfigView)
        {
            // This is the only action in the controller that carries DbContextTransactionFilter.
            // Keep the attribute if the service call is changed to do more than one write on
            // DatabaseContext.
            SettingsService.SetEmailServerConfig(DatabaseContext, emailServerConfigView);
            return Ok();
        }

        /// <summary>
        /// Sets the configuration for the DRATAVO Connect Server's Google Cloud Pub/Sub payload mode.
        /// </summary>
        /// <param name="googleCloudPubSubConfigView">The GoogleCloudPubSubConfigView object containing the configuration.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid config")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/google-cloud/pubsub")]
        [HttpPut]
        public async Task<IActionResult> SetGoogleCloudPubSubConfigAsync([FromBody] GoogleCloudPubSubConfigView googleCloudPubSubConfigView)
        {
            // ASP.NET Core has no synchronization context, so ConfigureAwait(false) does not
            // change where Ok() runs. Adding or dropping it in these actions leaves behaviour the
            // same.
            await SettingsService.SetGoogleCloudPubSubConfigAsync(DatabaseContext, googleCloudPubSubConfigView).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Tests the configuration for the DRATAVO Connect Server's Google Cloud Pub/Sub payload mode.
        /// </summary>
        /// <param name="googleCloudPubSubConfigView">The GoogleCloudPubSubConfigView object containing the configuration.</param>
        /// <returns>Returns nothing on success and an Http BadRequest response if Test Failed.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Credentials are invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/google-cloud/pubsub/test")]
        [HttpPut]
        public async Task<IActionResult> TestGoogleCloudPubSubCredentialsAsync([FromBody] GoogleCloudPubSubConfigView googleCloudPubSubConfigView)
        {
            // The view is passed to the service as a test only. This action never calls the
            // Pub/Sub setter, and any failure reaches the caller as the exception the service
            // throws.
            await SettingsService.TestGoogleCloudPubSubCredentialsWithoutSavingAsync(DatabaseContext, googleCloudPubSubConfigView).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Sets the SMS configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="smsConfigView">The SMSConfigView object containing the SMS configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null SMSConfigView or Invalid email id in SmsConfigView")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/sms")]
        [HttpPut]
        public IActionResult SetSMSConfig([FromBody] SMSConfigView smsConfigView)
        {
            // The SMS settings go through SettingsService, while test sending goes through the
            // separately injected ISmsService.
            SettingsService.SetSMSConfig(DatabaseContext, smsConfigView);
            return Ok();
        }

        /// <summary>
        /// Send a test SMS
        /// </summary>
        /// <param name="recipientPhoneNumber"></param>
        /// <param name="text"></param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "SMS is disabled.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/sms-test")]
        [HttpPost]
        public async Task<IActionResult> TestSMS(string recipientPhoneNumber, string text)
        {
            // Simple-typed parameters without a binding attribute are bound from the route, query
            // string or form, so both the number and the text come from the request URL here. The
            // single number is wrapped in a one-element array because the service takes a list of
            // recipients.
            var smsSentStatus = await SMSService.SendSmsSynchronouslyAsync(new[]
            {
                recipientPhoneNumber
            }, text);
            // Only SendAttempted counts as success. It means a send was attempted, not that the
            // message was delivered.
            if (smsSentStatus == SMSSentStatus.SendAttempted)
            {
                return Ok();
            }
            // Every status other than SendAttempted ends here. It is logged against
            // GlobalConstants.MaxSmsLimit and reported as SmsMaxLimitError, so a new status value
            // would also be reported as the limit error.
            Log.Error("Max SMS limit {MaxSmsLimit} reached", GlobalConstants.MaxSmsLimit);
            throw new FailedServiceCallException(ErrorCode.SmsMaxLimitError);
        }

        /// <summary>
        /// Sets the Xsight configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="xsightConfigView">The XsightConfigView object containing the Xsight configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/xsight")]
        [HttpPut]
        public IActionResult SetXsightConfig([FromBody] XsightConfigView xsightConfigView)
        {
            SettingsService.SetXsightConfig(DatabaseContext, xsightConfigView);
            return Ok();
        }

        /// <summary>
        /// Sets the logging configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="loggingConfig">The loggingConfig object containing the information to be updated.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/logging")]
        [HttpPut]
        public IActionResult SetLoggingConfig([FromBody] LoggingConfigView loggingConfig)
        {
            SettingsService.SetLoggingConfig(DatabaseContext, loggingConfig);
            return Ok();
        }

        /// <summary>
        /// Update the syslog config data
        /// </summary>
        /// <param name="syslogConfig"> Containing the syslog configuration</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/syslog-config")]
        [HttpPut]
        public async Task<IActionResult> SetSyslogConfig([FromBody] SyslogConfigView syslogConfig)
        {
            await SettingsService.SetSyslogConfigAsync(syslogConfig);
            return Ok();
        }

        /// <summary>
        /// Send a syslog message as a test (for testing the connection and configuration of the syslog server)
        /// </summary>
        /// <param name="syslogConfigView"></param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SyslogConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/syslog-test")]
        [HttpPost]
        public async Task<IActionResult> TestSyslog([FromBody] SyslogConfigView syslogConfigView)
        {
            // This is the only action here that requires GlobalSettings Create rather than Read or
            // Update.
            await SettingsService.TestSyslogConnectionAsync(DatabaseContext, syslogConfigView);
            return Ok();
        }

        /// <summary>
        /// Sets the MobiControl configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="mobiControlConfig">The MobiControlConfigView object containing the MobiControl configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/mobicontrol")]
        [HttpPut]
        public IActionResult SetMobiControlConfig([FromBody] MobiControlConfigView mobiControlConfig)
        {
            SettingsService.SetMobiControlConfig(DatabaseContext, mobiControlConfig);
            return Ok();
        }

        /// <summary>
        /// Sets the SNAP configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="snapConfig">The SnapConfigView object containing the SNAP configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/snap")]
        [HttpPut]
        public IActionResult SetSnapConfig([FromBody] SnapConfigView snapConfig)
        {
            SettingsService.SetSnapConfig(DatabaseContext, snapConfig);
            return Ok();
        }

        /// <summary>
        /// Sets the measurement system configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="measurementSystemConfig">The MeasurementSystemConfigView object containing the measurement system configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/measurement-system")]
        [HttpPut]
        public IActionResult SetMeasurementSystemConfig([FromBody] MeasurementSystemConfigView measurementSystemConfig)
        {
            SettingsService.SetMeasurementSystemConfig(DatabaseContext, measurementSystemConfig);
            return Ok();
        }

        /// <summary>
        /// Sets the transaction timeout configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="transactionTimeoutConfig">The TransactionTimeoutConfigView object containing the transaction timeout configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/transaction-timeout")]
        [HttpPut]
        public IActionResult SetTransactionTimeoutConfig([FromBody] TransactionTimeoutConfigView transactionTimeoutConfig)
        {
            SettingsService.SetTransactionTimeoutConfig(DatabaseContext, transactionTimeoutConfig);
            return Ok();
        }

        /// <summary>
        /// Sets the metatransaction timeout configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="transactionTimeoutConfig">The TransactionTimeoutConfigView object containing the metatransaction timeout configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/metatransaction-timeout")]
        [HttpPut]
        public IActionResult SetMetatransactionTimeoutConfig([FromBody] TransactionTimeoutConfigView transactionTimeoutConfig)
        {
            // The transaction and metatransaction timeouts share TransactionTimeoutConfigView.
            // Only the route and the service method pick which setting is written, so keep the
            // route/method pairs matched.
            SettingsService.SetMetatransactionTimeoutConfig(DatabaseContext, transactionTimeoutConfig);
            return Ok();
        }

        /// <summary>
        /// Gets the transaction timeout configuration.
        /// </summary>
        /// <returns>Returns the transaction timeout configuration</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(TransactionTimeoutConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/transaction-timeout")]
        [HttpGet]
        public IActionResult GetTransactionTimeoutConfig()
        {
            return Ok(SettingsService.GetTransactionTimeoutConfig(DatabaseContext));
        }

        /// <summary>
        /// Gets the metatransaction timeout configuration.
        /// </summary>
        /// <returns>Returns the metatransaction timeout configuration.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(TransactionTimeoutConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/metatransaction-timeout")]
        [HttpGet]
        public IActionResult GetMetatransactionTimeoutConfig()
        {
            // Returns the same view type as GetTransactionTimeoutConfig, so clients tell the two
            // apart only by the route they called.
            return Ok(SettingsService.GetMetatransactionTimeoutConfig(DatabaseContext));
        }

        /// <summary>
        /// Sets the connection ping interval configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="connectionPingIntervalConfig">The ConnectionPingIntervalConfigView object containing the connection ping interval configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/conn-ping-interval")]
        [HttpPut]
        public IActionResult SetConnectionPingIntervalConfig([FromBody] ConnectionPingIntervalConfigView connectionPingIntervalConfig)
        {
            SettingsService.SetConnectionPingIntervalConfig(DatabaseContext, connectionPingIntervalConfig);
            return Ok();
        }

        /// <summary>
        /// Gets the connection ping interval configuration.
        /// </summary>
        /// <returns>Returns the connection ping interval configuration</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ConnectionPingIntervalConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/conn-ping-interval")]
        [HttpGet]
        public IActionResult GetConnectionPingIntervalConfig()
        {
            return Ok(SettingsService.GetConnectionPingIntervalConfig(DatabaseContext));
        }

        /// <summary>
        /// Sets the default user role configuration.
        /// </summary>
        /// <param name="defaultRoleConfig">DefaultRoleConfigView with defaultRoleConfig.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/default-user-role")]
        [HttpPut]
        public async Task<IActionResult> SetDefaultUserRole([FromBody] DefaultRoleConfigView defaultRoleConfig)
        {
            // The service call is awaited before 200 is returned, so a failure in it never
            // produces an OK response.
            await SettingsService.SetDefaultRoleConfigView(DatabaseContext, defaultRoleConfig);
            return Ok();
        }

        /// <summary>
        /// Gets unique group names configurational value.
        /// </summary>
        /// <returns>Returns uniqueGroupNames configurational value.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(UniqueGroupNamesConfigView), Description = "On success, return setting value")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/unique-group-names")]
        [HttpGet]
        public IActionResult GetUniqueGroupNamesConfig()
        {
            // This read needs only ConnectAuthorize, while the matching setter requires
            // GlobalSettings Update.
            return Ok(SettingsService.GetUniqueGroupNamesConfigView(DatabaseContext));
        }

        /// <summary>
        /// Set unique group names configurational value.
        /// </summary>
        /// <param name="uniqueGroupNamesConfig">UniqueGroupNamesConfigView with uniqueGroupNamesConfig.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/unique-group-names")]
        [HttpPut]
        public IActionResult SetUniqueGroupNamesConfig([FromBody] UniqueGroupNamesConfigView uniqueGroupNamesConfig)
        {
            SettingsService.SetUniqueGroupNamesConfigView(DatabaseContext, uniqueGroupNamesConfig);
            return Ok();
        }

        /// <summary>
        /// Gets the default role configuration.
        /// </summary>
        /// <returns>Returns the current default role id.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DefaultRoleConfigView), Description = "On success, return role id")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/default-user-role")]
        [HttpGet]
        public IActionResult GetDefaultUserRole()
        {
            return Ok(SettingsService.GetDefaultRoleConfigView(DatabaseContext));
        }

        /// <summary>
        /// Sets the FE refresh token timeout configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="feLoginTimeoutConfigView">The FeLoginTimeoutConfigView object containing the FE timeout configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/fe-refresh-token")]
        [HttpPut]
        public async Task<IActionResult> SetFeLoginTimeoutConfig([FromBody] FeLoginTimeoutConfigView feLoginTimeoutConfigView)
        {
            // The timeout update is awaited in full before responding, so the caller only sees OK
            // after the service call has completed.
            await SettingsService.SetFeLoginTimeoutConfigAsync(DatabaseContext, feLoginTimeoutConfigView).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Gets the database truncation configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <returns>Returns the database truncation configuration.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DatabaseTruncationConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/database-truncation")]
        [HttpGet]
        public async Task<IActionResult> GetDatabaseTruncationConfig()
        {
            // The truncation config is read asynchronously, unlike most reads here, so the service
            // call must finish before the view is returned.
            var databaseTruncationConfigView = await SettingsService.GetDatabaseTruncationConfigAsync(DatabaseContext).ConfigureAwait(false);
            return Ok(databaseTruncationConfigView);
        }

        /// <summary>
        /// Sets the database truncation configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="config">The database truncation configuration.</param>
        /// <param name="skipSystemLogs">Indicates whether deletion of system logs to be skipped</param>
        /// <returns>Returns OK on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/database-truncation")]
        [HttpPut]
        public async Task<IActionResult> SetDatabaseTruncationConfig([FromBody] DatabaseTruncationConfigView config, [FromQuery] bool skipSystemLogs)
        {
            // skipSystemLogs is read from the query string. When it is absent it binds to false,
            // so system logs are not skipped unless the caller asks for it.
            await SettingsService.SetDatabaseTruncationConfig(DatabaseContext, config, skipSystemLogs).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Gets the external permission cache lifetime configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <returns>Returns the external permission cache lifetime configuration.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ExternalPermissionCacheLifetimeConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/external-permission-cache-lifetime")]
        [HttpGet]
        public IActionResult GetExternalPermissionCacheLifetimeConfig()
        {
            var externalPermissionCacheLifetimeConfigView = SettingsService.GetExternalPermissionCacheLifetimeConfig(DatabaseContext);
            return Ok(externalPermissionCacheLifetimeConfigView);
        }

        /// <summary>
        /// Sets the external permission cache lifetime configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <returns>Returns OK on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/external-permission-cache-lifetime")]
        [HttpPut]
        public IActionResult SetExternalPermissionCacheLifetimeConfig([FromBody] ExternalPermissionCacheLifetimeConfigView config)
        {
            SettingsService.SetExternalPermissionCacheLifetimeConfig(DatabaseContext, config);
            return Ok();
        }

        /// <summary>
        /// Gets the file store removal configuration.
        /// </summary>
        /// <returns>Returns the file store removal configuration.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(FileStoreFileRemovalConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/file-store-removal")]
        [HttpGet]
        public IActionResult GetFileStoreRemovalConfig()
        {
            // This read needs only ConnectAuthorize, while the matching setter requires
            // GlobalSettings Update.
            var fileStoreFileRemovalConfigView = SettingsService.GetFileStoreFileRemovalConfig(DatabaseContext);
            return Ok(fileStoreFileRemovalConfigView);
        }

        /// <summary>
        /// Sets the file store removal configuration.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <returns>Returns OK on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/file-store-removal")]
        [HttpPut]
        public IActionResult SetFileStoreRemovalConfig([FromBody] FileStoreFileRemovalConfigView config)
        {
            SettingsService.SetFileStoreFileRemovalConfig(DatabaseContext, config);
            return Ok();
        }

        /// <summary>
        /// Gets the list of product feature toggles.
        /// </summary>
        /// <returns>Returns a list of product feature toggles.</returns>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<FeatureToggleView>), Description = "On success, return toggles")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/feature-toggles")]
        [HttpGet]
        public IActionResult GetFeatureToggles()
        {
            // Toggles come from FeatureToggleService, not SettingsService. This endpoint needs
            // only ConnectAuthorize.
            return Ok(FeatureToggleService.GetFeatureToggles(DatabaseContext));
        }

        /// <summary>
        /// Sets the registry service configuration .
        /// </summary>
        /// <param name="config">The config.</param>
        /// <returns>Returns OK on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null input parameters")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/registry-service")]
        [HttpPut]
        public IActionResult SetRegistryServiceConfig([FromBody] RegistryServiceConfigView config)
        {
            SettingsService.SetRegistryServiceConfig(DatabaseContext, config);
            return Ok();
        }

        /// <summary>
        /// Tests the registry service configuration .
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="certFileDeleted">Flag to check if certificate file is deleted</param>
        /// <returns>Returns OK on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/test-registry-service")]
        [HttpPost]
        public async Task<IActionResult> TestRegistryServiceConfig([FromBody] RegistryServiceConfigView config, [FromQuery] bool certFileDeleted = false)
        {
            // certFileDeleted is optional in the query string and falls back to false. The view
            // and the flag are passed on together, so the service decides how a deleted
            // certificate changes the test.
            await SettingsService.TestRegistryServiceConfig(DatabaseContext, config, certFileDeleted);
            return Ok();
        }

        /// <summary>
        /// Deletes the registry service certificate managed by the DRATAVO Connect.
        /// </summary>
        /// <returns>Returns OK on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Certificate not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/registry-service-cert")]
        [HttpDelete]
        public IActionResult DeleteRegistryServiceCertificate()
        {
            // Takes no body or parameters. The service alone determines which certificate is
            // removed.
            SettingsService.DeleteRegistryServiceCertificate(DatabaseContext);
            return Ok();
        }

        /// <summary>
        ///  Gets the password security configuration.
        /// </summary>
        /// <returns>Returns the password security configuration.</returns>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(PasswordSecurityConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/password-security")]
        [HttpGet]
        public IActionResult GetPasswordSecurityConfig()
        {
            // There is no password security setter in this controller. This read needs only
            // ConnectAuthorize.
            return Ok(SettingsService.GetPasswordSecurityConfig(DatabaseContext));
        }

        /// <summary>
        /// Gets all the settings DRATAVO Connect Server.
        /// </summary>
        /// <returns>Returns the settings configuration.</returns>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SettingsConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/get-all-settings")]
        [HttpGet]
        public async Task<IActionResult> GetAllSettingsInfoAsync()
        {
            // Returns the combined settings view in one call. It needs only ConnectAuthorize, so
            // anything added to that view becomes readable without GlobalSettings Read.
            var xsightConfigView = await SettingsService.GetAllSettingsConfigAsync(DatabaseContext);
            return Ok(xsightConfigView);
        }

        /// <summary>
        /// Sets the notification config for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="licenseNotificationConfigView">The LicenseNotificationConfigView object containing the notification configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null LicenseNotificationConfigView or invalid threshold count or invalid licenseNotificationTypeEnum")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/license-notification")]
        [HttpPut]
        public IActionResult SetLicenseNotificationConfig([FromBody] LicenseNotificationConfigView licenseNotificationConfigView)
        {
            SettingsService.SetLicenseNotificationConfig(DatabaseContext, licenseNotificationConfigView);
            return Ok();
        }

        /// <summary>
        /// Gets the license notification threshold configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <returns>Returns the license notification threshold configuration.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(LicenseNotificationConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/license-notification")]
        [HttpGet]
        public IActionResult GetLicenseNotificationConfig()
        {
            // This read needs only ConnectAuthorize, while the setter requires GlobalSettings
            // Update.
            return Ok(SettingsService.GetLicenseNotificationConfig(DatabaseContext));
        }

        /// <summary>
        /// Sets the global-proxy configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="globalProxyConfigView">The GlobalProxyConfigView object containing the global-proxy configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/global-proxy")]
        [HttpPut]
        public IActionResult SetGlobalProxyConfig([FromBody] GlobalProxyConfigView globalProxyConfigView)
        {
            SettingsService.SetGlobalProxyConfig(DatabaseContext, globalProxyConfigView);
            return Ok();
        }

        /// <summary>
        /// Retrieve configuration data for the global proxy settings.
        /// </summary>
        /// <returns>Returns the global proxy configuration.</returns>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(GlobalProxyConfigView), Description = "On success, return config")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/global-proxy")]
        [HttpGet]
        public IActionResult GetGlobalProxyConfig()
        {
            // This read needs only ConnectAuthorize, while the setter and the proxy test require
            // GlobalSettings Update.
            return Ok(SettingsService.GetGlobalProxyConfig(DatabaseContext));
        }

        /// <summary>
        /// Send a http request to a endpoint provided from Global proxy config(As a test).
        /// </summary>
        /// <param name="globalProxyConfigView"></param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If any validation fails</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/global-proxy-test")]
        [HttpPost]
        public async Task<IActionResult> TestGlobalProxyConfig([FromBody] GlobalProxyConfigView globalProxyConfigView)
        {
            // The proxy settings in the body are used for the test request. This action does not
            // call SetGlobalProxyConfig.
            await SettingsService.TestGlobalProxyConfig(DatabaseContext, globalProxyConfigView).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Sets slack configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="slackConfigView">The slackConfigView object containing the slack configuration
        /// values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/slack")]
        [HttpPut]
        public IActionResult SetSlackConfig([FromBody] SlackConfigView slackConfigView)
        {
            SettingsService.SetSlackConfig(DatabaseContext, slackConfigView);
            return Ok();
        }

        /// <summary>
        /// Sends testing request to slack when performing in-application platform configuration.
        /// </summary>
        /// <param name="testSlackConfigView">testSlackConfigView object with url and slackConfigView.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If any validation fails</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/slack-test")]
        [HttpPost]
        public async Task<IActionResult> TestSlackConfigAsync([FromBody] TestSlackConfigView testSlackConfigView)
        {
            // The test takes TestSlackConfigView rather than SlackConfigView, and this action does
            // not store it.
            await SettingsService.TestSlackConfigAsync(DatabaseContext, testSlackConfigView).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Sets the Audit Log configuration for the DRATAVO Connect Server.
        /// </summary>
        /// <param name="auditLogConfigView">The AuditLogConfigView object containing the configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/audit-logging")]
        [HttpPut]
        public IActionResult SetAuditLogConfig([FromBody] AuditLogConfigView auditLogConfigView)
        {
            SettingsService.SetAuditLogConfig(DatabaseContext, auditLogConfigView);
            return Ok();
        }

        /// <summary>
        /// Sets the Access Control Policies for specific pages for the DRATAVO Connect.
        /// </summary>
        /// <param name="accessControlPolicyConfigView">Includes settings for Audit log Page</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">If the service call failed, or if a general server error occurs.</exception>
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/access-control-policy")]
        [HttpPut]
        public IActionResult SetAccessControlPolicyConfig([FromBody] AccessControlPolicyConfigView accessControlPolicyConfigView)
        {
            SettingsService.SetAccessControlPolicyConfig(DatabaseContext, accessControlPolicyConfigView);
            return Ok();
        }

        /// <summary>
        /// Sets the print server configuration.
        /// </summary>
        /// <param name="printServerConfigView">The PrintServerConfigView object containing the print server configuration values.</param>
        /// <returns>Returns 200 (OK) on success.</returns>
        /// <exception cref="FailedServiceCallException">General Failure.</exception>
        [FeatureGate("DirectPrint")]
        [ConnectAuthorize(PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid input parameters")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Config not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/settings/print-server")]
        [HttpPut]
        public async Task<IActionResult> SetPrintServerConfig([FromBody] PrintServerConfigView printServerConfigView)
        {
            // The FeatureGate attribute above comes from Microsoft.FeatureManagement, through the
            // alias at the top of the file. When the "DirectPrint" feature is off, this body never
            // runs and the feature manager's disabled-action handling answers instead, which is
            // 404 by default.
            await SettingsService.SetPrintServerConfigAsync(DatabaseContext, printServerConfigView);
            return Ok();
        }

        /// <summary>
        /// The logger is created once per type. In a static field initializer, GetCurrentMethod()
        /// returns the type initializer, so DeclaringType is SettingsController and log events
        /// carry that source context. Only TestSMS writes to it.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
