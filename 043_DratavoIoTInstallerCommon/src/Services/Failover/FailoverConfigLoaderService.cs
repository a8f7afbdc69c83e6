/*
 * Reads configuration from a remote management server and checks that the product version it
 * reports matches an expected one. GetConfigAndValidateAsync calls GetConfigInformationAsync,
 * which runs three steps in order: the base class's sign-in, the system configuration request and
 * the product information request. Each step goes through MakeRequestWithRetriesAsync. Request
 * failures come back as a status and a message on the returned result and are not thrown.
 */
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Client;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.Installer.Common.Services.Failover;

public class FailoverConfigLoaderService : MsApiBasedServiceBase
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(FailoverConfigLoaderService));
    /// <summary>
    /// Total attempts, not extra retries: with 3, a request runs at most three times, with two
    /// waits between attempts.
    /// </summary>
    private const int retriesCount = 3;
    private const int retriesDelayMilliseconds = 3000;

    public FailoverConfigLoaderService(string baseUrl, string userName, string userPassword, string clientId, string clientSecret = null)
        : base(baseUrl, userName, userPassword, clientId, clientSecret)
    {
    }
    /// <summary>
    /// Any exception while fetching, including cancellation, becomes FailedToRequestConfig with
    /// that exception's message. Otherwise the reported version is compared with the expected one.
    /// </summary>
    public async Task<FailoverConfigValidationResult> GetConfigAndValidateAsync(FailoverConfigValidationParams validationParams, CancellationToken cancellationToken = default)
    {
        var status = ConfigValidationStatuses.Valid;
        FailoverConfigInformation config = null;
        string failDetails = null;

        try
        {
            config = await GetConfigInformationAsync(cancellationToken).ConfigureAwait(false);
        }
        catch(Exception exception)
        {
            status = ConfigValidationStatuses.FailedToRequestConfig;
            failDetails = exception.Message;
        }

        if (status == ConfigValidationStatuses.Valid)
        {
            // A missing config, missing product information or empty version string counts as
            // VersionMismatch, not as a request failure.
            var activeInstanceProductVersion = config?.ProductInformation?.ProductVersion;
            if (string.IsNullOrEmpty(activeInstanceProductVersion))
            {
                failDetails = "Version is not present";
                status = ConfigValidationStatuses.VersionMismatch;
            }
            else
            {
                // The comparison is textual and ignores case: "1.2.0" matches "1.2.0", but "1.2"
                // does not match "1.2.0". ExpectedVersion must be readable here, so
                // validationParams cannot be null once the fetch has succeeded.
                if (string.Compare(validationParams.ExpectedVersion, activeInstanceProductVersion, true) != 0)
                {
                    failDetails = $"Version mismatch. Expected version = {validationParams.ExpectedVersion}, " +
                                    $"active instance version = {activeInstanceProductVersion}";
                    status = ConfigValidationStatuses.VersionMismatch;
                }
            }
        }

        // ConfigInformation is still returned on a version mismatch. It stays null only when the
        // fetch threw.
        var result = new FailoverConfigValidationResult
        {
            ResutStatus = status,
            ValidationParams = validationParams,
            ConfigInformation = config,
            FailDetails = failDetails
        };

        return result;
    }

    private async Task<FailoverConfigInformation> GetConfigInformationAsync(CancellationToken cancellationToken = default)
    {
        Log.Debug("Try to get failover configuration from BaseUrl = {S}", BaseUrl);

        // Sign-in runs before the two data requests. Any step that exhausts its attempts throws,
        // which stops the later steps.
        await MakeRequestWithRetriesAsync("SignIn",
                cancellationToken,
                MakeSignInStepAsync)
            .ConfigureAwait(false);

        var systemConfiguration = await MakeRequestWithRetriesAsync("GetSystemConfiguration",
                cancellationToken,
                MakeGetSystemConfigurationStepAsync)
            .ConfigureAwait(false);

        var productInformation = await MakeRequestWithRetriesAsync("GetProductInformation",
                cancellationToken,
                MakeGetProductInformationStepAsync)
            .ConfigureAwait(false);

        var result = new FailoverConfigInformation
        {
            SystemConfiguration = systemConfiguration,
            ProductInformation = productInformation
        };
        return result;
    }

    private async Task<ConfigSystemView> MakeGetSystemConfigurationStepAsync(CancellationToken cancellationToken = default)
    {
        // A new client is built for each call over the base class's BaseUrl and HttpClient.
        var client = new FailoverClient(BaseUrl, httpClient: HttpClient);
        var systemConfiguration = await client.GetSystemConfigurationAsync(cancellationToken).ConfigureAwait(false);
        return systemConfiguration;
    }

    private async Task<ProductInformationView> MakeGetProductInformationStepAsync(CancellationToken cancellationToken = default)
    {
        var client = new LicenseClient(BaseUrl, httpClient: HttpClient);
        var productInformation = await client.GetProductInformationAsync(cancellationToken).ConfigureAwait(false);
        return productInformation;
    }

    /// <summary>
    /// Runs requestMaker until it succeeds or every attempt has failed. The exception from each
    /// attempt is logged and swallowed. After the last failure a new exception naming the request
    /// and the attempt count is thrown.
    /// </summary>
    private async Task<T> MakeRequestWithRetriesAsync<T>(string requestTypeId, CancellationToken cancellationToken, Func<CancellationToken, Task<T>> requestMaker)
    {
        int tryCounter = 1;
        while (tryCounter <= retriesCount)
        {
            // Checked before each attempt. An exception thrown by requestMaker itself because of
            // cancellation is caught and logged like any other failure, and this check then ends
            // the loop.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }

            Log.Debug("Make {RequestTypeId} request...", requestTypeId);
            try {
                return await requestMaker(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) {
                Log.Error(ex, "Try {TryCounter}, failed: {ExMessage}", tryCounter, ex.Message);
            }

            // There is no wait after the final attempt, so three failures take about six seconds
            // of delay in total.
            if (tryCounter < retriesCount)
            {
                Log.Debug("Delay before retry = {RetriesDelayMilliseconds}", retriesDelayMilliseconds);
                // If cancellation happens during the wait, Task.Delay throws. That exception is
                // outside the try and propagates directly.
                await Task.Delay(retriesDelayMilliseconds, cancellationToken).ConfigureAwait(false);
            }

            tryCounter++;
        }
        Log.Error("Request {RequestTypeId} failed", requestTypeId);
        throw new Exception($"Request {requestTypeId} failed {retriesCount} times");
    }
}
