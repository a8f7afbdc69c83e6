// Stands in for Microsoft.Owin.Hosting.StartOptions (Microsoft.Owin.Hosting package): the URLs a web app listens on,
// and WebApp.Start taking them.
namespace Microsoft.Owin.Hosting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class StartOptions
    {
        public StartOptions()
        {
        }

        public StartOptions(string url)
        {
            Urls.Add(url);
        }

        public IList<string> Urls { get; } = new List<string>();
    }

    public static partial class WebApp
    {
        /// <summary>
        /// Starts serving every URL of <paramref name="options"/> with one application; dispose the result to stop.
        /// </summary>
        public static IDisposable Start(StartOptions options, Action<global::Owin.IAppBuilder> startup)
        {
            if (options == null || options.Urls.Count == 0)
            {
                throw new ArgumentException("No URL to listen on.", nameof(options));
            }

            return Start(options.Urls.Single(), startup);
        }
    }
}
