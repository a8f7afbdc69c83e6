/*
 * Tracks one web visit at a time from browser navigation callbacks and turns it into queued
 * analytics events. A visit begins on a new normalized URL, records time to first byte and then
 * time to load, and is enqueued when it ends or when a different URL starts. Web errors become
 * separate events and are enqueued at once. URLs are compared after UrlHelper cleaning and
 * trailing-slash trimming, and visit state changes happen under one lock.
 */
using System;
using Microsoft.Web.WebView2.Core;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Events;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services.Interfaces;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services
{
    /// <inheritdoc/>
    internal sealed class AnalyticsManager : IAnalyticsManager
    {
        private const string Slash = "/";
        /// <summary>
        /// Marks a timing not yet recorded; it matches the default that WebVisitEvent sets.
        /// </summary>
        private const long DefaultValue = -1;
        
        private readonly ITraceLogger _logger;
        private readonly object _lock = new object();
        private readonly IMessageQueue _queue;
        /// <summary>
        /// The visit in progress, or null when there is none; it is read and replaced inside _lock.
        /// </summary>
        private WebVisitEvent _webVisitEvent;

        public AnalyticsManager(IMessageQueue queue, ITraceLogger logger)
        {
          _queue = queue ?? throw new ArgumentNullException(nameof(queue));
          _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void OnVisitEndEvent(string url)
        {
            lock (_lock)
            {
                // An end for a URL other than the current visit's discards that visit unsent,
                // because _webVisitEvent is cleared whether or not the URL matched. Empty input
                // does nothing.
                VerifyAndApplyAction(url, (_, isUrlValid) =>
                    {
                        if (isUrlValid && _webVisitEvent != null)
                        {
                            _webVisitEvent.EndTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                            _queue.Enqueue(_webVisitEvent);
                        }

                        _webVisitEvent = null;
                    });
            }
        }
        
        /// <summary>
        /// Example: a cleaned value ending in "/" loses only that one character, so "path//"
        /// becomes "path/".
        /// </summary>
        private string NormalizeUrl(string url)
        {
            var cleanedUrl =  UrlHelper.RemoveQueryParamFromUrl(url, _logger);

            if (cleanedUrl.EndsWith(Slash))
            {
                return cleanedUrl.Remove(cleanedUrl.Length - 1);
            }
            
            return cleanedUrl;
        }

        public void OnVisitStartEvent(string url)
        {
            lock (_lock)
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    return;
                }

                var newUrl = NormalizeUrl(url);

                // A repeated start for the same normalized URL keeps the existing visit and its
                // timings.
                if (newUrl != _webVisitEvent?.Url)
                {
                    // End the visit of the previous site before recording the new one
                    if (_webVisitEvent != null)
                    {
                        // This runs while _lock is already held; C# locks are reentrant on the
                        // same thread, so there is no deadlock. The old visit is enqueued because
                        // its own URL matches.
                        OnVisitEndEvent(_webVisitEvent.Url);
                    }

                    _webVisitEvent = new WebVisitEvent(newUrl, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                }
            }
        }

      /// <summary>
      /// Time to load is set only once, and only after time to first byte has been recorded.
      /// </summary>
      public void OnTimeToLoadEvent(string url)
      {
         lock (_lock)
         {
            VerifyAndApplyAction(url, (_, isUrlValid) =>
               {
                    if (isUrlValid
                        && _webVisitEvent != null
                        && _webVisitEvent.TimeToLoad == DefaultValue
                        && _webVisitEvent.TimeTillFirstByte != DefaultValue)
                    {
                        // Both timings are milliseconds since StartTime; for example, a start of
                        // 1000 and now of 1750 give 750.
                        _webVisitEvent.TimeToLoad = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - _webVisitEvent.StartTime;
                    }
               });
         }
      }

      /// <summary>
      /// Runs without the lock because it builds a standalone error event and never touches the
      /// current visit.
      /// </summary>
      public void OnWebErrorEvent(string url, CoreWebView2WebErrorStatus errorType, int errorCode)
      {
          if (string.IsNullOrWhiteSpace(url))
          {
              _logger.Warning("OnWebErrorEvent called with empty URL");
              return;
          }

          var cleanedUrl = NormalizeUrl(url);
          var webErrorEvent = new WebErrorEvent(
              cleanedUrl,
              DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
              errorType,
              errorCode);

        _queue.Enqueue(webErrorEvent);
      }

        public void OnTimeToFirstByteEvent(string url)
        {
            lock (_lock)
            {
                VerifyAndApplyAction(url, (validUrl, isUrlValid) =>
                    {
                        // A first-byte callback for an untracked URL starts a visit for it, ending
                        // the previous one, then calls itself. The nested call matches when
                        // normalizing the URL a second time gives the same result.
                        if (!isUrlValid)
                        {
                            OnVisitStartEvent(validUrl);
                            OnTimeToFirstByteEvent(validUrl);
                            return;
                        }

                        if (_webVisitEvent != null && _webVisitEvent.TimeTillFirstByte == DefaultValue)
                        {
                            _webVisitEvent.TimeTillFirstByte = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - _webVisitEvent.StartTime;
                        }
                    });
            }
        }

        /// <summary>
        /// Does nothing for empty input. Otherwise it passes the normalized URL and whether it
        /// equals the current visit's URL; with no visit, the flag is false.
        /// </summary>
        private void VerifyAndApplyAction(string url, Action<string, bool> action)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            var cleanedUrl = NormalizeUrl(url);

            var isSameUrl = _webVisitEvent?.Url == cleanedUrl;

            action.Invoke(cleanedUrl, isSameUrl);
        }
    }
}
