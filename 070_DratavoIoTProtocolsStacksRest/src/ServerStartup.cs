using System;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Dependencies;
using log4net;
using Microsoft.Owin.BuilderProperties;
using Owin;
using Dratavo.IoT.Common;
using static System.FormattableString;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    /// <summary>
    /// OWIN startup class used by WebApp.Start&lt;ServerStartup&gt;. Requests to
    /// "api/v1/{controller}" go to Web API controllers.
    /// </summary>
    public class ServerStartup
    {
        public const string HMACHEADER = "X-Hook-Signature";
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Configuration(IAppBuilder appBuilder)
        {
            Log.Debug("Configuration() starting");

            try
            {
                AppProperties properties = new AppProperties(appBuilder.Properties);

                CancellationToken cancellationToken = properties.OnAppDisposing;
                // Registers the shutdown log only when the host supplies an app-disposing token.
                if (cancellationToken != CancellationToken.None)
                {
                    cancellationToken.Register(() =>
                    {
                        Log.Debug("Owin shutting down...");
                    });
                }

                HttpConfiguration webApiConfiguration = new HttpConfiguration();

                webApiConfiguration.Routes.MapHttpRoute(
                    name: "DRATAVO Connect Webhook Receiver",
                    routeTemplate: "api/v1/{controller}");

                appBuilder.UseWebApi(webApiConfiguration);

                // Forces Web API initialisation here, so configuration errors reach the catch
                // below. That catch logs them and does not rethrow them to WebApp.Start.
                webApiConfiguration.EnsureInitialized();

                Log.Debug("Whr Configuration() finished");
            }
            catch (Exception e)
            {
                Log.Fatal("Failed to start Websocket Server ...", e);
            }
        }
    }
}
