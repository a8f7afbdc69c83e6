/*
 * Handles the device remote-control routes under the web base path: it splits such a path into a
 * device id and the remainder, and keeps a session cookie that pairs a user id with a device id.
 * The referer check reuses the path parser, so a request coming from a remote-control page yields
 * that page's device id. The cookie writer and reader share one name and one delimiter and must
 * stay in step.
 */
using Microsoft.AspNetCore.Http;
using Serilog;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.Database.Utilities;
using System;
using System.Linq;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    public static class RemoteControlHelper
    {
        private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const char CookiesDelimiter = ';';
        private const string UserInitiatedParamStr = "userinitiated=true";

        public const string CookieRemoteControl = "remote-control-session";
        public const int RequestTimeoutMs = 30000;

        /// <summary>
        /// Built once from the web base path when the class is first used.
        /// </summary>
        private static readonly string RemoteControlBasePath = MSParameterInfo.WebBasePath + "/api/device-remote-control/";

        public static bool TryParseRemoteControlUri(string pathAndQuery, out int deviceId, out string suffix, out bool isUserInitiated)
        {
            deviceId = 0;
            suffix = null;
            isUserInitiated = false;

            // The prefix test ignores case; for base + "42/screen?userinitiated=true" the result
            // is device 42, suffix "screen?userinitiated=true" and a user-initiated flag of true.
            if (!pathAndQuery.StartsWith(RemoteControlBasePath, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            var remainingUri = pathAndQuery.AsSpan()[RemoteControlBasePath.Length..];
            var deviceIdEndIndex = remainingUri.IndexOf('/');
            var deviceIdSpan = deviceIdEndIndex == -1 ? remainingUri : remainingUri[..deviceIdEndIndex];

            // Anything after the id other than '/' makes parsing fail, e.g. "42?x" is rejected;
            // with no '/' at all the suffix is empty.
            if (!int.TryParse(deviceIdSpan, out deviceId))
            {
                return false;
            }

            // TrimStart strips the id's characters and then every leading slash, so "42//status"
            // gives "status".
            suffix = deviceIdEndIndex == -1 ? string.Empty : remainingUri.TrimStart(deviceIdSpan).TrimStart('/').ToString(); // Removing the initial '/'.
            // This is a case-sensitive substring test anywhere in the suffix.
            isUserInitiated = suffix.Contains(UserInitiatedParamStr);

            return true;
        }

        public static void AddCookiesToRespond(HttpContext context, int userId, int deviceId)
        {
            // User 7 on device 42 is stored as "7;42"; no expiry is set, so the cookie lasts for
            // the browser session.
            string cookiesValue = Convert.ToString(userId) + CookiesDelimiter + deviceId;
            context.Response.Cookies.Append(CookieRemoteControl, cookiesValue, new CookieOptions 
            {
                HttpOnly = true, 
            });
        }

        public static void RemoveCookiesToRespond(HttpContext context)
        {
            //Cannot append with empty, will not remove the cookies. Just make it to expire.
            context.Response.Cookies.Append(CookieRemoteControl, string.Empty, new CookieOptions
            {
                HttpOnly = true,
                Expires = DateTimeOffset.MinValue // Replaces the value of deleted by setting the expiry date in the past.
            });
        }

        public static bool TryGetRemoteControlSessionCookie(HttpContext context, out int userId, out int deviceId)
        {
            userId = 0;
            deviceId = 0;
            if (context.Request.Cookies == null)
            {
                return false;
            }

            if (!context.Request.Cookies.TryGetValue(CookieRemoteControl, out var cookiesValue) || string.IsNullOrEmpty(cookiesValue))
            {
                return false;
            }

            var index = cookiesValue.IndexOf(CookiesDelimiter);
            // A missing delimiter or an empty user part fails; both halves must then parse as
            // integers.
            if (index <= 0)
            {
                return false;
            }

            var span = cookiesValue.AsSpan();
            var userIdSpan = span[..index]; // everything before ';'
            var deviceIdSpan = span[(index + 1)..]; // everything after ';'

            return int.TryParse(userIdSpan, out userId) && int.TryParse(deviceIdSpan, out deviceId);
        }

        public static bool TryParseHeaderReferer(HttpContext context, out int deviceId)
        {
            deviceId = 0;

            if (context.Request.Headers == null || !context.Request.Headers.TryGetValue("referer", out var referer) ||
                string.IsNullOrEmpty(referer))
            {
                return false;
            }
            // Only the first referer value is used.
            var urI = referer.FirstOrDefault();
            if (urI == null)
            {
                return false;
            }

            try
            {
                // A relative or malformed referer makes the Uri constructor throw, which is logged
                // at debug level and treated as no match.
                Uri referrerUri = new Uri(urI);
                if (!TryParseRemoteControlUri(referrerUri.PathAndQuery, out deviceId, out _, out _))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Request header contains an invalid referer: {Referer}. Exception: {ExMessage}", urI, ex.Message);
                return false;
            }

            return true;

        }
    }
}
