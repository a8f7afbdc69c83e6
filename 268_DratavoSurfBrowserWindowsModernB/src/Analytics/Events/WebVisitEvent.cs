using Newtonsoft.Json.Linq;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Events
{
    /// <summary>
    /// Event which represents a web visit
    /// </summary>
    internal sealed class WebVisitEvent : IAnalyticsEvents
    {
        /// <summary>
        /// -1 means the timing was never measured; it is sent as is if the visit ends first.
        /// </summary>
        private const long DefaultValue = -1;

        public WebVisitEvent(string url, long startTime)
        {
            Url = url;
            StartTime = startTime;
            TimeToLoad = DefaultValue;
            TimeTillFirstByte = DefaultValue;
            // EndTime stays 0 until the visit is ended.
            EndTime = 0;
        }

        /// <inheritdoc/>
        public string EventKey { get; } = AnalyticsConstants.KeyWebVisitEvent;

        /// <summary>
        /// Gets or sets web page url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets webpage loading start time
        /// </summary>
        public long StartTime { get; set; }

        /// <summary>
        /// Gets or sets time taken to load first byte when page visited.
        /// </summary>
        public long TimeTillFirstByte { get; set; }

        /// <summary>
        /// Gets or sets time taken to load page when page visited.
        /// </summary>
        public long TimeToLoad { get; set; }

        /// <summary>
        /// Gets or sets web page load end time
        /// </summary>
        public long EndTime { get; set; }

        /// <inheritdoc/>
        public JArray ToJArray()
        {
            var jsonArray = new JArray();

            var url = new JObject()
            {
                { AnalyticsConstants.KeyN, AnalyticsConstants.KeyUrl },
                { AnalyticsConstants.KeyV, Url },
            };

            var start = new JObject()
            {
                { AnalyticsConstants.KeyN, AnalyticsConstants.KeyStart },
                { AnalyticsConstants.KeyV, StartTime },
            };

            var timeTillFirstByte = new JObject()
            {
                { AnalyticsConstants.KeyN, AnalyticsConstants.KeyTimeToFirstByte },
                { AnalyticsConstants.KeyV, TimeTillFirstByte },
            };

            var timetoLoad = new JObject()
            {
                { AnalyticsConstants.KeyN, AnalyticsConstants.KeyTimeToLoad },
                { AnalyticsConstants.KeyV, TimeToLoad },
            };

            var end = new JObject()
            {
                { AnalyticsConstants.KeyN, AnalyticsConstants.KeyEnd },
                { AnalyticsConstants.KeyV, EndTime },
            };

            // Fields go out as url, start, ttfb, ttl, end, each as an {n, v} pair.
            jsonArray.Add(url);
            jsonArray.Add(start);
            jsonArray.Add(timeTillFirstByte);
            jsonArray.Add(timetoLoad);
            jsonArray.Add(end);

            return jsonArray;
        }
    }
}
