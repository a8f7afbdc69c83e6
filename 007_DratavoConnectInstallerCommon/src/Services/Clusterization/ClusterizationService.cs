using Log = Serilog.Log;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Cluster;
using Dratavo.Connect.ManagementServer.Client;

namespace Dratavo.Connect.Installer.Common.Services.Clusterization;

/// <summary>
/// Defines the service for all operations related to clusterization
/// </summary>
[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "May be extended by subclasses")]
public class ClusterizationService : MsApiBasedServiceBase
{
    /// <summary>
    /// The three placeholders take the input file, the output file and the base64 key, in that
    /// order; both paths are quoted so temp paths containing spaces stay single arguments.
    /// </summary>
    private const string RunPaProcessArgumentsTemplate = "--validate --validate_inputFilePath \"{0}\" "
                                                       + "--validate_outputFilePath \"{1}\" --validate_encryptionKey {2}";

    /// <summary>
    /// Appended after the validation arguments only when a debugger run is requested.
    /// </summary>
    private const string RunWithDebuggerArgument = "--runWithDebugger";

    /// <summary>
    /// Maintenance Mode period to run for
    /// </summary>
    public const int MaintenanceModePeriodSec = 300;

    private static readonly ILogger _log = Log.ForContext<ClusterizationService>();

    public string? BaseUrl => activeInstanceCredentialsDto.BaseUrl;

    /// <summary>
    /// Performs initial sign in into the management server suitable
    /// for the case when the cluster is fresh and maintenance mode operations are not needed (cluster joining etc)
    /// Retries on failure and returns the operation result
    /// </summary>
    public async Task<ClusterizationOperationResult> InitializeAsync(ActiveInstanceCredentialsDto credentials)
    {
        // Credentials must be stored before the sign-in step, which reads them.
        Initialize(credentials);
        return await ReInitializeAsync();
    }

    /// <summary>
    /// Performs sign in step again having the credentials already specified
    /// This is useful when version is updated for instance
    /// Retries on failure and returns the operation result
    /// </summary>
    public async Task<ClusterizationOperationResult> ReInitializeAsync()
    {
        try
        {
            // Any sign-in failure is caught below and turned into a failed result carrying the
            // exception message, so callers never see the exception.
            await MakeSignInStepAsync().ConfigureAwait(false);

            return new ClusterizationOperationResult(true);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Failed to re-initialize cluster");
            return new ClusterizationOperationResult(false, ex.Message);
        }
    }

    /// <summary>
    /// Adds new management service instance
    /// </summary>
    public async Task<ClusterizationOperationResult> AddNewManagementServiceInstanceAsync(string componentId, string host, int port, string version)
    {
        try
        {
            var client = new ClusterManagementClient(BaseUrl, HttpClient);
            var newInstance = new AddManagementServiceInstanceView
            {
                ComponentId = componentId,
                Host = host,
                Port = port,
                Version = version
            };

            await client.AddManagementServiceInstanceAsync(newInstance);

            return new ClusterizationOperationResult(true);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Failed to add new management service instance");
            return new ClusterizationOperationResult(false, ex.Message);
        }
    }

    /// <summary>
    /// Sets preferred failover instance to include in emergency case
    /// Specify empty component ID to remove current preferred failover instance if needed
    /// </summary>
    public async Task<ClusterizationOperationResult> SetPreferredManagementServiceFailoverInstanceAsync(string msComponentId)
    {
        try
        {
            var client = new ClusterManagementClient(BaseUrl, HttpClient);
            await client.SetPreferredManagementServiceFailoverInstanceAsync(msComponentId).ConfigureAwait(false);

            return new ClusterizationOperationResult(true);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Failed to set preferred management service failover instance");
            return new ClusterizationOperationResult(false, ex.Message);
        }
    }

    /// <summary>
    /// Performs the task of changing SQL Server connection in Management Server
    /// The task assumes the target database is migrated (!) and includes updating the application settings and resending
    /// SQL connection information to RBs>SPs>Plugins so that all the remote tenants update their management DBs to the new values
    ///
    /// This relates only to Tenant SQL Server connection containing all the tenant-level management data
    /// SCEP and Reports connections are not updated because they require extra work from outside (with provision of extra tenant details)
    /// </summary>
    public async Task<ClusterizationOperationResult<SqlServerConnectionUpdateResult>> TryChangeSqlServerConnectionInformationAsync(SqlServerConnectionUpdateInfo newSqlInfo)
    {
        try
        {
            var client = new ClusterManagementClient(BaseUrl, HttpClient);
            var result = await client.UpdateSqlServerConnectionInfoAsync(newSqlInfo).ConfigureAwait(false);

            // Success mirrors whether the server reported the new SQL server as available, not
            // merely that the call returned.
            return new ClusterizationOperationResult<SqlServerConnectionUpdateResult>(result.ServerAvailable, result);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Failed to change SQL Server connection information");
            // The HTTP status code is passed on only for SwaggerException; any other failure
            // leaves it null.
            return new ClusterizationOperationResult<SqlServerConnectionUpdateResult>(false, null, ex.Message, (ex as SwaggerException)?.StatusCode);
        }
    }

    /// <summary>
    /// Only applicable for BOSS API.
    /// Normally it takes a while. So too quick calls may face timeouts
    /// </summary>
    public async Task RebootBossApiAsync(int delayBeforeReboot, bool logoffUsers)
    {
        // Unlike the other calls, failures here are not caught and propagate to the caller.
        var client = new ClusterManagementClient(BaseUrl, HttpClient);
        await client.RebootApiOfCurrentManagementServerAsync(new RebootParameters
        {
            DelaySec = delayBeforeReboot,
            LogoffUsers = logoffUsers
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets clusterization information about existing protocol adapter.
    /// If the operation fails for some reason - returns NULL
    /// </summary>
    public async Task<ProtocolAdapterInfo?> GetExistingProtocolAdapterInfoAsync(int protocolAdapterId)
    {
        try
        {
            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);
            var paFullDetails = await paClient.GetProtocolAdapterAsync(protocolAdapterId).ConfigureAwait(false);

            return new ProtocolAdapterInfo
            {
                Id = paFullDetails.Id,
                IsCluster = paFullDetails.ClusterRole == ProtocolAdapterClusterRole.Cluster,
                Name = paFullDetails.Name,
                Type = paFullDetails.ComponentType,
                WebhookReceiverAddress = paFullDetails.WebhookReceiverAddress,
            };
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Exception when getting protocol adapter info for ID {ProtocolAdapterId} from MS", protocolAdapterId);
            return null;
        }
    }

    /// <summary>
    /// Gets the list of protocol adapters that match connectionType and can be included into cluster
    /// </summary>
    public async Task<ClusterizationOperationResult<IEnumerable<ProtocolAdapterInfo>>> GetProtocolAdapterForClusterizationAsync(IComponentClusterizationCustomization customization)
    {
        try
        {
            var componentType = customization.ComponentType;

            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);
            var allPAs = await paClient.GetAllProtocolAdaptersAsync().ConfigureAwait(false);

            // Keeps standard-purpose adapters of the requested type that are either standalone or
            // already a cluster; any other cluster role is excluded.
            IEnumerable<ProtocolAdapterView> incorrectPAs = allPAs.Where(x => (x.ClusterRole == ProtocolAdapterClusterRole.NotClustered
                                                                                    || x.ClusterRole == ProtocolAdapterClusterRole.Cluster)
                                                                                && x.ComponentType == componentType
                                                                                && x.Purpose == ProtocolAdapterPurpose.DeviceManagement);

            // HTTP adapters also need a webhook receiver address and must be live: standalone ones
            // Running, cluster ones Online.
            if (componentType == ComponentType.RestPA)
            {
                incorrectPAs = incorrectPAs.Where(x => !string.IsNullOrWhiteSpace(x.WebhookReceiverAddress))
                                           .Where(x => x.ClusterRole == ProtocolAdapterClusterRole.NotClustered
                                               ? x.Status == ProtocolStatus.Connected
                                               : x.ClusterState == ProtocolAdapterClusterState.Available);
            }

            // Materialised once so the deferred filters run a single time.
            var incorrectPAResults = incorrectPAs.ToList();

            var result = new List<ProtocolAdapterInfo>();
            foreach (var protocolAdapterView in incorrectPAResults)
            {
                result.Add(new ProtocolAdapterInfo
                {
                    Id = protocolAdapterView.Id,
                    IsCluster = protocolAdapterView.ClusterRole == ProtocolAdapterClusterRole.Cluster,
                    Name = protocolAdapterView.Name,
                    Type = protocolAdapterView.ComponentType,
                    WebhookReceiverAddress = protocolAdapterView.WebhookReceiverAddress
                });
            }

            return new ClusterizationOperationResult<IEnumerable<ProtocolAdapterInfo>>(true, result);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Failed to get protocol adapter for clusterization");
            return new ClusterizationOperationResult<IEnumerable<ProtocolAdapterInfo>>(false, null, ex.Message);
        }
    }

    /// <summary>
    /// Adds a PA to cluster
    /// </summary>
    public async Task<ClusterizationOperationResult> IncludeIntoClusterAsync(int protocolAdapterId, string internalId, IComponentClusterizationCustomization strategy)
    {
        try
        {
            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);
            var targetPa = new ClusterAddMemberView() { InternalId = internalId };

            await paClient.AddClusterMembersAsync(protocolAdapterId, new[] { targetPa }).ConfigureAwait(false);

            return new ClusterizationOperationResult(true);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Failed to include into cluster async");
            return new ClusterizationOperationResult(false, ex.Message);
        }
    }

    /// <summary>
    /// Gets the info needed to check compatibility with an existing cluster
    /// Needs JWT to be created and activated first
    /// </summary>
    public async Task<ClusterizationOperationResult<string?>> GetClusterValidationDataAsync(int clusterProtocolAdapterId)
    {
        try
        {
            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);
            _log.Debug("Getting validation data from MS...");

            var result = await paClient.GetClusterValidationInfoAsync(clusterProtocolAdapterId).ConfigureAwait(false);
            _log.Debug("Got validation data from MS");

            return new ClusterizationOperationResult<string?>(true, result);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Failed to get cluster validation data");
            return new ClusterizationOperationResult<string?>(false, null, ex.Message);
        }
    }

    /// <summary>
    /// Starts the process in graphical mode if instructed so that the user could see it
    /// </summary>
    /// <param name="runWithDebugger">use for debug purpose when you need to pass param 'runWithDebugger' to PA </param>
    /// <returns> Operation result where the result value is the script (that should be saved somewhere) to apply PA settings</returns>
    public ClusterizationOperationResult<string?> CheckPaCompatibilityWithCluster(string validationData,
                                                                                  EmbeddedResourceManager embeddedResources,
                                                                                  string exeRelativePath, bool runWithDebugger = false)
    {
        var inputFilePath = Paths.GetTempFilePath();
        var resultFilePath = Paths.GetTempFilePath();
        var tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        try
        {
            // Two GUIDs give a 32-byte key, e.g. 16 + 16 bytes, base64-encoded to 44 characters
            // for the command line.
            var encryptionKeyBytes = Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray();
            var encryptionKey = Convert.ToBase64String(encryptionKeyBytes);
            
            // The same protector instance encrypts the input and decrypts the output, so both
            // sides must use this key.
            var protector = new NgAESDataProtector("secure pa validation data", encryptionKeyBytes, _log.Wrap());

            var encryptedData = protector.Encrypt(validationData);
            File.WriteAllText(inputFilePath, encryptedData);

            Directory.CreateDirectory(tempDir);
            // The adapter executable is unpacked into a fresh per-call directory, so concurrent
            // checks do not share files.
            InstallerHelper.ExtractFilesTo(tempDir, embeddedResources, _log);

            var exePath = Path.Combine(tempDir, Paths.GetExecutablePath(exeRelativePath));
            var result = RunPaProcessForValidation(exePath, inputFilePath, resultFilePath, encryptionKey, runWithDebugger);

            // Throws if the process wrote no result file, which lands in the catch and reports
            // failure.
            var encryptedResult = File.ReadAllText(resultFilePath);
            var resultContent = protector.Decrypt(encryptedResult);

            _log.Information($"Validation exit code: '{result}' and result: '{resultContent}'");

            // Success requires exit code 0, but the decrypted content is returned either way for
            // the caller to inspect.
            return new ClusterizationOperationResult<string?>(0 == result, resultContent);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Failed to check PA compatibility with cluster");
            // Unlike the other methods, no error message is attached to this failed result.
            return new ClusterizationOperationResult<string?>(false, null);
        }
        finally
        {
            // Cleanup errors are only logged so they never replace the result already being
            // returned.
            try
            {
                if (File.Exists(inputFilePath))
                {
                    File.Delete(inputFilePath);
                }

                if (File.Exists(resultFilePath))
                {
                    File.Delete(resultFilePath);
                }

                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Cleanup failed");
            }
        }
    }

    /// <summary>
    /// Gets the TCP host:port for the MS's tracing service
    /// </summary>
    public async Task<Uri?> GetLoggingServiceUriAsync()
    {
        try
        {
            var systemClient = new SystemClient(BaseUrl, HttpClient);
            var lsFullAddress = await systemClient.GetLoggingServiceAddressAsync().ConfigureAwait(false);
            // Only an absolute URI is accepted; a relative or malformed address is logged and null
            // is returned.
            if (Uri.TryCreate(lsFullAddress, UriKind.Absolute, out var lsUri))
            {
                return lsUri;
            }

            _log.Error("Logging Service address '{LsAddress}' is not a valid URI", lsFullAddress);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Exception when retrieving Logging Service address from Management Server");
        }

        return null;
    }

    /// <summary>
    /// Gets API instances that are deemed unreachable from all Boss API instances.
    /// Returns a structure of protocol instances and their unreachable Api instances
    /// where keys are the protocol's external id and values are a list of unreachable Api instance addresses.
    /// </summary>
    public async Task<Dictionary<string, HashSet<string>>?> GetUnreachableApiInstancesForClusterTargetAsync(int targetPaId)
    {
        try
        {
            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);
            var unreachableProtocolInstancesAddresses = await paClient.GetUniversallyUnreachableProtocolInstanceAddressesForProtocolAdapterAsync(targetPaId).ConfigureAwait(false);

            // Values are copied into sets, so duplicate addresses from the server collapse into
            // one.
            return unreachableProtocolInstancesAddresses.ToDictionary(kvp => kvp.Key, kvp => new HashSet<string>(kvp.Value));
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Exception when getting universally-unreachable API instances for cluster PA target with ID {TargetPaId}", targetPaId);
        }

        return null;
    }

    /// <summary>
    /// Sends Webhook Receiver info to standalone PAs
    /// </summary>
    public async Task SendWhrInfoToPaAsync(int standalonePaId, string whrAddressFull, X509Certificate2 whrServerCert, string whrServerCertPassword)
    {
        try
        {
            var paClient = new ProtocolAdapterClient(BaseUrl, HttpClient);
            // The certificate is exported as PFX protected by the same password that is sent
            // alongside it.
            var whrCertBytes = whrServerCert.Export(X509ContentType.Pfx, whrServerCertPassword);
            
            var whrCert = new FileType("whrCert.pfx", "application/octet-stream", whrCertBytes);

            var inputAction = new BrowserInputActionView
            {
                Id = "UpdateWebhookReceiverSettings",
                Inputs = new Dictionary<string, InputView>
                {
                    { "WebhookReceiverAddress", new InputView { Id = "WebhookReceiverAddress", Values = new List<string> { whrAddressFull, } } },

                    { "WebhookReceiverServerCertificate", new InputView { Id = "WebhookReceiverServerCertificate", Values = new List<string> { whrCert.ToJson() } } },

                    { "WebhookReceiverServerCertificatePassword", new InputView { Id = "WebhookReceiverServerCertificatePassword", Values = new List<string> { whrServerCertPassword } } }
                }
            };
            
            var exec = new ProtocolAdapterActionExecutionView
            {
                ProtocolAdapterIds = [standalonePaId],
                InputAction = inputAction
            };

            // No response status check required, since the call does not produce a response payload.
            await paClient.ExecuteProtocolAdapterActionAsync(exec).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so the caller cannot tell whether the settings were
            // delivered.
            _log.Error(ex, "Exception when sending new Webhook Receiver settings to standalone PA with ID {StandalonePaId}", standalonePaId);
        }
    }

    private int RunPaProcessForValidation(string exePath, string validationFilePath, string resultFilePath, string encryptionKey, bool runWithDebugger)
    {
        var arguments = string.Format(RunPaProcessArgumentsTemplate, validationFilePath, resultFilePath, encryptionKey);
        if (runWithDebugger)
        {
            arguments += " " + RunWithDebuggerArgument;
        }

        // Extracted files may lack the execute bit on non-Windows systems, so it is granted before
        // launching.
        if (OperatingSystem.IsWindows() == false)
        {
            FileSystem.GiveEveryoneExecutePermission(exePath);
        }

        // The third argument is the debugger flag, which presumably shows the process window, as
        // the method summary describes.
        var processAndReportResult = ShellExecute.ProcessAndReport(exePath, arguments, runWithDebugger);

        return processAndReportResult.ExitCode;
    }
}
