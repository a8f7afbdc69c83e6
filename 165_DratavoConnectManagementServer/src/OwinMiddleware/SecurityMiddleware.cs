/*
 * Adds browser security headers to responses and picks a content security policy by path. On
 * Swagger paths it also drops a malformed X-Forwarded-Prefix header and checks the Host. A Swagger
 * request whose Host differs from the server FQDN, other than localhost, gets 401 and never
 * reaches the next step or the headers.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Serilog;
using Dratavo.Connect.ManagementServer.Services;

namespace Dratavo.Connect.ManagementServer.OwinMiddleware
{
    internal partial class SecurityMiddleware
    {
        /// <summary>
        /// Default policy for every path except the root page and device remote control paths.
        /// </summary>
        private const string ContentSecurityPolicy = "default-src https: data: 'self' 'unsafe-inline'";
        /// <summary>
        /// Used only for the root path "/"; scripts are limited to this origin and the listed map
        /// hosts, and unlike the default policy, inline scripts are not allowed.
        /// </summary>
        private const string StrictContentSecurityPolicy = "" +
            "default-src https: data: 'self'; " +
            "script-src 'self' *.bing.com *.virtualearth.net; " +
            "style-src 'self' *.bing.com *.virtualearth.net 'unsafe-inline'";

        private readonly RequestDelegate Next;

        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly string[] ReferrerPolicy = { "strict-origin-when-cross-origin" };

        private static readonly string[] PermissionsPolicyDirectives = {
            "accelerometer=()",
            "autoplay=()",
            "camera=()", // "camera=(self)" if remote desktop control remote control access to webcam is supported
            "display-capture=()",
            "encrypted-media=()",
            "fullscreen=()",
            "geolocation=()",
            "gyroscope=()",
            "magnetometer=()",
            "microphone=()",
            "midi=()",
            "payment=()",
            "picture-in-picture=()",
            "publickey-credentials-get=()",
            "screen-wake-lock=()",
            "sync-xhr=()",
            "usb=()",
            "xr-spatial-tracking=()"
        };
        /// <summary>
        /// Joined into one header value such as "accelerometer=(), autoplay=(), ..."; an empty
        /// allowlist turns each feature off for the page and all its frames.
        /// </summary>
        private static readonly string[] PermissionsPolicy = { string.Join(", ", PermissionsPolicyDirectives) };

        private static readonly string[] XFrameOptions = { "SAMEORIGIN" };
        private static readonly string[] XContentTypeOptions = { "nosniff" };

        /// <summary>
        /// Matched by whole segments, so "/swagger/index.html" counts but "/swaggerx" does not.
        /// </summary>
        private static readonly PathString[] SwaggerPaths = { new PathString("/api/docs"), new PathString("/swagger") };

        private static readonly Regex ReValidPath = ReValidPathRegExp();
        private static readonly Regex ReDeviceRemoteControlPath = ReDeviceRemoteControlPathRegExp();

        #region Constructor
        public SecurityMiddleware(RequestDelegate next)
        {
            Next = next;
        }
        #endregion

        /// <summary>
        /// The URL service is a method parameter, so ASP.NET Core resolves it from the request's
        /// services on each call rather than once at construction.
        /// </summary>
        public async Task Invoke(HttpContext context, IMsUrlService msUrlService)
        {
            if (!HandleSwaggerIssues(context, msUrlService))
            {
                return;
            }

            // Headers are added before the next step runs, so they are set before the response
            // starts; Add throws if a header of that name is already present.
            context.Response.Headers.Add("Referrer-Policy", ReferrerPolicy);
            context.Response.Headers.Add("Permissions-Policy", PermissionsPolicy);
            context.Response.Headers.Add("X-Frame-Options", XFrameOptions);
            context.Response.Headers.Add("X-Content-Type-Options", XContentTypeOptions);

            SetCspHeader(context, msUrlService);

            // Paths containing an encoded double quote get 404 set here, but the request is still
            // passed on to the next step.
            if (context.Request.Path.ToUriComponent().Contains("%22"))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
            }

            await Next(context).ConfigureAwait(false);
        }

        private static bool HandleSwaggerIssues(HttpContext context, IMsUrlService msUrlService)
        {
            if (!SwaggerPaths.Any(x => context.Request.Path.StartsWithSegments(x)))
            {
                // Not on swagger page - no special handling required
                return true;
            }

            var prefixHeader = context.Request.Headers["X-Forwarded-Prefix"];
            // Accepts only one or more "/segment" parts made of unreserved characters, such as
            // "/mc" or "/a/b"; "/mc/" or "/a b" fail, and the header is removed before later steps
            // see it.
            if (!string.IsNullOrEmpty(prefixHeader) && !ReValidPath.IsMatch(prefixHeader))
            {
                Log.Warning("Suspicious value for X-Forwarded-Prefix header: {XForwardedPrefixHeaderValue}. Removing it.", prefixHeader);
                context.Request.Headers.Remove("X-Forwarded-Prefix");
            }

            // Tells caches that responses on these paths vary by these two request headers.
            context.Response.Headers.Add("Vary", "X-Forwarded-Prefix, Host");

            var serverHostName = msUrlService.GetFqdn();

            if (!string.Equals(serverHostName, context.Request.Host.Value, StringComparison.OrdinalIgnoreCase))
            {
                // Localhost is accepted whatever the configured FQDN is; any other mismatch
                // returns false, so Invoke stops with the 401 and adds no security headers.
                if (!string.Equals(context.Request.Host.Value, "localhost", StringComparison.OrdinalIgnoreCase))
                {
                    Log.Warning("Host header doesn't match: expected {ConfiguredHostName}, got {ActualHostName}. Stop processing.", serverHostName,
                        context.Request.Host.Value);
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return false;
                }
            }
            return true;
        }

        private static void SetCspHeader(HttpContext context, IMsUrlService msUrlService)
        {
            var path = context.Request.Path;
            if (path == "/")
            {
#pragma warning disable HAA0101 // Array allocation for params parameter
                context.Response.Headers.Add("content-security-policy", StrictContentSecurityPolicy);
#pragma warning restore HAA0101 // Array allocation for params parameter
            }
            else
            {
                var m = ReDeviceRemoteControlPath.Match(path);
                if (m.Success)
                {
                    var fqdn = msUrlService.GetFqdn();
                    var basePath = context.Request.PathBase.Value;
                    var apiPath = m.Groups[1].Value;

#pragma warning disable HAA0101 // Array allocation for params parameter
                    context.Response.Headers.Add("content-security-policy", MakeRemoteControlCspHeaderValue(fqdn, basePath, apiPath));
#pragma warning restore HAA0101 // Array allocation for params parameter
                }
                else
                {
#pragma warning disable HAA0101 // Array allocation for params parameter
                    context.Response.Headers.Add("content-security-policy", ContentSecurityPolicy);
#pragma warning restore HAA0101 // Array allocation for params parameter
                }
            }
        }

        private static string MakeRemoteControlCspHeaderValue(string fqdn, string basePath, string apiPath)
        {
            // The scheme is fixed to https regardless of the request's own scheme.
            var resourceUrl = "https://" + fqdn + basePath + apiPath;
            return "default-src 'none'; " +
                   $"script-src 'unsafe-inline' {resourceUrl}; " +
                   $"style-src 'unsafe-inline' {resourceUrl}; " +
                   $"img-src data: {resourceUrl}; " +
                   $"connect-src {resourceUrl}; " +
                   $"frame-src {resourceUrl}; " +
                   $"form-action {resourceUrl};";
        }

        /// <summary>
        /// Whole-string match of one or more "/" segments, each made of letters, digits, ".", "_",
        /// "~" or "-".
        /// </summary>
        [GeneratedRegex("^(/[a-zA-Z0-9._~-]+)+$")]
        private static partial Regex ReValidPathRegExp();
        /// <summary>
        /// Anchored only at the start, and needs a numeric id followed by "/", so
        /// "/api/device-remote-control/42" alone does not match.
        /// </summary>
        [GeneratedRegex("^(/api/device-remote-control/\\d+/)")]
        private static partial Regex ReDeviceRemoteControlPathRegExp();
    }
}
