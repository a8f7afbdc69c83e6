/*
 * Wraps a ticketing REST API behind IXsightClientAPI, using one shared HttpClient whose server
 * certificates are checked against a trusted root held by the certificate handler. SetConfig must
 * run first: it stores the credentials, the base URL and the default group, replaces the trusted
 * root, and resets the token expiry. Each public request first calls GetTokenMaybe, which fetches
 * a password-grant token only when the cached one has expired and installs it as the client's
 * default Bearer header. Each request then builds a URI relative to the base, logs the response
 * body on failure, and throws through EnsureSuccessStatusCode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common.Certificate;

namespace Dratavo.Connect.XsightIntegration;

public interface IXsightClientAPI
{
    void SetConfig(
        string username,
        string password, 
        string clientid, 
        string secret, 
        X509Certificate2 trustedRoot, 
        string restApiBase,
        int defaultGroupId);

    Task TestGetToken();
    Task<string> CreateTicket(string title,
                        string description,
                        string priority,
                        string method,
                        Guid reporterPublicId,
                        string status,
                        IEnumerable<string>? deviceIds);

    Task<TicketSearchResult> SearchTicketsByDevice(string deviceId, string? searchText, string? sortProperty, bool sortAsc, int? skip, int? take);

    Task SetTicketStatus(string ticketId, string status);
}

public class XsightClientAPI: IXsightClientAPI
{
    /// <summary>
    /// The logger is tagged with the declaring type, so log entries can be filtered by this class.
    /// </summary>
    static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    HttpClient client;
    JsonSerializerOptions lax;

    string _username, _password, _clientId, _secret;
    X509Certificate2 _trustedRoot;
    string _baseRestUriForRawQueries;
    int _groupId;

    string _token;
    CertificateHandler certificateHandler;

    public XsightClientAPI()
    {
        // These options are used only to deserialize ticket and search responses: names match
        // case-insensitively, and comments and unknown members are skipped. GetToken uses default
        // options and relies on the JsonPropertyName attributes of Token instead.
        this.lax = new JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            IgnoreReadOnlyProperties = true,
            IncludeFields = true,
            UnmappedMemberHandling = System.Text.Json.Serialization.JsonUnmappedMemberHandling.Skip
        };

        certificateHandler = new CertificateHandler("XSight cert handler");

        var handler = new HttpClientHandler();
        // Every server certificate the client sees is checked by certificateHandler, whose CA list
        // SetConfig replaces, so a later change of trusted root takes effect without rebuilding
        // the client.
        handler.ServerCertificateCustomValidationCallback = certificateHandler.VerifyCertificate;
        client = new HttpClient(handler);
    }

    /// <summary>
    /// The token expires at:
    /// </summary>
    DateTimeOffset tokenExpiresAt = DateTimeOffset.MinValue;
    /// <summary>
    /// This many seconds are taken off expires_in so the token is renewed before the server rejects
    /// it. For example, expires_in 3600 gives a cached lifetime of 3570 seconds.
    /// </summary>
    int REFRESH_TOKEN_EARLY_SECONDS = 30;


    public void SetConfig(
        string username, 
        string password, 
        string clientid, 
        string secret, 
        X509Certificate2 trustedRoot, 
        string restApiBase,
        int defaultGroupId)
    {
        _username = username;
        _password = password;
        _clientId = clientid;
        _secret = secret;
        _trustedRoot = trustedRoot;

        _baseRestUriForRawQueries = EnsureUrlSlash(restApiBase);
        _groupId = defaultGroupId;

        certificateHandler.ClearCACertificates();
        certificateHandler.AddCACertificate(_trustedRoot);

        // Resetting the expiry to MinValue makes the next request fetch a token with the new
        // credentials instead of reusing the old Bearer header.
        tokenExpiresAt = DateTimeOffset.MinValue;
    }

    public async Task TestGetToken()
    {
        await GetToken();
    }

    private string EnsureUrlSlash(string url)
    {
        if (!url.EndsWith("/"))
        {
            return url + "/";
        }
        else
        {
            return url;
        }
    }

    public async Task<string> CreateTicket(
        string title,
        string description,
        string priority,
        string method,
        Guid reporterPublicId,
        string status,
        IEnumerable<string>? deviceIds)
    {
        await GetTokenMaybe();

        var sw = Stopwatch.StartNew();

        // A request made before SetConfig fails here, because the base string is still null.
        var tryUri = new Uri(new Uri(_baseRestUriForRawQueries), "tickets");
        Log.Information("create ticket with {FinalUriAbsoluteUri}", tryUri.AbsoluteUri);

        var request = new HttpRequestMessage()
        {
            RequestUri = tryUri,
            Method = HttpMethod.Post,
        };
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));

        // The group always comes from the defaultGroupId given to SetConfig. No assignee is set.
        CreateTicket ticket = new CreateTicket()
        {
            Title = title,
            Description = description,
            Priority = priority,
            Status = status,
            ReportedMethod = method,
            ReporterPublicId = reporterPublicId,
            AssociatedDeviceIds = deviceIds,
            GroupId = _groupId
        };

        var json = JsonSerializer.Serialize<CreateTicket>(ticket);

        var content = new StringContent(
            json, 
            Encoding.UTF8, 
            "application/json"
        );

        request.Content = content;
        var response = await client.SendAsync(request);

        // The body is taken as a stream before the status check. On failure it is read again as a
        // string only so it can be logged.
        var responseContent = await response.Content.ReadAsStreamAsync();

        if (!response.IsSuccessStatusCode)
        {
            var responseAsString = await response.Content.ReadAsStringAsync();
            Log.Warning("response: {ResponseAsString}", responseAsString);
        }
        // A non-success status throws HttpRequestException after the body has been logged, so
        // nothing is deserialized.
        response.EnsureSuccessStatusCode();

        var newTicket = await JsonSerializer.DeserializeAsync<GetTicket>(responseContent, lax);

        Log.Information("ticket {NewTicketGroupId} created in {SwElapsedMilliseconds} ms", 
            newTicket.GroupId, sw.ElapsedMilliseconds);
        // Only the unprefixed TicketId is returned. The rest of the created ticket is dropped
        // after logging.
        return newTicket.TicketId;
    }

    public async Task<TicketSearchResult> SearchTicketsByDevice(string deviceId, string? searchText, string? sortProperty, bool sortAsc, int? skip, int? take)
    {
        await GetTokenMaybe();

        var sw = Stopwatch.StartNew();

        var baseUri = new Uri(_baseRestUriForRawQueries);
        // deviceId and searchText are both escaped before they are added to the query.
        string uriPart = string.Format("search/devices/d/tickets?deviceId={0}",
            Uri.EscapeDataString(deviceId)
        );

        // The search text filters on Title only and is escaped. When it is null or empty, no
        // filter parameter is sent.
        if (!String.IsNullOrEmpty(searchText))
        {
            uriPart += "&filter=Title:" + Uri.EscapeDataString(searchText);
        }

        if (!String.IsNullOrEmpty(sortProperty))
        {
            // "%2B" is an escaped '+', which marks ascending order. For example, sortProperty
            // "Title" with sortAsc true adds "&order=%2BTitle", and with sortAsc false adds
            // "&order=-Title".
            if (sortAsc)
            {
                uriPart += "&order=%2B" + sortProperty;
            }
            else
            {
                uriPart += "&order=-" + sortProperty;
            }
        }

        // Paging is added only when both skip and take are given. If only one is given, it is
        // ignored.
        if ((skip != null) && (take != null))
        {
            uriPart += $"&skip={skip}&take={take}";
        }

        var tryUri = new Uri(baseUri, uriPart);
        Log.Information("search tickets with {FinalUriAbsoluteUri}", tryUri.AbsoluteUri);

        var request = new HttpRequestMessage()
        {
            RequestUri = tryUri,
            Method = HttpMethod.Get,
        };
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));

        var response = await client.SendAsync(request);

        var responseContent = await response.Content.ReadAsStreamAsync();

        if (!response.IsSuccessStatusCode)
        {
            var responseAsString = await response.Content.ReadAsStringAsync();
            Log.Warning("response: {ResponseAsString}", responseAsString);
        }
        response.EnsureSuccessStatusCode();

        var results = await JsonSerializer.DeserializeAsync<TicketSearchResult>(responseContent, lax);

        Log.Information("{Total} results in {SwElapsedMilliseconds} ms", 
            results.Total, sw.ElapsedMilliseconds);

        return results;
    }

    public async Task SetTicketStatus(string ticketId, string status)
    {
        await GetTokenMaybe();

        var sw = Stopwatch.StartNew();
        // The path is built as tickets/{ticketId}/submit/{status}, so for example "42" and
        // "Closed" give "tickets/42/submit/Closed".
        var tryUri = new Uri(
            new Uri(_baseRestUriForRawQueries), 
            "tickets/" + ticketId + "/submit/" +  status
        );
        Log.Information("setting status with {FinalUriAbsoluteUri}", tryUri.AbsoluteUri);

        var request = new HttpRequestMessage()
        {
            RequestUri = tryUri,
            Method = HttpMethod.Put,
        };
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));

        var response = await client.SendAsync(request);

        var responseContent = await response.Content.ReadAsStreamAsync();
        var responseAsString = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            Log.Warning("response: {ResponseAsString} in {SwElapsedMilliseconds} ms", 
                responseAsString, sw.ElapsedMilliseconds);
        }
        else
        {
            // A successful response is expected to be an integer. -1 means the transition failed
            // and throws even though the status was 2xx. Any other integer is logged as
            // information. A non-integer body is logged as an error but does not throw.
            if (int.TryParse(responseAsString, out int ret))
            {
                // if we see "-1" in the output, the transition actually failed
                if (ret == -1)
                {
                    Log.Warning("response: {ResponseAsString} in {SwElapsedMilliseconds} ms",
                        responseAsString, sw.ElapsedMilliseconds);
                    throw new HttpRequestException("Ticket status transition failed: " + responseAsString);
                }
                else
                {
                    Log.Information("response: {ResponseAsString} in {SwElapsedMilliseconds} ms",
                        responseAsString, sw.ElapsedMilliseconds);
                }
            }
            else
            {
                Log.Error("response: {ResponseAsString} in {SwElapsedMilliseconds} ms",
                    responseAsString, sw.ElapsedMilliseconds);
            }
        }

        // For a non-success status this throws after the warning above. A 2xx response passes
        // through here.
        response.EnsureSuccessStatusCode();
    }

    private async Task<Token> GetToken()
    {
        var sw = Stopwatch.StartNew();

        // These are the form fields of an OAuth password grant, posted form-encoded to the token
        // endpoint.
        var formParams = new Dictionary<string, string>
        {
            { "grant_type", "password" },
            { "client_id", _clientId },
            { "client_secret", _secret },
            { "username", _username },
            { "password", _password },
        };

        var tryUri = new Uri(new Uri(_baseRestUriForRawQueries), "account/connect/token");
        Log.Information("getting token from {FinalUriAbsoluteUri}", tryUri.AbsoluteUri);

        var response = await client.PostAsync(
            tryUri.AbsoluteUri,
            new FormUrlEncodedContent(formParams)
        );

        var responseContent = await response.Content.ReadAsStreamAsync();

        if (!response.IsSuccessStatusCode)
        {
            var responseAsString = await response.Content.ReadAsStringAsync();
            Log.Warning("response: {ResponseAsString}", responseAsString);
        }
        response.EnsureSuccessStatusCode();

        // No options are passed here, so snake_case fields such as access_token map only through
        // Token's JsonPropertyName attributes.
        var token = await JsonSerializer.DeserializeAsync<Token>(responseContent);

        Log.Information("got token in {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
        return token;
    }


    private async Task GetTokenMaybe()
    {
        // tokenExpiresAt starts at MinValue and is reset by SetConfig, so the first call after
        // either of them always fetches a token.
        if (DateTimeOffset.UtcNow < tokenExpiresAt)
        {
            Log.Debug("using cached token");
            return;
        }

        var token = await GetToken();

        _token = token.AccessToken;

        // Removing the old header before adding the new one keeps a single Authorization value on
        // the shared client, which all later requests send.
        client.DefaultRequestHeaders.Remove("Authorization");
        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + _token);

        // If expires_in is 30 or less, the computed expiry is not in the future, so every call
        // fetches a new token.
        var tokenLifetimeSeconds = token.ExpiresIn - REFRESH_TOKEN_EARLY_SECONDS;
        tokenExpiresAt = DateTimeOffset.UtcNow.AddSeconds(tokenLifetimeSeconds);
    }
}
