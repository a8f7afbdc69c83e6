/*
 * Names the event keys and short field names that the event classes put into their JSON arrays,
 * along with the numeric error categories.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics
{
    /// <summary>
    /// Constant class defines names used in analytics event.
    /// </summary>
    public static class AnalyticsConstants
    {
        public const string KeyWebVisitEvent = "webvisit";
        public const string KeyWebErrorEvent = "weberror";
        public const string KeyUrl = "url";
        public const string KeyStart = "start";
        public const string KeyEnd = "end";
        public const string KeyTimeToFirstByte = "ttfb";
        public const string KeyTimeToLoad = "ttl";
        public const string KeyErrorTime = "eTime";
        public const string KeyErrorType = "eTyp";
        public const string KeyErrorCode = "eCode";
        /// <summary>
        /// Each array entry is an object whose KeyN field holds the field name and whose KeyV field
        /// holds its value.
        /// </summary>
        public const string KeyN = "n";
        public const string KeyV = "v";

        public enum ErrorType
        {
            SslError = 1,
            HttpError = 2,
            WebsiteError = 3
        }
    }
}
