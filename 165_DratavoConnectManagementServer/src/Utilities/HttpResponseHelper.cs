/*
 * Builds client-side error-page URLs on the request's own scheme, host and port, and turns them
 * into redirect results. By default the redirect also clears the token cookie.
 */
using System;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    public static class HttpResponseHelper
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Only the authority is kept from the request URI. For errorMsgId "E1" with
        /// localLoginButton false, the result is the authority followed by
        /// /Connect/#/error?msg=E1&amp;login=false.
        /// </summary>
        public static string BuildErrorPageUrl(string errorMsgId, Uri requestUri, bool localLoginButton = true, string basePage = "error")
        {
            string authority = requestUri.GetLeftPart(UriPartial.Authority);
            string localLoginButtonFlag = string.Empty;
            if (!localLoginButton)
            {
                localLoginButtonFlag = "&login=false";
            }
            return $"{authority}/Connect/#/{basePage}?msg={errorMsgId}{localLoginButtonFlag}";
        }

        /// <summary>
        /// Response a page with relevant error information
        /// </summary>
        public static RedirectResult MakeErrorPageRedirect(HttpRequest request, HttpResponse response, string errorMsgId, bool localLoginButton = true, bool clearTokenCookie = true, string basePage = "error")
        {
            // The request's display URL is rebuilt only to get its authority for the target.
            var target = BuildErrorPageUrl(errorMsgId, new Uri(request.GetDisplayUrl()), localLoginButton, basePage);
            Log.Warning("Redirecting to {Target}", target);

            var result = new RedirectResult(target);
            // The cookie is cleared on this response, so it takes effect together with the
            // redirect.
            if (clearTokenCookie)
            {
                CookieHelper.ClearTokenCookie(response, request);
            }
            return result;
        }
    }
}
