/*
 * Represents one web error for analytics and serializes it as an array of name/value objects
 * holding URL, error time, error type and error code, in that order. A WebView2 error status is
 * reduced to one of three analytics categories at construction. The lookup uses a fixed table
 * first, then the error code's HTTP range, then a website-error fallback.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Events
{
    internal class WebErrorEvent : IAnalyticsEvents
    {
        /// <summary>
        /// Stored exactly as given; any URL normalization is the caller's job.
        /// </summary>
        private readonly string _url;
        /// <summary>
        /// AnalyticsManager passes Unix time in milliseconds here.
        /// </summary>
        private readonly long _errorTime;
        private readonly AnalyticsConstants.ErrorType _errorType;
        private readonly int _errorCode;

        /// <summary>
        /// Used when the caller already knows the analytics category, so no mapping is applied.
        /// </summary>
        public WebErrorEvent(string url, long time, AnalyticsConstants.ErrorType errorType, int errorCode)
        {
            _url = url;
            _errorTime = time;
            _errorType = errorType;
            _errorCode = errorCode;
        }

        /// <summary>
        /// Maps the WebView2 status to a category before storing it, while the raw error code is
        /// kept unchanged.
        /// </summary>
        public WebErrorEvent(string url, long time, CoreWebView2WebErrorStatus errorType, int errorCode)
        {
            _url = url;
            _errorTime = time;
            _errorType = ConvertToAnalyticsErrorType(errorType, errorCode);
            _errorCode = errorCode;
        }

        public string EventKey => AnalyticsConstants.KeyWebErrorEvent;
        
        public JArray ToJArray()
        {
            var jarr = new JArray();
            var url = new JObject()
            {
                { AnalyticsConstants.KeyN, AnalyticsConstants.KeyUrl },
                { AnalyticsConstants.KeyV, _url },
            };

            var errorTime = new JObject()
            {
                { AnalyticsConstants.KeyN, AnalyticsConstants.KeyErrorTime },
                { AnalyticsConstants.KeyV, _errorTime },
            };

            // The int cast writes the category as its number (1, 2 or 3) rather than its name.
            var errorType = new JObject()
            {
                { AnalyticsConstants.KeyN, AnalyticsConstants.KeyErrorType },
                { AnalyticsConstants.KeyV, (int)_errorType },
            };

            var errorCode = new JObject()
            {
                { AnalyticsConstants.KeyN, AnalyticsConstants.KeyErrorCode },
                { AnalyticsConstants.KeyV, _errorCode },
            };

            // The order of these calls fixes the array order consumers receive: url, eTime, eTyp,
            // eCode.
            jarr.Add(url);
            jarr.Add(errorTime);
            jarr.Add(errorType);
            jarr.Add(errorCode);

            return jarr;
        }

        /// <summary>
        /// Reads no instance state; the result depends only on the two arguments.
        /// </summary>
        private AnalyticsConstants.ErrorType ConvertToAnalyticsErrorType(CoreWebView2WebErrorStatus errorType, int errorCode)
        {
            // The table is rebuilt on every call. Statuses not listed here fall through to the
            // code checks below.
            var errorTypeMappings = new Dictionary<CoreWebView2WebErrorStatus, AnalyticsConstants.ErrorType>
            {
                { CoreWebView2WebErrorStatus.CertificateCommonNameIsIncorrect, AnalyticsConstants.ErrorType.SslError },
                { CoreWebView2WebErrorStatus.CertificateExpired, AnalyticsConstants.ErrorType.SslError },
                { CoreWebView2WebErrorStatus.ClientCertificateContainsErrors, AnalyticsConstants.ErrorType.SslError },
                { CoreWebView2WebErrorStatus.CertificateRevoked, AnalyticsConstants.ErrorType.SslError },
                { CoreWebView2WebErrorStatus.CertificateIsInvalid, AnalyticsConstants.ErrorType.SslError },
                { CoreWebView2WebErrorStatus.ConnectionAborted, AnalyticsConstants.ErrorType.WebsiteError },
                { CoreWebView2WebErrorStatus.ConnectionReset, AnalyticsConstants.ErrorType.WebsiteError },
                { CoreWebView2WebErrorStatus.Disconnected, AnalyticsConstants.ErrorType.WebsiteError },
                { CoreWebView2WebErrorStatus.CannotConnect, AnalyticsConstants.ErrorType.WebsiteError },
                { CoreWebView2WebErrorStatus.HostNameNotResolved, AnalyticsConstants.ErrorType.WebsiteError },
                { CoreWebView2WebErrorStatus.Timeout, AnalyticsConstants.ErrorType.WebsiteError },
                { CoreWebView2WebErrorStatus.ErrorHttpInvalidServerResponse, AnalyticsConstants.ErrorType.WebsiteError },
                { CoreWebView2WebErrorStatus.ServerUnreachable, AnalyticsConstants.ErrorType.WebsiteError },
                { CoreWebView2WebErrorStatus.RedirectFailed, AnalyticsConstants.ErrorType.WebsiteError },
                { CoreWebView2WebErrorStatus.OperationCanceled, AnalyticsConstants.ErrorType.WebsiteError },
                { CoreWebView2WebErrorStatus.UnexpectedError, AnalyticsConstants.ErrorType.WebsiteError },
                { CoreWebView2WebErrorStatus.ValidAuthenticationCredentialsRequired, AnalyticsConstants.ErrorType.HttpError },
                { CoreWebView2WebErrorStatus.ValidProxyAuthenticationRequired, AnalyticsConstants.ErrorType.HttpError },
            };

            if (errorTypeMappings.TryGetValue(errorType, out var analyticsErrorType))
            {
                return analyticsErrorType;
            }

            // Example: a status missing from the table with code 404 or 599 gives HttpError, while
            // code 0 or 302 gives WebsiteError.
            if (errorCode >= 400 && errorCode <= 599)
            {
                return AnalyticsConstants.ErrorType.HttpError;
            }

            return AnalyticsConstants.ErrorType.WebsiteError;
        }
    }
}
