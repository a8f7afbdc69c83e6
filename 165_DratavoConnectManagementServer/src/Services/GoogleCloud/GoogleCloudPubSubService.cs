/*
 * Holds at most one pub/sub module and routes publishing through it; whether that module is set is
 * what IsEnabled reports. A config becomes a module through CreatePubSubModuleAsync, which maps
 * two fixed event types to topic IDs and hands the factory one shared, lazily created logger. A
 * module can be installed straight from a config, or from the enabled settings entry named
 * "GoogleCloudPubSubConfig". RemoveClient clears it. Credential tests either probe the stored
 * module or build a temporary one that is never stored. Publishing throws until a module has been
 * set.
 */
namespace Dratavo.Connect.ManagementServer.Services.GoogleCloud;

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Logging;

using Dratavo.Connect.GoogleCloud;
using Logger = Serilog.ILogger;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// Service for managing the Google Cloud pub/sub module
/// </summary>
public class GoogleCloudPubSubService : IGoogleCloudPubSubService
{
    private static readonly Logger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// The serilog logger to be used by the Google Cloud pub/sub client library
    /// </summary>
    private Lazy<Logger> ExternalLoggerForPubSubModules { get; }

    /// <summary>
    /// Instance of the setting database service
    /// </summary>
    private ISettingsDatabaseService SettingsDatabaseService { get; }

    /// <summary>
    /// Instance of the Google Cloud pub/sub module factory
    /// </summary>
    private IGoogleCloudPubSubModuleFactory GoogleCloudPubSubModuleFactory { get; }

    /// <summary>
    /// Instance of the external integration logger service
    /// </summary>
    IExternalIntegrationLoggerService ExternalIntegrationLoggerService { get; }

    /// <summary>
    /// Gets or sets the <see cref="IGoogleCloudPubSubModule"/> for the Google Cloud pub/sub integration service
    /// </summary>
    private IGoogleCloudPubSubModule? PubSubModule { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="GoogleCloudPubSubService"/> class.
    /// </summary>
    /// <param name="settingsDatabaseService"><inheritdoc cref="ISettingsDatabaseService" path="/summary"/></param>
    /// <param name="googleCloudPubSubModuleFactory"><inheritdoc cref="IGoogleCloudPubSubModuleFactory" path="/summary"/></param>
    /// <param name="externalIntegrationLoggerService"><inheritdoc cref="IExternalIntegrationLoggerService" path="/summary"/></param>
    public GoogleCloudPubSubService(ISettingsDatabaseService settingsDatabaseService, IGoogleCloudPubSubModuleFactory googleCloudPubSubModuleFactory, IExternalIntegrationLoggerService externalIntegrationLoggerService)
    {
        SettingsDatabaseService = settingsDatabaseService;
        GoogleCloudPubSubModuleFactory = googleCloudPubSubModuleFactory;
        ExternalIntegrationLoggerService = externalIntegrationLoggerService;

        // The factory delegate runs only when the first module is built, so constructing the
        // service makes no call to the external logger service; every module built afterwards
        // reuses that same logger instance.
        ExternalLoggerForPubSubModules = new Lazy<Logger>(
            () => ExternalIntegrationLoggerService.CreateLoggerWithContext<GoogleCloudPubSubModule>(ExternalIntegrationLoggerType.GoogleCloud)
        );
    }

    /// <inheritdoc/>
    public async Task CreateFromConfigAsync(GoogleCloudPubSubConfig config)
    {
        try
        {
            var client = await CreatePubSubModuleAsync(config).ConfigureAwait(false);
            // The property is assigned only after creation succeeds, so a config that fails leaves
            // any previously installed module active.
            PubSubModule = client;

            Log.Information("Successfully created Google Cloud pub/sub module from config");
        }
        catch (Exception ex)
        {
            // Every failure from module creation, whatever its cause, is reported as invalid
            // credentials, with the original exception kept as the inner exception.
            throw new FailedOperationException(ErrorCode.SettingsInvalidGoogleCloudPubSubCredentials, "Failed to apply new Google Cloud pub/sub settings", ex);
        }
    }

    /// <inheritdoc/>
    public async Task LoadExistingConfigFromDbAsync(ApplicationDbContext context)
    {
        try
        {
            Log.Debug("Checking for existing Google Cloud pub/sub config from database...");

            var config = SettingsDatabaseService.FindSettingByName<GoogleCloudPubSubConfig>(context, "GoogleCloudPubSubConfig");
            // A missing or disabled setting returns early without touching PubSubModule, so a
            // module that is already installed stays in place rather than being cleared.
            if (config is null || !config.Enabled)
            {
                Log.Debug("No existing Google Cloud pub/sub config from database to apply");
                return;
            }

            await CreateFromConfigAsync(config).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so this method never throws to its caller,
            // including the FailedOperationException raised by CreateFromConfigAsync.
            Log.Error(ex, "Failed to load existing Google Cloud pub/sub config from database");
        }
    }

    /// <inheritdoc/>
    public async Task TestSavedCredentialsAsync()
    {
        if (PubSubModule is null)
        {
            throw new EntityNotFoundException(ErrorCode.SettingsNullGoogleCloudPubSubConfig, "config", "Google Cloud pub/sub configuration has not been set");
        }

        // Probes the module currently in use; any failure surfaces as the FailedOperationException
        // thrown by TestModuleCredentialsAsync.
        await TestModuleCredentialsAsync(PubSubModule).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async Task TestCredentialsWithoutSavingAsync(GoogleCloudPubSubConfig config)
    {
        if (config is null || !config.Enabled)
        {
            throw new InvalidArgumentException(ErrorCode.GoogleCloudPubSubConfigNotEnabled, "config", "Failed to verify Google Cloud pub/sub config: Config is missing or not enabled");
        }

        IGoogleCloudPubSubModule client;
        try
        {
            // The module built here stays local and is never assigned to PubSubModule, so testing
            // a config does not change which module publishes.
            client = await CreatePubSubModuleAsync(config).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            throw new FailedOperationException(ErrorCode.SettingsInvalidGoogleCloudPubSubCredentials, "Failed to verify Google Cloud pub/sub credentials", ex);
        }

        await TestModuleCredentialsAsync(client).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public bool IsEnabled()
        => PubSubModule is not null;

    /// <inheritdoc/>
    public async Task PublishAsync(string eventType, string message)
    {
        // Text that is null, empty or only whitespace is rejected before encoding; for example "
        // " throws here, while "x" becomes a single byte and goes on to the byte overload.
        if (string.IsNullOrWhiteSpace(message))
        {
            throw new InvalidArgumentException(ErrorCode.GoogleCloudPubSubInvalidPublish, nameof(message), "Google Cloud pub/sub message cannot be empty");
        }

        var messageBytes = Encoding.UTF8.GetBytes(message);

        // The boolean from the byte overload is discarded, so a publish that the module reports as
        // unsuccessful does not reach the caller of this overload.
        await PublishAsync(eventType, messageBytes).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<bool> PublishAsync(string eventType, byte[] message)
    {
        // Checks run in a fixed order: module, then event type, then message, so a call with no
        // module set reports the missing module even when its event type is also empty.
        if (PubSubModule is null)
        {
            throw new FailedOperationException(ErrorCode.GoogleCloudPubSubInvalidPublish, "Google Cloud pub/sub module has not been created");
        }

        if (string.IsNullOrWhiteSpace(eventType))
        {
            throw new InvalidArgumentException(ErrorCode.GoogleCloudPubSubInvalidPublish, nameof(eventType), "Google Cloud pub/sub event type cannot be empty");
        }

        if (message == null || message.Length == 0)
        {
            throw new InvalidArgumentException(ErrorCode.GoogleCloudPubSubInvalidPublish, nameof(message), "Google Cloud pub/sub message cannot be empty");
        }

        // An unsuccessful result is logged and turned into false instead of an exception;
        // exceptions thrown by the module itself propagate unchanged.
        var publishResult = await PubSubModule.PublishAsync(eventType, message).ConfigureAwait(false);
        if (!publishResult.IsSuccess)
        {
            Log.Error("Failed to publish message to Google Cloud");

            return false;
        }

        Log.Debug("Successfully published message to Google Cloud");
        return true;
    }

    /// <summary>
    /// Creates a new <see cref="IGoogleCloudPubSubModule"/> from <see cref="GoogleCloudPubSubConfig"/>
    /// </summary>
    /// <param name="config"><see cref="GoogleCloudPubSubConfig"/></param>
    /// <returns>The <see cref="IGoogleCloudPubSubModule"/></returns>
    private async Task<IGoogleCloudPubSubModule> CreatePubSubModuleAsync(GoogleCloudPubSubConfig config)
    {
        Log.Debug("Creating Google Cloud pub/sub module from config...");

        // Only the two event types built below are known to the module, so any other eventType
        // passed to PublishAsync has no topic in this map.
        var eventTypeToTopicId = MapTopicsFromConfigToEventTypes(config);
        // Reading Value here triggers the lazy logger creation on the first call and returns the
        // cached logger on every later call.
        var loggerForPubSubModule = ExternalLoggerForPubSubModules.Value;

        return await GoogleCloudPubSubModuleFactory
            .CreateFromServiceAccountKeyAsync(config.ServiceAccountKeyJson, config.ProjectId, eventTypeToTopicId, loggerForPubSubModule)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Maps <see cref="GoogleCloudPubSubConfig"/> topics to a dictionary of event types to topic IDs
    /// </summary>
    /// <param name="config"><see cref="GoogleCloudPubSubConfig"/></param>
    /// <returns>Dictionary of event types to topic IDs</returns>
    private static Dictionary<string, string> MapTopicsFromConfigToEventTypes(GoogleCloudPubSubConfig config)
    {
        // The keys are fixed and the values are copied from the config without checks, so an empty
        // topic ID is passed to the factory as is.
        return new Dictionary<string, string>
        {
            { "print-event", config.PrinterEventTopicId },
            { "health-event", config.HealthEventTopicId },
        };
    }

    /// <summary>
    /// Tests the credentials and permissions of a Google Cloud pub/sub module
    /// </summary>
    /// <param name="module">The Google Cloud pub/sub module</param>
    /// <exception cref="FailedOperationException"></exception>
    private static async Task TestModuleCredentialsAsync(IGoogleCloudPubSubModule module)
    {
        Result result;
        try
        {
            Log.Debug("Verifying Google Cloud pub/sub credentials and permissions...");
            // A thrown exception and an unsuccessful result both end as FailedOperationException
            // with the same error code; they differ only in message and in which exception becomes
            // the inner one.
            result = await module.TestCredentialsAndPermissionsAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            throw new FailedOperationException(ErrorCode.SettingsInvalidGoogleCloudPubSubCredentials, "Failed to verify Google Cloud pub/sub credentials", ex);
        }

        if (!result.IsSuccess)
        {
            throw new FailedOperationException(ErrorCode.SettingsInvalidGoogleCloudPubSubCredentials, "Invalid Google Cloud pub/sub credentials", result.Exception);
        }

        Log.Debug("Successfully verified Google Cloud pub/sub config");
    }

    /// <inheritdoc />
    public void RemoveClient()
    {
        Log.Debug("Removing Google Cloud pub/sub module");
        // Dropping the reference makes IsEnabled return false and makes later publishes throw
        // until a new module is created from a config.
        PubSubModule = null;
    }
}
