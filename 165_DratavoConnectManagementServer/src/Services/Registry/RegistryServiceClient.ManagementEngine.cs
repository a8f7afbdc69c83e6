/*
 * Tests a candidate registry configuration without using or changing the client's stored token,
 * config or certificate handler. It builds its own HTTP handler and, when the config has a
 * certificate, checks the server against that CA. It then gets a token and sends one things/info
 * request. Each failure point maps to an error code: certificate loading and a rejected token or
 * request give RegistryInvalidRegistryServiceConfig, and an HttpRequestException during the token
 * step gives RegistryConnectionTimeout. It shares GetRegistryToken, BuildThingsInfoRequest and the
 * logger with the other part of the class.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Registry;

/// <inheritdoc cref="IRegistryServiceClient"/>
// ReSharper disable once InconsistentNaming
public partial class RegistryServiceClient
{
    /// <inheritdoc cref="IRegistryServiceClient.TestRegistryConnection"/>
    public async Task<(bool, ErrorCode?)> TestRegistryConnection(RegistryServiceConfig testConfig)
    {
        // Local handler and client are disposed when the method returns, so nothing from the test
        // outlives the call.
        using var httpHandler = new HttpClientHandler();
        
        // Set certificate if available
        if (!string.IsNullOrWhiteSpace(testConfig?.CertificateBase64))
        {
            try
            {
                // A bad Base64 or certificate payload throws here and is reported as an invalid
                // config rather than propagated.
                var certificate = new X509Certificate2(testConfig.CertificateBytes);

                var testCertHandler = new CertificateHandler("TestCertificateHandler");
                testCertHandler.AddCACertificate(certificate);

                // Replaces default server validation with the test handler's check against the
                // single CA added above.
                httpHandler.ServerCertificateCustomValidationCallback = testCertHandler.VerifyCertificate;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Test registry connection: Root certificate loading failed.");
                return (false, ErrorCode.RegistryInvalidRegistryServiceConfig);
            }
        }
        
        using var client = new HttpClient(httpHandler);
        
        // Try to obtain Registry token
        WebToken webToken;
        try
        {
            // No refresh token is passed because this test has no cached token to renew.
            webToken = await GetRegistryToken(client, testConfig, refreshToken: null);
        }
        catch (HttpRequestException ex)
        {
            Log.Error(ex, "Test registry connection: failed to obtain Registry token; connection timeout.");
            return (false, ErrorCode.RegistryConnectionTimeout);
        }

        // A null token means the token request completed but did not yield a token.
        if (webToken == null)
        {
            Log.Error("Test registry connection: Could not obtain token, request failed.");
            return (false, ErrorCode.RegistryInvalidRegistryServiceConfig);
        }

        // Construct things/info endpoint URL
        var endpointUrl = testConfig.Url + "/api/v1.0/things/info";
        Log.Debug("Send Request to Device Registry at {Endpoint}", endpointUrl);
        
        // Build HTTP request
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", webToken.AccessToken);
        // A null period leaves the URL without a period query parameter.
        var request = BuildThingsInfoRequest(endpointUrl, null);

        // Send request
        var response = await client.SendAsync(request).ConfigureAwait(false);
 
        Log.Debug("Status code: {ResponseStatusCode}, Reason: {ResponseReasonPhrase}", response.StatusCode, response.ReasonPhrase);
        
        // Validate response status
        if (!response.IsSuccessStatusCode)
        {
            Log.Error("Test registry connection: things/info request failed.");
            return (false, ErrorCode.RegistryInvalidRegistryServiceConfig);
        }

        Log.Debug("Test registry connection: Success.");
        // Success carries a null error code.
        return (true, null);
    }
}
