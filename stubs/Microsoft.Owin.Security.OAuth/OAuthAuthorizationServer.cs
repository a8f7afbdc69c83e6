// Stands in for the authorization-server part of the Microsoft.Owin.Security.OAuth package: the token endpoint
// (POST application/x-www-form-urlencoded, grant_type client_credentials, password, authorization_code or refresh_token,
// client credentials in the Basic header or the form), the authorize endpoint (the provider validates the redirect and
// answers the request), the provider callbacks that validate the client and the grant, and the JSON token reply
// {access_token, token_type, expires_in[, refresh_token]}; refusals answer 400 {error, error_description}.
namespace Microsoft.Owin.Security.OAuth
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Claims;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.Owin.Security.Infrastructure;
    using Microsoft.Owin.Security.Provider;

    public class OAuthAuthorizationServerOptions
    {
        public string AuthenticationType { get; set; } = "Bearer";

        public PathString TokenEndpointPath { get; set; }

        public PathString AuthorizeEndpointPath { get; set; }

        public IAuthenticationTokenProvider AuthorizationCodeProvider { get; set; }

        public IAuthenticationTokenProvider RefreshTokenProvider { get; set; }

        /// <summary>
        /// Turns the granted ticket into the access token when no <see cref="AccessTokenProvider"/> is set.
        /// </summary>
        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; }

        public OAuthAuthorizationServerProvider Provider { get; set; } = new OAuthAuthorizationServerProvider();

        public IAuthenticationTokenProvider AccessTokenProvider { get; set; }

        public TimeSpan AccessTokenExpireTimeSpan { get; set; } = TimeSpan.FromMinutes(20);
    }

    public class OAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context) => Task.FromResult(0);

        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            context.SetError("unsupported_grant_type");
            return Task.FromResult(0);
        }

        public virtual Task GrantClientCredentials(OAuthGrantClientCredentialsContext context)
        {
            context.SetError("unsupported_grant_type");
            return Task.FromResult(0);
        }

        /// <summary>
        /// A code or refresh token grant is accepted as received unless the provider decides otherwise.
        /// </summary>
        public virtual Task GrantAuthorizationCode(OAuthGrantAuthorizationCodeContext context)
        {
            context.Validated(context.Ticket);
            return Task.FromResult(0);
        }

        public virtual Task GrantRefreshToken(OAuthGrantRefreshTokenContext context)
        {
            context.Validated(context.Ticket);
            return Task.FromResult(0);
        }

        public virtual Task ValidateClientRedirectUri(OAuthValidateClientRedirectUriContext context) => Task.FromResult(0);

        public virtual Task AuthorizeEndpoint(OAuthAuthorizeEndpointContext context) => Task.FromResult(0);
    }

    /// <summary>
    /// Common outcome of a provider callback: validated, rejected, or an error.
    /// </summary>
    public abstract class BaseValidatingContext : BaseContext<OAuthAuthorizationServerOptions>
    {
        protected BaseValidatingContext(IOwinContext context, OAuthAuthorizationServerOptions options)
            : base(context, options)
        {
        }

        public bool IsValidated { get; private set; }

        public bool HasError { get; private set; }

        public string Error { get; private set; }

        public string ErrorDescription { get; private set; }

        public virtual bool Validated()
        {
            IsValidated = true;
            HasError = false;
            return true;
        }

        public void Rejected()
        {
            IsValidated = false;
            HasError = false;
        }

        public void SetError(string error) => SetError(error, null);

        public void SetError(string error, string errorDescription)
        {
            Error = error;
            ErrorDescription = errorDescription;
            Rejected();
            HasError = true;
        }
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext
    {
        private readonly IDictionary<string, string> _parameters;

        public OAuthValidateClientAuthenticationContext(IOwinContext context, OAuthAuthorizationServerOptions options, IDictionary<string, string> parameters)
            : base(context, options)
        {
            _parameters = parameters;
        }

        public string ClientId { get; private set; }

        /// <summary>
        /// Reads "Authorization: Basic base64(id:secret)".
        /// </summary>
        public bool TryGetBasicCredentials(out string clientId, out string clientSecret)
        {
            clientId = null;
            clientSecret = null;
            string[] values;
            if (!OwinContext.Request.Headers.TryGetValue("Authorization", out values) || values.Length == 0
                || !values[0].StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            try
            {
                string text = Encoding.UTF8.GetString(Convert.FromBase64String(values[0].Substring(6).Trim()));
                int colon = text.IndexOf(':');
                if (colon < 0)
                {
                    return false;
                }

                clientId = Uri.UnescapeDataString(text.Substring(0, colon));
                clientSecret = Uri.UnescapeDataString(text.Substring(colon + 1));
                ClientId = clientId;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads client_id and client_secret from the form.
        /// </summary>
        public bool TryGetFormCredentials(out string clientId, out string clientSecret)
        {
            _parameters.TryGetValue("client_id", out clientId);
            _parameters.TryGetValue("client_secret", out clientSecret);
            ClientId = clientId;
            return !string.IsNullOrEmpty(clientId);
        }
    }

    public abstract class BaseGrantContext : BaseValidatingContext
    {
        protected BaseGrantContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId, IList<string> scope)
            : base(context, options)
        {
            ClientId = clientId;
            Scope = scope;
        }

        public string ClientId { get; }

        public IList<string> Scope { get; }

        public AuthenticationTicket Ticket { get; protected set; }

        public bool Validated(ClaimsIdentity identity)
        {
            Ticket = new AuthenticationTicket(identity, new AuthenticationProperties());
            return Validated();
        }

        public bool Validated(AuthenticationTicket ticket)
        {
            Ticket = ticket;
            return Validated();
        }
    }

    public class OAuthGrantAuthorizationCodeContext : BaseGrantContext
    {
        public OAuthGrantAuthorizationCodeContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId, AuthenticationTicket ticket)
            : base(context, options, clientId, new List<string>())
        {
            Ticket = ticket;
        }
    }

    public class OAuthGrantRefreshTokenContext : BaseGrantContext
    {
        public OAuthGrantRefreshTokenContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId, AuthenticationTicket ticket)
            : base(context, options, clientId, new List<string>())
        {
            Ticket = ticket;
        }
    }

    public class OAuthValidateClientRedirectUriContext : BaseValidatingContext
    {
        public OAuthValidateClientRedirectUriContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId, string redirectUri)
            : base(context, options)
        {
            ClientId = clientId;
            RedirectUri = redirectUri;
        }

        public string ClientId { get; }

        public string RedirectUri { get; }
    }

    public class OAuthAuthorizeEndpointContext : BaseContext<OAuthAuthorizationServerOptions>
    {
        public OAuthAuthorizeEndpointContext(IOwinContext context, OAuthAuthorizationServerOptions options)
            : base(context, options)
        {
        }

        public bool IsRequestCompleted { get; private set; }

        /// <summary>
        /// The provider answered the request itself; the pipeline stops here.
        /// </summary>
        public void RequestCompleted() => IsRequestCompleted = true;
    }

    public class OAuthGrantClientCredentialsContext : BaseGrantContext
    {
        public OAuthGrantClientCredentialsContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId, IList<string> scope)
            : base(context, options, clientId, scope)
        {
        }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseGrantContext
    {
        public OAuthGrantResourceOwnerCredentialsContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId, string userName, string password, IList<string> scope)
            : base(context, options, clientId, scope)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }

        public string Password { get; }
    }

    public class OAuthAuthorizationServerMiddleware : OwinMiddleware
    {
        private readonly OAuthAuthorizationServerOptions _options;

        public OAuthAuthorizationServerMiddleware(OwinMiddleware next, OAuthAuthorizationServerOptions options)
            : base(next)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// This stub serves both endpoints over any scheme, unlike the package, which refuses plain
        /// HTTP unless AllowInsecureHttp is set.
        /// </summary>
        public override async Task Invoke(IOwinContext context)
        {
            if (_options.AuthorizeEndpointPath.HasValue
                && string.Equals(context.Request.Path, _options.AuthorizeEndpointPath.Value, StringComparison.OrdinalIgnoreCase))
            {
                var query = context.Request.Query;
                var redirectContext = new OAuthValidateClientRedirectUriContext(context, _options, query["client_id"], query["redirect_uri"]);
                await _options.Provider.ValidateClientRedirectUri(redirectContext).ConfigureAwait(false);
                if (!redirectContext.IsValidated)
                {
                    await Error(context, redirectContext, "invalid_request").ConfigureAwait(false);
                    return;
                }

                var authorizeContext = new OAuthAuthorizeEndpointContext(context, _options);
                await _options.Provider.AuthorizeEndpoint(authorizeContext).ConfigureAwait(false);
                if (!authorizeContext.IsRequestCompleted)
                {
                    await Next.Invoke(context).ConfigureAwait(false);
                }

                return;
            }

            if (!string.Equals(context.Request.Path, _options.TokenEndpointPath.Value, StringComparison.OrdinalIgnoreCase))
            {
                await Next.Invoke(context).ConfigureAwait(false);
                return;
            }

            if (!string.Equals(context.Request.Method, "POST", StringComparison.OrdinalIgnoreCase))
            {
                await Reply(context, HttpStatusCode.BadRequest, "{\"error\":\"invalid_request\"}").ConfigureAwait(false);
                return;
            }

            // Read through the request, so a token provider reading the form again gets the same form.
            var form = (await context.Request.ReadFormAsync().ConfigureAwait(false))
                .ToDictionary(pair => pair.Key, pair => pair.Value.LastOrDefault() ?? string.Empty, StringComparer.Ordinal);

            var clientContext = new OAuthValidateClientAuthenticationContext(context, _options, form);
            await _options.Provider.ValidateClientAuthentication(clientContext).ConfigureAwait(false);
            if (!clientContext.IsValidated)
            {
                await Error(context, clientContext, "invalid_client").ConfigureAwait(false);
                return;
            }

            form.TryGetValue("grant_type", out var grantType);
            form.TryGetValue("scope", out var scopeText);
            var scope = (scopeText ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            BaseGrantContext grantContext;
            if (grantType == "client_credentials")
            {
                grantContext = new OAuthGrantClientCredentialsContext(context, _options, clientContext.ClientId, scope);
                await _options.Provider.GrantClientCredentials((OAuthGrantClientCredentialsContext)grantContext).ConfigureAwait(false);
            }
            else if (grantType == "password")
            {
                form.TryGetValue("username", out var userName);
                form.TryGetValue("password", out var password);
                grantContext = new OAuthGrantResourceOwnerCredentialsContext(context, _options, clientContext.ClientId, userName, password, scope);
                await _options.Provider.GrantResourceOwnerCredentials((OAuthGrantResourceOwnerCredentialsContext)grantContext).ConfigureAwait(false);
            }
            else if ((grantType == "authorization_code" && _options.AuthorizationCodeProvider != null)
                || (grantType == "refresh_token" && _options.RefreshTokenProvider != null))
            {
                bool isCode = grantType == "authorization_code";
                form.TryGetValue(isCode ? "code" : "refresh_token", out var received);
                var receiveContext = new AuthenticationTokenReceiveContext(context, received);
                await (isCode ? _options.AuthorizationCodeProvider : _options.RefreshTokenProvider).ReceiveAsync(receiveContext).ConfigureAwait(false);
                if (receiveContext.Ticket == null)
                {
                    await Reply(context, HttpStatusCode.BadRequest, "{\"error\":\"invalid_grant\"}").ConfigureAwait(false);
                    return;
                }

                if (isCode)
                {
                    grantContext = new OAuthGrantAuthorizationCodeContext(context, _options, clientContext.ClientId, receiveContext.Ticket);
                    await _options.Provider.GrantAuthorizationCode((OAuthGrantAuthorizationCodeContext)grantContext).ConfigureAwait(false);
                }
                else
                {
                    grantContext = new OAuthGrantRefreshTokenContext(context, _options, clientContext.ClientId, receiveContext.Ticket);
                    await _options.Provider.GrantRefreshToken((OAuthGrantRefreshTokenContext)grantContext).ConfigureAwait(false);
                }
            }
            else
            {
                // Other grant types are refused here; the package hands them to the provider's
                // GrantCustomExtension.
                await Reply(context, HttpStatusCode.BadRequest, "{\"error\":\"unsupported_grant_type\"}").ConfigureAwait(false);
                return;
            }

            if (!grantContext.IsValidated || grantContext.Ticket == null)
            {
                await Error(context, grantContext, "invalid_grant").ConfigureAwait(false);
                return;
            }

            var ticket = grantContext.Ticket;
            ticket.Properties.IssuedUtc = DateTimeOffset.UtcNow;
            ticket.Properties.ExpiresUtc = ticket.Properties.IssuedUtc + _options.AccessTokenExpireTimeSpan;
            var createContext = new AuthenticationTokenCreateContext(context, ticket);
            if (_options.AccessTokenProvider != null)
            {
                await _options.AccessTokenProvider.CreateAsync(createContext).ConfigureAwait(false);
            }
            else
            {
                // This stub has no default format, so AccessTokenFormat must be set when
                // AccessTokenProvider is not; the package falls back to a data-protection format.
                createContext.SetToken(_options.AccessTokenFormat.Protect(ticket));
            }

            if (string.IsNullOrEmpty(createContext.Token))
            {
                await Reply(context, HttpStatusCode.BadRequest, "{\"error\":\"invalid_grant\"}").ConfigureAwait(false);
                return;
            }

            string refreshToken = null;
            if (_options.RefreshTokenProvider != null)
            {
                var refreshContext = new AuthenticationTokenCreateContext(context, ticket);
                await _options.RefreshTokenProvider.CreateAsync(refreshContext).ConfigureAwait(false);
                refreshToken = refreshContext.Token;
            }

            // The reply carries only these fields; the package also calls the provider's
            // TokenEndpoint callback and adds the ticket's properties to the JSON.
            await Reply(context, HttpStatusCode.OK, "{\"access_token\":\"" + createContext.Token + "\",\"token_type\":\"bearer\",\"expires_in\":"
                + (long)_options.AccessTokenExpireTimeSpan.TotalSeconds
                + (string.IsNullOrEmpty(refreshToken) ? string.Empty : ",\"refresh_token\":\"" + refreshToken.Replace("\"", "\\\"") + "\"") + "}").ConfigureAwait(false);
        }

        private static Task Error(IOwinContext context, BaseValidatingContext validatingContext, string defaultError)
        {
            string error = validatingContext.HasError ? validatingContext.Error : defaultError;
            string description = validatingContext.ErrorDescription == null ? string.Empty
                : ",\"error_description\":\"" + validatingContext.ErrorDescription.Replace("\"", "\\\"") + "\"";
            return Reply(context, HttpStatusCode.BadRequest, "{\"error\":\"" + error.Replace("\"", "\\\"") + "\"" + description + "}");
        }

        private static Task Reply(IOwinContext context, HttpStatusCode status, string json)
        {
            context.Response.StatusCode = (int)status;
            context.Response.Headers["Content-Type"] = "application/json;charset=UTF-8";
            context.Response.Headers["Cache-Control"] = "no-cache";
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            return context.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}

namespace Owin
{
    using Microsoft.Owin.Security.OAuth;

    public static class OAuthAuthorizationServerExtensions
    {
        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            return app.Use(typeof(OAuthAuthorizationServerMiddleware), options);
        }
    }
}
