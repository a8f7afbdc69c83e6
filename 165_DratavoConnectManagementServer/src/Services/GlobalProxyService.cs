/*
 * Turns a stored or edited proxy setting into the process-wide default web proxy and into the
 * proxy settings for CloudLink connections. ConfigureGlobalProxy builds a WebProxy through
 * BuildWebProxyFromConfig, which checks the input and throws InvalidArgumentException on bad
 * values. TestGlobalProxyConfig builds the same proxy and sends one GET request through it.
 * GlobalProxyConfigFromView merges an edited view into the stored config, and GetGlobalProxyConfig
 * loads that config from the settings database. ValidateAddress and GetStrippedAddress prepare the
 * address for both paths.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.CloudLinkIntegration;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Utilities.Extensions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.ManagementServer.Services;

public class GlobalProxyService : IGlobalProxyService
{
    /// <summary>
    /// The limit counts string characters and applies to both the proxy address and the test URL.
    /// </summary>
    private const int MaxAddressLength = 255;
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    ///     Constructor.
    /// </summary>
    public GlobalProxyService(ISettingsDatabaseService settingsDatabaseService, ICloudLinkConnectionFactory cloudLinkConnectionFactory)
    {
        SettingsDatabaseService = settingsDatabaseService;
        CloudLinkConnectionFactory = cloudLinkConnectionFactory;
    }

    private ISettingsDatabaseService SettingsDatabaseService { get; }

    private ICloudLinkConnectionFactory CloudLinkConnectionFactory { get; }

    /// <inheritdoc />
    public void ConfigureGlobalProxy(GlobalProxyConfig? globalProxyConfig)
    {
        if (globalProxyConfig is null || !globalProxyConfig.Enabled)
        {
            Log.Information("Disabling global proxy");

            // DefaultWebProxy is static, so this setting affects every later WebRequest in the
            // process, not just one caller.
            WebRequest.DefaultWebProxy = null;
            CloudLinkConnectionFactory.SetProxyConfiguration(null, null);
        }
        else
        {
            // The builder can throw before either assignment, so an invalid config leaves the
            // previous proxy settings in place.
            var proxy = BuildWebProxyFromConfig(globalProxyConfig);
            WebRequest.DefaultWebProxy = proxy;

            string? proxyAddress;
            if (globalProxyConfig.RequireAuthentication)
            {
                var uriBuilder = new UriBuilder(proxy.Address)
                {
                    UserName = globalProxyConfig.Username,
                    Password = globalProxyConfig.Password
                };
                proxyAddress = uriBuilder.ToString();
            }
            else
            {
                proxyAddress = proxy.Address.ToString();
            }

            CloudLinkConnectionFactory.SetProxyConfiguration(proxyAddress, globalProxyConfig.DomainExceptions);
        }
    }

    /// <summary>
    /// Reads the settings row named "GlobalProxyConfig"; the result is null when no such row
    /// exists.
    /// </summary>
    public GlobalProxyConfig? GetGlobalProxyConfig(ApplicationDbContext dbContext)
    {
        return SettingsDatabaseService.FindSettingByName<GlobalProxyConfig>(dbContext, "GlobalProxyConfig");
    }

    /// <summary>
    ///     Create a WebProxy object from a GlobalProxyConfig
    /// </summary>
    /// <param name="globalProxyConfig"> global proxy config to build web proxy from </param>
    /// <returns> a WebProxy object </returns>
    private static WebProxy BuildWebProxyFromConfig(GlobalProxyConfig? globalProxyConfig)
    {
        if (globalProxyConfig == null)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsNullGlobalProxyConfigSetting, nameof(GlobalProxyConfigView));
        }

        // Some value checks.
        if (globalProxyConfig.Enabled && string.IsNullOrWhiteSpace(globalProxyConfig.Address))
        {
            throw new InvalidArgumentException(ErrorCode.ProxyAddressNull, "Address");
        }

        if (globalProxyConfig.Enabled)
        {
            // The port is checked only when the proxy is enabled. Authentication needs a username
            // in every case, but an empty password is accepted.
            if (globalProxyConfig.Port is < 1 or > 65535)
            {
                throw new InvalidArgumentException(ErrorCode.ProxyPortInvalid, "Port");
            }
        }

        if (globalProxyConfig.RequireAuthentication && string.IsNullOrWhiteSpace(globalProxyConfig.Username))
        {
            throw new InvalidArgumentException(ErrorCode.ProxyAuthCredentialsRequired, nameof(GlobalProxyConfigView));
        }

        // This check runs even for a disabled config, so TestGlobalProxyConfig rejects a disabled
        // config that has a blank address.
        ValidateAddress(globalProxyConfig.Address);
        var suppliedAddress = GetStrippedAddress(globalProxyConfig.Address);

        var address = $"http://{suppliedAddress}:{globalProxyConfig.Port}";
        var exceptions = globalProxyConfig.DomainExceptions?.ToArray();

        // A null exception list is allowed, and lists of up to 100 entries pass.
        if (exceptions.IsNotNull() && exceptions.Length > 100)
        {
            throw new InvalidArgumentException(ErrorCode.ProxyDomainExceptionsListIsTooLong, "DomainExceptions");
        }

        if (!globalProxyConfig.RequireAuthentication)
        {
            Log.Debug("Building unauthenticated web proxy for address {Address}", address);
            // The second argument turns on bypass for local addresses.
            return new WebProxy(address, true, exceptions);
        }

        // Build authenticated web proxy.
        var credentials = new NetworkCredential(globalProxyConfig.Username, globalProxyConfig.Password);
        Log.Debug("Building authenticated web proxy for address {Address}", address);
        return new WebProxy(address, true, exceptions, credentials);
    }

    /// <inheritdoc />
    public async Task TestGlobalProxyConfig(GlobalProxyConfig globalProxyConfig)
    {
        // A blank test address falls back to a fixed default URL, which still goes through
        // ValidateAddress.
        var addressToCheck = string.IsNullOrWhiteSpace(globalProxyConfig.TestConnectionAddress) ? "https://connectivity-check.example" : globalProxyConfig.TestConnectionAddress;
        ValidateAddress(addressToCheck);

        // Each test gets its own handler and client, and both are disposed when the method
        // returns, so the global proxy is left unchanged.
        using var httpClientHandler = new HttpClientHandler();
        httpClientHandler.Proxy = BuildWebProxyFromConfig(globalProxyConfig);
        httpClientHandler.UseProxy = true;

        using var client = new HttpClient(httpClientHandler);

        Log.Debug("Send Request to {TestConnectionAddress} via proxy service {Address}:{Port}",
            addressToCheck, globalProxyConfig.Address, globalProxyConfig.Port);

        var isSuccessStatusCode = false;
        // Any exception, such as a DNS failure, a timeout or a refused proxy, is treated the same
        // as a non-success status code.
        try
        {
            var result = await client.GetAsync(addressToCheck).ConfigureAwait(false);
            Log.Debug("Status code: {ResponseStatusCode}, Reason: {ResponseReasonPhrase}", result.StatusCode, result.ReasonPhrase);
            isSuccessStatusCode = result.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            isSuccessStatusCode = false;
        }

        if (!isSuccessStatusCode)
        {
            Log.Error("Test proxy service connection: request failed.");
            throw new FailedServiceCallException(ErrorCode.ProxyTestFailed);
        }

        Log.Debug("Test proxy service connection: Success.");
    }

    /// <summary>
    ///     Converts a GlobalProxyConfigView to a GlobalProxyConfig.
    /// </summary>
    /// <returns>GlobalProxyConfig </returns>
    public GlobalProxyConfig GlobalProxyConfigFromView(GlobalProxyConfig? globalProxyConfig, GlobalProxyConfigView? globalProxyConfigView)
    {
        // Fields that are not overwritten below keep their stored values, so turning the proxy off
        // keeps the address and port for later use.
        if (globalProxyConfig is null)
        {
            globalProxyConfig = new GlobalProxyConfig();
        }

        if (globalProxyConfigView is null || !globalProxyConfigView.Enabled)
        {
            globalProxyConfig.Enabled = false;
        }
        else
        {
            globalProxyConfig.Enabled = globalProxyConfigView.Enabled;
            globalProxyConfig.RequireAuthentication = globalProxyConfigView.RequireAuthentication;

            if (globalProxyConfigView.RequireAuthentication)
            {
                globalProxyConfig.Username = globalProxyConfigView.Username;

                //To be able to edit the proxy password, it must be sent to the server as plain text.
                if (globalProxyConfigView.Password.IsNotNull() && globalProxyConfigView.Password.SecretPresent)
                {
                    globalProxyConfig.Password = globalProxyConfigView.Password.Secret;
                }
            }
            else
            {
                // Turning authentication off clears both stored credentials.
                globalProxyConfig.Username = null;
                globalProxyConfig.Password = null;
            }

            globalProxyConfig.Address = globalProxyConfigView.Address;
            globalProxyConfig.Port = globalProxyConfigView.Port;
            globalProxyConfig.DomainExceptions = globalProxyConfigView.DomainExceptions;
            globalProxyConfig.TestConnectionAddress = globalProxyConfigView.TestConnectionAddress;
        }

        return globalProxyConfig;
    }

    /// <summary>
    /// This method used to validate the proxy address.
    /// </summary>
    private static void ValidateAddress(string? address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            Log.Error("Address is null or empty");
            throw new InvalidArgumentException(ErrorCode.ProxyAddressNull, nameof(address));
        }

        if (address.Length > MaxAddressLength)
        {
            Log.Error("Address length is larger than 255 bytes");
            throw new InvalidArgumentException(ErrorCode.ProxyAddressNull, nameof(address));
        }
    }

    /// <summary>
    /// This method used to get stripped address.
    /// </summary>
    private static string GetStrippedAddress(string suppliedAddress)
    {
        if (suppliedAddress.Contains("://"))
        {
            var splitString = new[] { "://" };
            suppliedAddress = suppliedAddress.Split(splitString, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        }

        return suppliedAddress;
    }
}
