/*
 * Sends authenticated requests to the orchestration service and caches one password-grant access
 * token across calls. Each public method passes a delegate to a private wrapper that creates a
 * fresh HttpClient, makes sure a current token is held, and then runs the delegate, which reads
 * the cached token field. The token is refetched when absent or once the configured cache window
 * has passed since it was obtained. The lifetime reported by the identity server is not consulted.
 * Non-success HTTP statuses surface as exceptions thrown by the extension methods.
 */
using System.Net.Http.Headers;

using Dratavo.CloudLink.Broker.Abstractions;

namespace Dratavo.CloudLink.Broker.Orchestration;

/// <summary>
/// Used when accessing the identity server.
/// </summary>
public sealed class OrchestrationProxy
{
    private readonly OrchestrationConfiguration _configuration;
    /// <summary>
    /// Fixed at construction from TokenCacheTimeoutSeconds; for example, 300 gives a five-minute
    /// window after each successful fetch.
    /// </summary>
    private readonly TimeSpan _tokenCacheTimeout;
    private readonly ConfigurationExtensions _configurationExtensions;

    private DateTime _tokenExpirationTime;
    private string? _token;

    public OrchestrationProxy(OrchestrationConfiguration configuration, ConfigurationExtensions configurationExtensions)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _tokenCacheTimeout = TimeSpan.FromSeconds(configuration.TokenCacheTimeoutSeconds);
        _configurationExtensions = configurationExtensions ?? throw new ArgumentNullException(nameof(configurationExtensions));
    }

    public async Task<TResponse?> Get<TResponse>(string endpoint, string identifier)
    {
        TResponse? result = await RequestResponse(
            async c =>
            {
                // The null-forgiving token is read only after the wrapper's GetToken call has
                // either set it or thrown.
                TResponse? result = await c.GetRequest<TResponse?>(endpoint, _token!, identifier);
                return result;
            });

        return result;
    }

    public async Task<TResponse?> RequestResponse<TRequest, TResponse>(HttpMethod method, string endpoint, TRequest request)
    {
        TResponse? result = await RequestResponse(
            async c =>
            {
                TResponse? result = await c.RequestResponse<TRequest, TResponse>(method, endpoint, _token!, request);
                return result;
            });

        return result;
    }

    public async Task VoidRequest<T>(HttpMethod method, string endpoint, T request)
    {
        // SendRequest's status check still applies, but the response itself is discarded.
        await VoidRequest(async c => await c.SendRequest(method, endpoint, _token!, request));
    }

    /// <summary>
    /// The token must be fetched before the delegate runs, because the delegate reads _token while
    /// building its request. The client is disposed when this method returns.
    /// </summary>
    private async Task<T> RequestResponse<T>(Func<HttpClient, Task<T>> request)
    {
        using HttpClient client = new();
        await GetToken(client);
        T result = await request(client);
        return result;
    }

    private async Task VoidRequest(Func<HttpClient, Task> request)
    {
        using HttpClient client = new();
        await GetToken(client);
        await request(client);
    }

    private async Task GetToken(HttpClient client)
    {
        // For example, with a 300-second window and a token fetched at 10:00:00, a call at
        // 10:04:59 reuses it and one at 10:05:00 refreshes it.
        if (_token == null || DateTime.Now >= _tokenExpirationTime)
        {
            await ForceGetToken(client);
        }
    }

    /// <summary>
    /// The password and secret are decrypted on every refresh. The client id and secret are sent as
    /// a basic authorization header on the token request.
    /// </summary>
    private async Task ForceGetToken(HttpClient client)
    {
        // The shared token is replaced only on success; a failed request leaves the expired one, so the next call refreshes again.
        string? token = await client.GetPasswordToken(
            HttpMethod.Post,
            _configuration.AuthorizationEndpoint,
            _configuration.UserName!,
            _configurationExtensions.DecryptText(_configuration.Password),
            _configuration.ClientId!,
            _configurationExtensions.DecryptText(_configuration.Secret));

        // GetPasswordToken yields null when the response JSON lacks access_token; that case
        // becomes an exception naming the authorization endpoint.
        if (token == null)
        {
            throw new InvalidOperationException($"Unable to obtain authorization token: {_configuration.AuthorizationEndpoint}");
        }

        _token = token;

        // The window is measured in local time from when the token arrived, not from when it was
        // requested.
        _tokenExpirationTime = DateTime.Now + _tokenCacheTimeout;
    }
}
