// Stands in for Microsoft.Owin.Hosting.WebApp (Microsoft.Owin.Hosting package) together with the HttpListener server
// of Microsoft.Owin.Host.HttpListener: builds the application with the startup delegate and serves it at the URL.
namespace Microsoft.Owin.Hosting
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.Owin.Builder;

    public static partial class WebApp
    {
        /// <summary>
        /// Starts serving <paramref name="url"/> (an HttpListener prefix such as http://+:8443/system/); dispose the
        /// result to stop.
        /// </summary>
        public static IDisposable Start(string url, Action<global::Owin.IAppBuilder> startup)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            var builder = new AppBuilder();
            startup(builder);
            var app = (Func<IDictionary<string, object>, Task>)builder.Build(typeof(Func<IDictionary<string, object>, Task>));
            var server = new HttpListenerServer(url, app);
            server.Start();
            return server;
        }

        /// <summary>
        /// Starts serving <paramref name="url"/> with the application that a new <typeparamref name="TStartup"/> builds in
        /// its Configuration(IAppBuilder) method (the OWIN startup convention); dispose the result to stop.
        /// </summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var startup = Activator.CreateInstance<TStartup>();
            var configuration = typeof(TStartup).GetMethod("Configuration", new[] { typeof(global::Owin.IAppBuilder) })
                ?? throw new MissingMethodException(typeof(TStartup).FullName, "Configuration");
            return Start(url, builder => configuration.Invoke(startup, new object[] { builder }));
        }
    }
}
