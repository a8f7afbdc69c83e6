/*
 * Fetches an active instance's system configuration and product information from its management
 * server and checks them against what the installer expects. GetConfigAndValidateAsync calls
 * GetConfigInformationAsync, which runs the sign-in, system-configuration and product-information
 * requests in that order. Each request goes through MakeRequestWithRetriesAsync. A fetch failure
 * becomes a status; otherwise the version is compared and the database whose purpose is Ms gets a
 * basic connection test. The request steps share the base class's HttpClient and active-instance
 * credentials.
 */
using Serilog;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.Client;

namespace Dratavo.Connect.Installer.Common.Services.Failover;

public class FailoverConfigLoaderService : MsApiBasedServiceBase
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(FailoverConfigLoaderService));

    /// <summary>
    /// Each request is tried up to three times, with a three-second wait between attempts. A
    /// request that keeps failing therefore spends about six seconds waiting before it throws.
    /// </summary>
    private const int retriesCount = 3;
    private const int retriesDelayMilliseconds = 3000;

    public FailoverConfigLoaderService(ActiveInstanceCredentialsDto credentialsDto) : base(credentialsDto)
    {
    }

    /// <summary>
    /// Checks run in sequence, and a later failure overwrites an earlier one. For example, a
    /// version mismatch followed by a failed database test ends as DbConnectionFailed, and
    /// FailDetails holds only the database message.
    /// </summary>
    public async Task<FailoverConfigValidationResult> GetConfigAndValidateAsync(FailoverConfigValidationParams validationParams, CancellationToken cancellationToken = default)
    {
        var resultStatus = ConfigValidationStatuses.Valid;
        FailoverConfigInformation configInformation = null;
        string failDetails = null;
        try
        {
            configInformation = await GetConfigInformationAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Cancellation and exhausted retries both end up here. The caller sees
            // FailedToRequestConfig with the exception message instead of an exception.
            resultStatus = ConfigValidationStatuses.FailedToRequestConfig;
            failDetails = ex.Message;
        }

        // Validation runs only after a successful fetch. configInformation is non-null here, so
        // the null-conditional operators only guard nested members that may be missing.
        if (resultStatus == ConfigValidationStatuses.Valid)
        {
            Log.Information(configInformation?.ToString());

            var version = configInformation?.ProductInformation?.ProductVersion;

            // A missing or empty version counts as a mismatch, not as a fetch failure.
            if (string.IsNullOrEmpty(version))
            {
                failDetails = "Version is not present";
                resultStatus = ConfigValidationStatuses.VersionMismatch;
            }
            else if (string.Compare(validationParams.ExpectedVersion, version, true) != 0)
            {
                failDetails = $"Version mismatch. Expected version = {validationParams.ExpectedVersion}, active instance version = {version}";
                resultStatus = ConfigValidationStatuses.VersionMismatch;
            }

            // Only the first database entry with purpose Ms is tested. A missing Databases list
            // also yields null and takes the DbConnectionFailed branch.
            var masterDb = configInformation?.SystemConfiguration?.Databases?.FirstOrDefault(x => x.Purpose == ConfigDatabasePurposes.Ms);
               
            // master db config is unexpectedly absent in config received from server
            if (masterDb == null)
            {
                failDetails = "Could not establish the connection to the Connect database. Did not receive MS DB Config";
                resultStatus = ConfigValidationStatuses.DbConnectionFailed;
            }
            else
            {
                var connectionService = new ConnectionStringService(null, null); // the connection test uses neither service
                var userPasswordTestResult = await connectionService.TestBasicConnectionAsync(
                    masterDb.ServerHost,
                    masterDb.UseWindowsIntegratedSecurity,
                    masterDb.UserId,
                    masterDb.UserPassword, false, x => x);

                // Any status other than SUCCESS fails the check. The test's own details are not
                // copied into FailDetails.
                if (userPasswordTestResult.Status != SqlTestStatus.SUCCESS)
                {
                    failDetails = "Could not establish the connection to the Connect database";
                    resultStatus = ConfigValidationStatuses.DbConnectionFailed;
                }
            }
        }

        // ConfigInformation is returned even when a check failed. It is null only when the fetch
        // itself failed.
        return new FailoverConfigValidationResult
        {
            ResultStatus = resultStatus,
            ValidationParams = validationParams,
            ConfigInformation = configInformation,
            FailDetails = failDetails
        };
    }

    private async Task<FailoverConfigInformation> GetConfigInformationAsync(CancellationToken cancellationToken = default)
    {
        Log.Debug($"Try to get failover configuration from {nameof(activeInstanceCredentialsDto.BaseUrl)} = {{S}}", activeInstanceCredentialsDto.BaseUrl);
        // The sign-in step's return value is discarded. If sign-in fails after all retries, the
        // method throws before configuration is requested.
        await MakeRequestWithRetriesAsync("SignIn", cancellationToken, MakeSignInStepAsync).ConfigureAwait(false);

        var systemConfiguration = await MakeRequestWithRetriesAsync("GetSystemConfiguration", cancellationToken, MakeGetSystemConfigurationStepAsync).ConfigureAwait(false);

        var productInformation = await MakeRequestWithRetriesAsync("GetProductInformation", cancellationToken, MakeGetProductInformationStepAsync).ConfigureAwait(false);

        return new FailoverConfigInformation
        {
            SystemConfiguration = systemConfiguration,
            ProductInformation = productInformation
        };
    }

    private async Task<ConfigSystemView> MakeGetSystemConfigurationStepAsync(CancellationToken cancellationToken = default)
    {
        // A new client is built on each attempt around the shared HttpClient.
        var client = new FailoverClient(activeInstanceCredentialsDto.BaseUrl, HttpClient);
        
        return await client.GetSystemConfigurationAsync(cancellationToken).ConfigureAwait(false);
    }

    private async Task<ProductInformationView> MakeGetProductInformationStepAsync(CancellationToken cancellationToken = default)
    {
        var client = new LicenseClient(activeInstanceCredentialsDto.BaseUrl, HttpClient);

        return await client.GetProductInformationAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the first successful result, and every exception from requestMaker is logged and
    /// retried. Example: attempts 1 and 2 fail, each followed by a 3000 ms delay, and attempt 3
    /// succeeds and its value is returned. If attempt 3 also fails, no delay follows and the
    /// generic exception is thrown.
    /// </summary>
    private async Task<T> MakeRequestWithRetriesAsync<T>(string requestTypeId, CancellationToken cancellationToken, Func<CancellationToken, Task<T>> requestMaker)
    {
        var tryCounter = 1;
        while (tryCounter <= retriesCount)
        {
            // The token is checked before each attempt, so a cancelled token stops the loop
            // instead of making another request.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }

            Log.Debug("Make {RequestTypeId} request...", requestTypeId);

            try
            {
                return await requestMaker(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Try {{TryCounter}}, failed: {{ExMessage}}", tryCounter, ex.Message);
            }

            if (tryCounter < retriesCount)
            {
                Log.Debug($"Delay before retry = {{RetriesDelayMilliseconds}}", retriesDelayMilliseconds);
                // The delay observes the token, so cancelling during the wait throws out of this
                // method.
                await Task.Delay(retriesDelayMilliseconds, cancellationToken).ConfigureAwait(false);
            }

            tryCounter++;
        }

        Log.Error("Request {RequestTypeId} failed", requestTypeId);
        // The last attempt's exception is only logged, not attached to the thrown exception.
        throw new Exception($"Request {requestTypeId} failed {retriesCount} times");
    }
}
