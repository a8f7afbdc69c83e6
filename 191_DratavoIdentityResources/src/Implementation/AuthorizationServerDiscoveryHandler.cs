/*
 * Fetches an OpenID Connect discovery document and then its JSON Web Key Set from an authority.
 * Both constructors only store the authority address; the two public methods wrap it in an
 * OIDCDiscoveryDocumentRequest and hand it to a private worker, one async and one blocking, which
 * follow the same steps. Each worker parses the address into an endpoint, checks its scheme
 * against the request policy, GETs the document, parses it, then GETs the jwks_uri and attaches
 * the key set. Most HTTP, parsing and network failures come back as an error DiscoveryResponse
 * rather than an exception. Each call creates its own HttpClient.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Identity.Resources.Configuration;
using Dratavo.Identity.Resources.Contracts;
using Dratavo.Identity.Resources.Exception;
using Dratavo.Identity.Resources.Extensions;
using Dratavo.Identity.Resources.Model;

namespace Dratavo.Identity.Resources.Implementation;

/// <summary>
/// Provides implementation for get discovery document.
/// </summary>
[ExcludeFromCodeCoverage]
public class AuthorizationServerDiscoveryHandler : IAuthorizationServerDiscoveryHandler
{
    /// <summary>
    /// Gets or sets the authority base address.
    /// </summary>
    /// <value>
    /// The authority base address.
    /// </value>
    public string AuthorityBaseAddress { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AuthorizationServerDiscoveryHandler" /> class.
    /// </summary>
    /// <param name="authorityAddress">The authority address.</param>
    public AuthorizationServerDiscoveryHandler(string authorityAddress)
    {
        // No validation happens here; a null or empty address only fails later, when a document is
        // requested.
        AuthorityBaseAddress = authorityAddress;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AuthorizationServerDiscoveryHandler" /> class.
    /// </summary>
    /// <param name="dratavoIdentityConfig">The dratavo identity configuration.</param>
    /// <exception cref="System.ArgumentNullException">dratavoIdentityConfig</exception>
    /// <exception cref="Dratavo.Identity.Resources.Exception.ConfigurationNotFoundException">You have to set BaseAddress key in config file.</exception>
    public AuthorizationServerDiscoveryHandler(DratavoIdentityConfig dratavoIdentityConfig)
    {
        // This overload checks its input up front, unlike the string overload.
        if (dratavoIdentityConfig == null)
        {
            throw new ArgumentNullException(nameof(dratavoIdentityConfig));
        }

        // An empty BaseAddress is rejected with a configuration error, so instances built from
        // config always have a non-empty authority.
        if (string.IsNullOrEmpty(dratavoIdentityConfig.BaseAddress))
        {
            throw new ConfigurationNotFoundException("You have to set BaseAddress key in config file.");
        }

        AuthorityBaseAddress = dratavoIdentityConfig.BaseAddress;
    }

    /// <summary>
    /// Gets the client discovery document asynchronous.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Returns discovery response document.</returns>
    public async Task<DiscoveryResponse> GetDiscoveryDocumentAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        // AuthorityBaseAddress is public and settable, so the value read here is whatever it holds
        // at call time. ConfigureAwait(false) keeps the continuation off the caller's
        // synchronization context.
        return await GetDiscoveryDocumentByHttpClientAsync(new OIDCDiscoveryDocumentRequest { Address = AuthorityBaseAddress }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the discovery document.
    /// </summary>
    /// <returns>Returns discovery response document.</returns>
    public DiscoveryResponse GetDiscoveryDocument()
    {
        // Blocking counterpart of GetDiscoveryDocumentAsync; it goes through the synchronous
        // worker rather than waiting on the async one.
        return GetDiscoveryDocumentByHttpClient(new OIDCDiscoveryDocumentRequest { Address = AuthorityBaseAddress });
    }

    /// <summary>
    /// Gets the discovery document by HTTP client asynchronous.
    /// </summary>
    /// <returns>Returns discovery response document.</returns>
    private async Task<DiscoveryResponse> GetDiscoveryDocumentByHttpClientAsync(OIDCDiscoveryDocumentRequest request = null, System.Threading.CancellationToken cancellationToken = default)
    {
        // A null request falls back to a default one, whose Address then feeds the Uri and
        // endpoint parsing below.
        if (request == null)
        {
            request = new OIDCDiscoveryDocumentRequest();
        }

        HttpClient client = new HttpClient
        {
            BaseAddress = new Uri(request.Address)
        };

        string url = null;
        if (!StringExtensions.IsExists(request.Address))
        {
            url = request.Address;
        }
        else
        {
            // This throw is outside the try blocks, so it reaches the caller instead of becoming
            // an error DiscoveryResponse.
            throw new ArgumentNullException("Base address can not be null");
        }

        // ParseUrl splits the address into the authority, used for the policy, and the full
        // discovery document URL that is actually requested.
        DiscoveryEndpoint discoveryDocumentEndpoint = DiscoveryClient.ParseUrl(url);
        string authority = discoveryDocumentEndpoint.Authority;
        string discoveryDocumentUrl = discoveryDocumentEndpoint.Url;

        if (StringExtensions.IsExists(request.Policy.Authority))
        {
            request.Policy.Authority = authority;
        }

        string jwksUrl = "";

        // A scheme the policy rejects gives an error response without any network call being made.
        if (!DiscoveryEndpoint.IsSecureScheme(new Uri(discoveryDocumentUrl), request.Policy))
        {
            return new DiscoveryResponse(new InvalidOperationException("HTTPS required"), "Error connecting to " + discoveryDocumentUrl);
        }

        try
        {
            var httpRequest = new HttpRequestMessage(HttpMethod.Get, discoveryDocumentUrl);
            var response = await client.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);

            string responseContent = null;
            if (response.Content != null)
            {
                responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }

            // A non-success status returns an error that carries the status code, reason phrase
            // and any body that was read.
            if (!response.IsSuccessStatusCode)
            {
                return new DiscoveryResponse(response.StatusCode, "Error connecting to " + discoveryDocumentUrl + ": " + response.ReasonPhrase, responseContent);
            }

            // Parsing applies the request policy, so policy violations surface through IsError
            // rather than as exceptions.
            DiscoveryResponse disco = new DiscoveryResponse(responseContent, request.Policy);

            // A document that failed to parse or validate is returned as is, and no key set is
            // fetched.
            if (disco.IsError)
            {
                return disco;
            }

            try
            {
                // The key set is requested only when the document names a jwks_uri; otherwise the
                // document is returned with no KeySet.
                jwksUrl = disco.JwksUri;
                if (jwksUrl != null)
                {
                    // The same client is reused, and response and responseContent are overwritten
                    // by the key set reply.
                    response = await client.GetAsync(jwksUrl, cancellationToken).ConfigureAwait(false);

                    if (response.Content != null)
                    {
                        responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        return new DiscoveryResponse(response.StatusCode, "Error connecting to " + jwksUrl + ": " + response.ReasonPhrase, responseContent);
                    }

                    // Only a successful key set response is attached, so a returned success always
                    // pairs the document with its keys when jwks_uri exists.
                    disco.KeySet = new JsonWebKeySet(responseContent);
                }

                return disco;
            }
            catch (System.Exception ex)
            {
                // Failures while fetching or parsing the key set are labelled with the jwks URL,
                // not the discovery URL.
                return new DiscoveryResponse(ex, "Error connecting to " + jwksUrl);
            }
        }
        catch (System.Exception ex)
        {
            // Any other exception from the document request or parsing, including cancellation, is
            // turned into an error response labelled with the discovery URL.
            return new DiscoveryResponse(ex, "Error connecting to " + discoveryDocumentUrl);
        }
    }

    /// <summary>
    /// Gets the discovery document by HTTP client.
    /// </summary>
    /// <returns>Returns discovery response document.</returns>
    private DiscoveryResponse GetDiscoveryDocumentByHttpClient(OIDCDiscoveryDocumentRequest request = null)
    {
        // With a default token this synchronous path cannot be cancelled; it waits until
        // HttpClient finishes or times out.
        CancellationToken cancellationToken = default;

        if (request == null)
        {
            request = new OIDCDiscoveryDocumentRequest();
        }

        HttpClient client = new HttpClient
        {
            BaseAddress = new Uri(request.Address)
        };

        string url = null;
        if (!StringExtensions.IsExists(request.Address))
        {
            url = request.Address;
        }
        else
        {
            // Unlike the async worker, this path raises a plain Exception here, and it escapes to
            // the caller because it is outside the try.
            throw new System.Exception("Base address can not be null");
        }

        DiscoveryEndpoint discoveryDocumentEndpoint = DiscoveryClient.ParseUrl(url);
        string authority = discoveryDocumentEndpoint.Authority;
        string discoveryDocumentUrl = discoveryDocumentEndpoint.Url;

        if (StringExtensions.IsExists(request.Policy.Authority))
        {
            request.Policy.Authority = authority;
        }

        string jwksUrl = "";

        if (!DiscoveryEndpoint.IsSecureScheme(new Uri(discoveryDocumentUrl), request.Policy))
        {
            return new DiscoveryResponse(new InvalidOperationException("HTTPS required"), "Error connecting to " + discoveryDocumentUrl);
        }

        try
        {
            var httpRequest = new HttpRequestMessage(HttpMethod.Get, discoveryDocumentUrl);
            // Result blocks the calling thread; a failed send surfaces as an AggregateException,
            // which the outer catch turns into an error response.
            HttpResponseMessage response = client.SendAsync(httpRequest, cancellationToken).Result;

            string responseContent = null;
            if (response.Content != null)
            {
                responseContent = response.Content.ReadAsStringAsync().Result;
            }

            if (!response.IsSuccessStatusCode)
            {
                return new DiscoveryResponse(response.StatusCode, "Error connecting to " + discoveryDocumentUrl + ": " + response.ReasonPhrase, responseContent);
            }

            DiscoveryResponse disco = new DiscoveryResponse(responseContent, request.Policy);

            if (disco.IsError)
            {
                return disco;
            }

            try
            {
                jwksUrl = disco.JwksUri;
                if (jwksUrl != null)
                {
                    // Blocks again for the key set request, reusing the same client and
                    // overwriting the earlier response.
                    response = client.GetAsync(jwksUrl, cancellationToken).Result;

                    if (response.Content != null)
                    {
                        responseContent = response.Content.ReadAsStringAsync().Result;
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        return new DiscoveryResponse(response.StatusCode, "Error connecting to " + jwksUrl + ": " + response.ReasonPhrase, responseContent);
                    }

                    disco.KeySet = new JsonWebKeySet(responseContent);
                }

                return disco;
            }
            catch (System.Exception ex)
            {
                return new DiscoveryResponse(ex, "Error connecting to " + jwksUrl);
            }
        }
        catch (System.Exception ex)
        {
            return new DiscoveryResponse(ex, "Error connecting to " + discoveryDocumentUrl);
        }
    }
}
