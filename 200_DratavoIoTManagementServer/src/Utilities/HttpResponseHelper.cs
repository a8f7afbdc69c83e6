/*
 * Builds URLs for the front end's error page and turns them into redirect results, optionally
 * clearing the token cookie on the way out.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.Services.OAuthHelpers;
using System;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    public static class HttpResponseHelper
    {
        private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static string BuildErrorPageUrl(string errorMsgId, Uri requestUri, bool localLoginButton = true, string basePage = "error")
        {
            string authorityUrl = requestUri.GetLeftPart(UriPartial.Authority);
            string disableLoginPageButton = string.Empty;
            if (!localLoginButton)
            {
                disableLoginPageButton = "&login=false";
            }

            return $"{authorityUrl}/Connect/#/{basePage}?msg={errorMsgId}{disableLoginPageButton}";
        }

        public static RedirectResult MakeErrorPageRedirect(HttpRequest request, HttpResponse response, string errorMsgId, bool localLoginButton = true, bool clearTokenCookie = true, string basePage = "error")
        {
            // The target is built from the URL of the current request, and the cookie is cleared
            // on the response before the redirect result is returned.
            string redirectTarget = BuildErrorPageUrl(errorMsgId, new Uri(request.GetDisplayUrl()), localLoginButton, basePage);

            Log.Warning("Redirecting to {Target}", redirectTarget);

            RedirectResult redirect = new RedirectResult(redirectTarget);
            if (clearTokenCookie)
            {
                CookieHelper.ClearTokenCookie(response, request);
            }

            return redirect;
        }
    }
}
