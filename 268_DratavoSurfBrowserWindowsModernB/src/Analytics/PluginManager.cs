/*
 * Builds the single plugin descriptor that advertises the web analytics feature and its two event
 * topics. Each call produces a new list, and nothing is cached between calls.
 */
using System.Collections.Generic;
using Dratavo.XTSocket.Transform.Models;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics
{
    internal static class PluginManager
    {
        private const string PluginName = "Surf";
        private const string PluginDescription = "A plugin for monitoring web browsing activity.";
        private const string PluginFeatureName = "Web analytics";
        /// <summary>
        /// These keys repeat the values of AnalyticsConstants.KeyWebVisitEvent and KeyWebErrorEvent
        /// as separate literals, so changing one place leaves the other unchanged.
        /// </summary>
        private const string WebVisitEventKey = "webvisit";
        private const string WebErrorEventKey = "weberror";
        private const string WebVisitEventDescription = "Fired when a user visits a website.";
        private const string WebErrorEventDescription = "Fired when a web error occurs.";
        private const string WebVisitEventDetails = "This event includes details about the web visit, such as the URL, start time, end time, and time to load the first byte.";
        private const string WebErrorEventDetails = "This event includes the URL where the error occurred and the type of the web error.";

        /// <summary>
        /// Gets the list of plugins.
        /// </summary>
        /// <returns>A list of plugins.</returns>
        public static List<Plugin> GetPlugins()
        {
            var plugins = new List<Plugin>();
            // The plugin lists one feature name, and its last constructor argument is passed as
            // null.
            var plugin = new Plugin(new List<string> { PluginFeatureName }, PluginName, PluginDescription, null);

            // Both topics are registered on the plugin before it is added, so the returned list
            // holds exactly one plugin with two topics.
            plugin.EventTopic(WebVisitEventKey, WebVisitEventDescription, WebVisitEventDetails);
            plugin.EventTopic(WebErrorEventKey, WebErrorEventDescription, WebErrorEventDetails);
            plugins.Add(plugin);

            return plugins;
        }
    }
}
