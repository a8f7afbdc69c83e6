/*
 * Supports remote-control sessions in three ways. It extracts a device id and suffix from
 * remote-control API paths, whether from a request path or from a Referer header. It writes and
 * clears a cookie whose value is "userId;deviceId". It reads that cookie back. The cookie writer
 * and reader share the ';' delimiter and must stay in the same format.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Serilog;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    public static class RemoteControlHelper
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private const char CookiesDelimiter = ';';
        private static readonly string RemoteControlBasePath = MSParameterInfo.WebBasePath + "/api/device-remote-control/";
        public const string CookieRemoteControl = "remote-control-session";
        public const int RequestTimeoutMs = 30000;
        private const string UserInitiatedParamStr = "userinitiated=true";

        /// <summary>
        /// For the base path followed by "42/screen?userinitiated=true", deviceId is 42, the suffix
        /// is "screen?userinitiated=true", and isUserInitiated is true. For the base path followed
        /// by "42", the suffix is empty. For "abc/x", the result is false. The prefix match ignores
        /// case, but the userinitiated test is a case-sensitive substring check.
        /// </summary>
        public static bool TryParseRemoteControlUri(string pathAndQuery, out int deviceId, out string suffix, out bool isUserInitiated)
        {
            deviceId = default;
            suffix = default;
            isUserInitiated = default;

            if (!pathAndQuery.StartsWith(RemoteControlBasePath, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            var deviceIdStartSpan = pathAndQuery.AsSpan(RemoteControlBasePath.Length);
            var suffixSeparatorIndex = deviceIdStartSpan.IndexOf('/');

            var deviceIdSpan = suffixSeparatorIndex == -1
                ? deviceIdStartSpan
                : deviceIdStartSpan[..suffixSeparatorIndex];
            if (!int.TryParse(deviceIdSpan, out deviceId))
            {
                return false;
            }

            // Slicing from the id's length keeps the separator, and TrimStart('/') then drops it
            // along with any further leading slashes.
            suffix = suffixSeparatorIndex == -1 ? string.Empty : deviceIdStartSpan[deviceIdSpan.Length..].TrimStart().TrimStart('/').ToString();
            isUserInitiated = suffix.Contains(UserInitiatedParamStr);
            return true;
        }

        // On normal end of remote control session, clear the cookies
        public static void RemoveCookiesToRespond(HttpContext context)
        {
            // Expiring the cookie at the earliest date tells the browser to delete it; the empty
            // value only overwrites the content.
            var cookieOptions = new CookieOptions
            {
                HttpOnly = true,
                Expires = DateTimeOffset.MinValue
            };
            context.Response.Cookies.Append(CookieRemoteControl, string.Empty, cookieOptions);
        }

        public static void AddCookiesToRespond(HttpContext context, int userId, int deviceId)
        {
            var cookieOptions = new CookieOptions() { HttpOnly = true };
            // For example, userId 7 and deviceId 42 give "7;42".
            var cookieValue = Convert.ToString(userId) + CookiesDelimiter + deviceId;
            context.Response.Cookies.Append(CookieRemoteControl, cookieValue, cookieOptions);
        }

        public static bool TryGetRemoteControlSessionCookie(HttpContext context, out int userId, out int deviceId)
        {
            userId = 0;
            deviceId = 0;
            if (context.Request.Cookies == null)
            {
                return false;
            }

            if (!context.Request.Cookies.TryGetValue(CookieRemoteControl, out var cookiesString))
            {
                return false;
            }

            if (string.IsNullOrEmpty(cookiesString))
            {
                return false;
            }

            var delimiterIndex = cookiesString.IndexOf(CookiesDelimiter);
            // An index of zero or less rejects both a missing delimiter and an empty user part.
            if (delimiterIndex <= 0)
            {
                return false;
            }

            var cookiesSpan = cookiesString.AsSpan();
            var userIdOut = cookiesSpan[..delimiterIndex];
            var deviceIdOut = cookiesSpan[(delimiterIndex + 1)..];
            // "7;42" yields 7 and 42, while "7;" fails. If only the device part fails to parse,
            // userId keeps its parsed value, so callers should read the outputs only when the
            // result is true.
            return (int.TryParse(userIdOut, out userId) && int.TryParse(deviceIdOut, out deviceId));
        }

        public static bool TryParseHeaderReferer(HttpContext context, out int deviceId)
        {
            deviceId = 0;
            if (context.Request.Headers == null || !context.Request.Headers.TryGetValue(
                    "referer",
                    out var referer) ||
                StringValues.IsNullOrEmpty(referer))
            {
                return false;
            }

            // Only the first Referer value is used.
            string refererValue = referer.FirstOrDefault();
            if (refererValue is null)
            {
                return false;
            }

            try
            {
                // A relative or malformed Referer makes the Uri constructor throw; that is caught
                // below, logged at debug level, and treated as no match.
                var refererUri = new Uri(refererValue);
                if (!TryParseRemoteControlUri(refererUri.PathAndQuery, out deviceId, out _, out var _))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Request header contains an invalid referer: {Referer}. Exception: {ExMessage}", refererValue, ex.Message);
                return false;
            }
            return true;
        }
    }
}
