// Stand-in for Dratavo.IdentityServer4 (IdentityServer4 4.x token endpoint): UseIdentityServer answers
// POST /connect/token for the client-credentials grant with a signed JWT access token.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dratavo.IdentityServer4.Configuration;
using Dratavo.IdentityServer4.Models;
using Dratavo.IdentityServer4.Stores;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Microsoft.AspNetCore.Builder
{
    public static class IdentityServerApplicationBuilderExtensions
    {
        public const string TokenPath = "/connect/token";

        public static IApplicationBuilder UseIdentityServer(this IApplicationBuilder app)
        {
            return app.Use(async (context, next) =>
            {
                // Only POST /connect/token is answered here, and every other request goes on down
                // the pipeline. IdentityServer4 also serves endpoints such as the discovery
                // document and the JWKS key set.
                if (!HttpMethods.IsPost(context.Request.Method) || !context.Request.Path.Equals(TokenPath, StringComparison.OrdinalIgnoreCase))
                {
                    await next();
                    return;
                }

                await IssueToken(context);
            });
        }

        private static async Task IssueToken(HttpContext context)
        {
            if (!context.Request.HasFormContentType)
            {
                await Error(context, "invalid_request");
                return;
            }

            var form = await context.Request.ReadFormAsync();
            var (clientId, secret) = GetClientCredentials(context.Request, form);
            var store = context.RequestServices.GetRequiredService<IClientStore>();
            var client = string.IsNullOrEmpty(clientId) ? null : await store.FindClientByIdAsync(clientId);
            if (client == null || string.IsNullOrEmpty(secret) || !client.ClientSecrets.Any(s => s.Value == secret.Sha256()))
            {
                await Error(context, "invalid_client");
                return;
            }

            string grantType = form["grant_type"];
            // Only the client_credentials grant is issued, even when the client allows others,
            // unlike IdentityServer4.
            if (grantType != "client_credentials" || !client.AllowedGrantTypes.Contains(grantType))
            {
                await Error(context, "unsupported_grant_type");
                return;
            }

            var options = context.RequestServices.GetRequiredService<IOptions<IdentityServerOptions>>().Value;
            string requested = form["scope"];
            var scopes = string.IsNullOrWhiteSpace(requested)
                ? client.AllowedScopes.ToList()
                : requested.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (scopes.Count == 0 || scopes.Any(s => !client.AllowedScopes.Contains(s) || options.ApiScopes.All(a => a.Name != s)))
            {
                await Error(context, "invalid_scope");
                return;
            }

            var now = DateTime.UtcNow;
            var payload = new JwtPayload(
                options.IssuerUri ?? $"{context.Request.Scheme}://{context.Request.Host}",
                null, null, now, now.AddSeconds(client.AccessTokenLifetime), now);
            var audiences = options.ApiResources.Where(r => scopes.Contains(r.Name)).Select(r => r.Name).Distinct().ToList();
            payload["aud"] = audiences.Count == 1 ? audiences[0] : audiences;
            payload["client_id"] = client.ClientId;
            payload["jti"] = Guid.NewGuid().ToString("N");
            payload["scope"] = scopes;
            foreach (var claim in client.Claims)
            {
                payload.AddClaim(new System.Security.Claims.Claim(client.ClientClaimsPrefix + claim.Type, claim.Value));
            }

            var header = new JwtHeader(options.SigningCredential ?? throw new InvalidOperationException("No signing credential."));
            header["typ"] = options.AccessTokenJwtType;
            var token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(header, payload));

            context.Response.ContentType = "application/json";
            context.Response.Headers.CacheControl = "no-store";
            await context.Response.WriteAsync(System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["access_token"] = token,
                ["expires_in"] = client.AccessTokenLifetime,
                ["token_type"] = "Bearer",
                ["scope"] = string.Join(" ", scopes),
            }));
        }

        /// <summary>
        /// Client credentials come from a Basic authorization header, else from the form.
        /// </summary>
        private static (string, string) GetClientCredentials(HttpRequest request, IFormCollection form)
        {
            string header = request.Headers.Authorization;
            if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                    var index = text.IndexOf(':');
                    if (index > 0)
                    {
                        return (Uri.UnescapeDataString(text.Substring(0, index)), Uri.UnescapeDataString(text.Substring(index + 1)));
                    }
                }
                catch (FormatException)
                {
                }

                return (null, null);
            }

            return (form["client_id"], form["client_secret"]);
        }

        private static Task Error(HttpContext context, string error)
        {
            context.Response.StatusCode = error == "invalid_client" ? StatusCodes.Status401Unauthorized : StatusCodes.Status400BadRequest;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync($"{{\"error\":\"{error}\"}}");
        }
    }
}
