using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.Client;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Cluster;
using Dratavo.IoT.ManagementServer.WebEntities.Paging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using WebEntities = Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.Installer.Common.Services.Clusterization;

/// <summary>
/// Provides methods for clustering services via the Management Service (MS) API.
/// </summary>
public class ClusterizationService : MsApiBasedServiceBase
{
    /// <summary>
    /// Logger scoped to this type, so every entry written here carries ClusterizationService as its
    /// source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(ClusterizationService));

    /// <summary>
    /// Placeholders are, in order: input file path, output file path, then the base64 key. The key
    /// goes in unquoted, and base64 text never holds spaces.
    /// </summary>
    private const string RunPaProcessArgumentsTemplate = "--validate --validate_inputFilePath \"{0}\" --validate_outputFilePath \"{1}\" --validate_encryptionKey {2}";
    /// <summary>
    /// Appended after the template only when a debugger run is asked for, and never otherwise.
    /// </summary>
    private const string RunWithDebuggerArgument = "--runWithDebugger";

    /// <summary>
    /// Maintenance mode period sec 
    /// </summary>
    public const int MaintenanceModePeriodSec = 300;

    /// <summary>
    /// Initializes a new instance of the <see cref="ClusterizationService"/> class.
    /// </summary>
    public ClusterizationService()
    {
        // no implementation
    }

    /// <summary>
    /// Initializes the connection settings and signs in.
    /// </summary>
    /// <param name="baseUrl">base url</param>
    /// <param name="userName">user name</param>
    /// <param name="userPassword">user password</param>
    /// <param name="clientId">client id</param>
    /// <param name="clientSecret">client secret</param>
    public async Task<ClusterizationOperationResult> InitializeAsync(
        string baseUrl,
        string userName,
        string userPassword,
        string clientId,
        string clientSecret = null)
    {
        // These values are kept on the base class so that ReInitializeAsync can sign in again
        // later without the caller passing credentials a second time.
        BaseUrl = baseUrl;
        UserName = userName;
        UserPassword = userPassword;
        ClientId = clientId;
        ClientSecret = clientSecret;

        return await ReInitializeAsync();
    }

    /// <summary>
    /// Reinitialize cluster.
    /// </summary>
    /// <returns></returns>
    public async Task<ClusterizationOperationResult> ReInitializeAsync()
    {
        // Sign-in failures are caught and returned as a failed result carrying the exception
        // message, so callers have to check Success rather than catch.
        try
        {
            await MakeSignInStepAsync().ConfigureAwait(false);
            return new ClusterizationOperationResult(true, null, null);
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Failed to re-initialize cluster");
            return new ClusterizationOperationResult(false, exc.Message, null);
        }
    }

    /// <summary>
    /// Adds a new management service instance asynchronously.
    /// </summary>
    /// <param name="componentId">The component identifier.</param>
    /// <param name="host">The host.</param>
    /// <param name="port">The port.</param>
    /// <param name="version">The version.</param>
    /// <returns>
    /// A task representing the asynchronous operation
    /// </returns>
    public async Task<ClusterizationOperationResult> AddNewManagementServiceInstanceAsync(
        string componentId,
        string host,
        int port,
        string version)
    {
        try
        {
            // A fresh client is built per call over the shared HttpClient, so it uses whatever
            // BaseUrl and session the last sign-in left.
            var clusterManagementClient = new ClusterManagementClient(BaseUrl, HttpClient);
            await clusterManagementClient.AddManagementServiceInstanceAsync(new AddManagementServiceInstanceView
            {
                ComponentId = componentId,
                Host = host,
                Port = port,
                Version = version
            });
            return new ClusterizationOperationResult(true, null, null);
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Failed to add new management service instance");
            return new ClusterizationOperationResult(false, exc.Message, null);
        }
    }

    /// <summary>
    /// Sets the Management Service failover instance.
    /// </summary>
    /// <param name="msComponentId">Component ID of the Management Service that will serve as failover instance.</param>
    public async Task<ClusterizationOperationResult> SetPreferredManagementServiceFailoverInstanceAsync(string msComponentId)
    {
        try
        {
            // Any API failure, including a rejected component id, comes back as a failed result
            // instead of an exception.
            var clusterManagementClient = new ClusterManagementClient(BaseUrl, HttpClient);
            await clusterManagementClient.SetPreferredManagementServiceFailoverInstanceAsync(msComponentId).ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Failed to set preferred management service failover instance");
            return new ClusterizationOperationResult(false, exc.Message, null);
        }

        return new ClusterizationOperationResult(true, null, null);
    }

    /// <summary>
    /// Re-createsthe SQL Server connection for management service.
    /// </summary>
    /// <param name="newSqlInfo">new sql information</param>
    /// <returns>
    /// sql import result
    /// </returns>
    public async Task<ClusterizationOperationResult<SqlServerConnectionUpdateResult>> TryChangeSqlServerConnectionInformationAsync(
        SqlServerConnectionUpdateInfo newSqlInfo)
        {
        try
        {
            // The success flag reflects ServerAvailable from the response. A completed call can
            // still report failure while carrying the full update result.
            var clusterManagementClient = new ClusterManagementClient(BaseUrl, HttpClient);
            var result = await clusterManagementClient.UpdateSqlServerConnectionInfoAsync(newSqlInfo).ConfigureAwait(false);

            return new ClusterizationOperationResult<SqlServerConnectionUpdateResult>(result.ServerAvailable, result);
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Failed to change SQL Server connection information");
            // The HTTP status is kept only when the failure is a SwaggerException from the API
            // client. Network and other errors leave it null.
            int? respStatusCode = (exc as SwaggerException)?.StatusCode;
            var failResult = new ClusterizationOperationResult<SqlServerConnectionUpdateResult>(false, null, exc.Message, respStatusCode);
            return failResult;
        }
    }

    /// <summary>
    /// Asynchronously reboots the API of the current management server.
    /// </summary>
    /// <param name="delayBeforeReboot">Delay in seconds before the reboot initiates.</param>
    /// <param name="logoffUsers">Whether to initiate logoff for MC Web handle sessions before reboot.</param>
    /// <returns>An asynchronous task.</returns>
    /// <exception cref="SwaggerException">
    /// A web API operation has failed.
    /// </exception>
    public async Task RebootBossApiAsync(int delayBeforeReboot, bool logoffUsers)
    {
        // Unlike the other operations here, failures are not caught and reach the caller as
        // exceptions.
        var clusterManagementClient = new ClusterManagementClient(BaseUrl, HttpClient);
        await clusterManagementClient.RebootApiOfCurrentManagementServerAsync(new RebootParameters
        {
            DelaySec = delayBeforeReboot,
            LogoffUsers = logoffUsers
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the existing protocol adapter id.
    /// </summary>
    /// <param name="protocolAdapterId">PA id</param>
    /// <returns>result</returns>
    public async Task<ProtocolAdapterInfo> GetExistingProtocolAdapterInfoAsync(
        int protocolAdapterId)
    {
        // Null is returned on any failure, including an unknown id, so callers cannot tell
        // "missing" apart from "unreachable".
        try
        {
            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);
            var paInfo = await paClient.GetProtocolAdapterAsync(protocolAdapterId).ConfigureAwait(false);

            var paInfoResult = new ProtocolAdapterInfo
            {
                Id = paInfo.Id,
                IsCluster = paInfo.ClusterRole == IoT.Common.Clusterization.ProtocolAdapterClusterRole.Cluster,
                Name = paInfo.Name,
                Type = paInfo.ComponentType,
                WebhookReceiverAddress = paInfo.WebhookReceiverAddress,
            };
            return paInfoResult;
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Exception when getting protocol adapter info for ID {ProtocolAdapterId} from MS", protocolAdapterId);
            return null;
        }
    }

    /// <summary>
    /// Gets the protocol adapter for clusterization async.
    /// </summary>
    /// <param name="customization">strategy</param>
    /// <returns>pa info</returns>
    public async Task<ClusterizationOperationResult<IEnumerable<ProtocolAdapterInfo>>> GetProtocolAdapterForClusterizationAsync(
        IComponentClusterizationCustomization customization)
    {
        try
        {
            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);
            var allPas = await paClient.GetAllProtocolAdaptersAsync().ConfigureAwait(false);

            var type = customization.ComponentType;

            // Only adapters whose role is StandAlone or Cluster and whose type matches the
            // customization are candidates. Any other role is excluded.
            var filteredPas = allPas
                .Where(x =>
                    (x.ClusterRole is IoT.Common.Clusterization.ProtocolAdapterClusterRole.StandAlone
                    or IoT.Common.Clusterization.ProtocolAdapterClusterRole.Cluster) &&
                    (x.ComponentType == type));

            // IoT handlers also need a webhook receiver address. A standalone one must be
            // Synchronized, and a cluster one must be in the Active cluster state.
            if (type == ComponentType.IoTHandler)
            {
                filteredPas = filteredPas.Where(
                    x => !string.IsNullOrWhiteSpace(x.WebhookReceiverAddress) &&
                        (x.ClusterRole is IoT.Common.Clusterization.ProtocolAdapterClusterRole.StandAlone ?
                        x.Status == ProtocolStatus.Synchronized :
                        x.ClusterState == IoT.Common.Clusterization.ProtocolAdapterClusterState.Active));
            }

            // Materialized here so the deferred filters run once, inside the try, and any
            // enumeration error is caught below.
            var mappedPas = filteredPas.ToList();

            var result = new List<ProtocolAdapterInfo>();
            foreach (var pa in mappedPas)
            {
                var p = new ProtocolAdapterInfo
                {
                    Id = pa.Id,
                    IsCluster = pa.ClusterRole == IoT.Common.Clusterization.ProtocolAdapterClusterRole.Cluster,
                    Name = pa.Name,
                    Type = pa.ComponentType,
                    WebhookReceiverAddress = pa.WebhookReceiverAddress,
                };

                result.Add(p);
            }

            return new ClusterizationOperationResult<IEnumerable<ProtocolAdapterInfo>>(true, result);
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Failed to get protocol adapter for clusterization");
            return new ClusterizationOperationResult<IEnumerable<ProtocolAdapterInfo>>(false, null, exc.Message);
        }
    }

    /// <summary>
    /// Includes the protocol adapter into the cluster async.
    /// </summary>
    /// <param name="protocolAdapterId">The protocol adapter id.</param>
    /// <param name="internalId">ID of the internal Pa.</param>
    /// <param name="strategy">strategy choice for component install</param>
    /// <returns>
    /// cluster result.
    /// </returns>
    public async Task<ClusterizationOperationResult> IncludeIntoClusterAsync(
        int protocolAdapterId,
        string internalId,
        IComponentClusterizationCustomization strategy)
    {
        try
        {
            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);

            var model = new ClusterAddMemberView
            {
                InternalId = internalId
            };

            // The API takes a batch of members; this sends a one-element batch. The strategy
            // argument is not used.
            await paClient.AddClusterMembersAsync(
                protocolAdapterId,
                new[] { model })
                .ConfigureAwait(false);

            return new ClusterizationOperationResult(true, null, null);
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Failed to include into cluster async");
            return new ClusterizationOperationResult(false, exc.Message, null);
        }
    }

    /// <summary>
    /// Gets the cluster validation data async.
    /// </summary>
    /// <param name="clusterProtocolAdapterId">The cluster protocol adapter id.</param>
    /// <returns>validation data result</returns>
    public async Task<ClusterizationOperationResult<string>> GetClusterValidationDataAsync(int clusterProtocolAdapterId)
    {
        try
        {
            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);

            Log.Debug("Getting validation data from MS...");
            var validationResult = await paClient.GetClusterValidationInfoAsync(clusterProtocolAdapterId).ConfigureAwait(false);
            Log.Debug("Got validation data from MS");

            return new ClusterizationOperationResult<string>(true, validationResult);
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Failed to get cluster validation data");
            return new ClusterizationOperationResult<string>(false, null, exc.Message);
        }
    }

    /// <summary>
    /// Determines whether the protocol adapter can be added to the cluster or no.
    /// </summary>
    /// <param name="validationData">The validation data.</param>
    /// <param name="embeddedResources">embedded resources data</param>
    /// <param name="exeRelativePath">rel path</param>
    /// <param name="runWithDebugger">Whether to run the PA being validated with the debugger.</param>
    /// <returns>
    /// <c>true</c> if [is pa compatible with cluster] [the specified validate data]; otherwise, <c>false</c>.
    /// </returns>
    public ClusterizationOperationResult<string> CheckPaCompatibilityWithCluster(
        string validationData,
        EmbeddedResourceManager embeddedResources,
        string exeRelativePath,
        bool runWithDebugger)
    {
        // Both temp files and the extraction folder are created before the try, so the finally
        // block can always remove them, even after an early failure.
        string validationInputFilePath = LocalSettings.Paths.GetTempFilePath();
        string validationOutputFilePath = LocalSettings.Paths.GetTempFilePath();
        // The GUID in "N" format is 32 hex digits, which gives each validation run its own
        // extraction folder.
        string tempInstallDirPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        const int operationSucceededReturnCode = 0;
        try
        {
            // Two 16-byte GUIDs give a 32-byte key that is fresh on every call. Its base64 form is
            // 44 characters and is passed on the command line so the child process can decrypt and
            // encrypt.
            var keyBytes = Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray();
            var key = Convert.ToBase64String(keyBytes);
            var protector = new NgAESDataProtector("secure pa validation data", keyBytes, Log.Wrap());

            string encryptedValidationData = protector.Encrypt(validationData);
            // The validation data reaches the child process only in encrypted form on disk.
            File.WriteAllText(validationInputFilePath, encryptedValidationData);

            // extract single PA bits
            Directory.CreateDirectory(tempInstallDirPath);
            // The adapter binaries come from embedded resources into the temp folder;
            // exeRelativePath is resolved against that folder.
            InstallerHelper.ExtractFilesTo(tempInstallDirPath, embeddedResources, Log);

            // run PA.exe
            string exePath = Path.Combine(tempInstallDirPath, exeRelativePath);
            int exitCode = RunPaProcessForValidation(exePath, validationInputFilePath, validationOutputFilePath, key, runWithDebugger);
            // The result file is read whatever the exit code. If the process wrote nothing,
            // reading or decrypting throws, and the catch returns failure with no text.
            string encryptedResult = File.ReadAllText(validationOutputFilePath);
            var validationResult = protector.Decrypt(encryptedResult);

            Log.Information($"Validation exit code: '{exitCode}' and result: '{validationResult}'");
            // Only exit code 0 counts as compatible, but the decrypted result text is returned
            // either way.
            return new ClusterizationOperationResult<string>(exitCode == operationSucceededReturnCode, validationResult);
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Failed to check PA compatibility with cluster");
            return new ClusterizationOperationResult<string>(false);
        }
        finally
        {
            // Cleanup errors are only logged, so they never replace the result already being
            // returned.
            try
            {
                // Cleanup
                if (File.Exists(validationInputFilePath))
                {
                    File.Delete(validationInputFilePath);
                }
                if (File.Exists(validationOutputFilePath))
                {
                    File.Delete(validationOutputFilePath);
                }
                if (Directory.Exists(tempInstallDirPath))
                {
                    // Recursive delete removes everything extracted for this run.
                    Directory.Delete(tempInstallDirPath, true);
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Cleanup failed");
            }
        }
    }

    /// <summary>
    /// Gets Logging Service URI.
    /// </summary>
    /// <remarks>May return NULL if LS URI is not set in Management Server or MS is unreachable.</remarks>
    public async Task<Uri> GetLoggingServiceUriAsync()
    {
        try
        {
            var systemClient = new SystemClient(BaseUrl, HttpClient);
            string lsAddress = await systemClient.GetLoggingServiceAddressAsync().ConfigureAwait(false);
            // Only absolute URIs are accepted. A relative or empty address is logged and yields
            // null.
            if (Uri.TryCreate(lsAddress, UriKind.Absolute, out var uri))
            {
                return uri;
            }
            else
            {
                Log.Error("Logging Service address '{LsAddress}' is not a valid URI", lsAddress);
            }
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Exception when retrieving Logging Service address from Management Server");
        }

        return null;
    }

    /// <summary>
    /// Asynchronously gets the API instance addresses for instances that are universally unreachable for a specific cluster protocol adapter.
    /// Returns protocol adapter IDs with relevant instance addresses or null if there was an error.
    /// </summary>
    /// <param name="targetPaId">The ID of the target cluster protocol adapter.</param>
    /// <returns>
    /// A task representing the asynchronous operation. The task result contains a dictionary of unreachable instances.
    /// The keys are protocol adapter IDs and the values are sets of corresponding API instances' addresses.
    /// </returns>
    public async Task<Dictionary<string, HashSet<string>>> GetUnreachableApiInstancesForClusterTargetAsync(int targetPaId)
    {
        try
        {
            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);

            // get problems from the API side
            var requestResult = await paClient.GetUniversallyUnreachableProtocolInstanceAddressesForProtocolAdapterAsync(targetPaId).ConfigureAwait(false);
            // Values are copied into sets, so duplicate addresses for one adapter collapse into a
            // single entry.
            return requestResult.ToDictionary(kvp => kvp.Key, kvp => new HashSet<string>(kvp.Value));
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Exception when getting universally-unreachable API instances for cluster PA target with ID {TargetPaId}", targetPaId);
            return null;
        }
    }

    /// <summary>
    /// Sends Webhook Receiver's info to a standalone PA.
    /// Exceptions are logged and not re-raised.
    /// </summary>
    public async Task SendWhrInfoToPaAsync(int standalonePaId, string whrAddressFull, X509Certificate2 whrServerCert, string whrServerCertPassword)
    {
        try
        {
            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);

            // The certificate is exported as PFX protected by the same password, which is also
            // sent as a separate input so the adapter can open it.
            var pfxBytes = whrServerCert.Export(X509ContentType.Pfx, whrServerCertPassword);
            var fileType = new FileType("whrCert.pfx", "application/octet-stream", pfxBytes);
            // The action and input ids must match the names the adapter expects. Each dictionary
            // key repeats its InputView Id.
            var inputAction = new BrowserInputActionView
            {
                Id = "UpdateWebhookReceiverSettings",
                Inputs = new Dictionary<string, InputView>
                {
                    {
                        "WebhookReceiverAddress",
                        new InputView
                        {
                            Id = "WebhookReceiverAddress",
                            Values = new List<string>
                            {
                                whrAddressFull,
                            },
                        }
                    },
                    {
                        "WebhookReceiverServerCertificate",
                        new InputView
                        {
                            Id = "WebhookReceiverServerCertificate",
                            Values = new List<string>
                            {
                                fileType.ToJson(),
                            },
                        }
                    },
                    {
                        "WebhookReceiverServerCertificatePassword",
                        new InputView
                        {
                            Id = "WebhookReceiverServerCertificatePassword",
                            Values = new List<string>
                            {
                                whrServerCertPassword,
                            },
                        }
                    },
                },
            };

            // The action targets a single standalone adapter id.
            var executionView = new ProtocolAdapterActionExecutionView
            {
                ProtocolAdapterIds = new List<int> { standalonePaId },
                InputAction = inputAction,
            };

            await paClient.ExecuteProtocolAdapterActionAsync(executionView).ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Exception when sending new Webhook Receiver settings to standalone PA with ID {StandalonePaId}", standalonePaId);
        }

        return;
    }

    /// <summary>
    /// Returns the process exit code; 0 means success for the caller.
    /// </summary>
    private int RunPaProcessForValidation(string exePath, string vlidationFilePath, string resultFilePath, string encryptionKey, bool runWithDebugger)
    {
        string arguments = string.Format(RunPaProcessArgumentsTemplate, vlidationFilePath, resultFilePath, encryptionKey);
        if (runWithDebugger)
        {
            arguments += " " + RunWithDebuggerArgument;
        }

        return InstallerHelper.RunProcess(exePath, arguments, Log, runWithDebugger);
    }
}
