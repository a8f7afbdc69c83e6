using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using log4net;
using Microsoft.Owin.Hosting;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Utilities.PACommon;


namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    /// <summary>
    /// Builds the REST handler, the websocket connection and the webhook receiver, links them to
    /// each other and owns their lifetimes between Run and Stop.
    /// </summary>
    internal class MainEngineRunner
    {
        #region StaticMembers
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal class Parameters
        {
            public string Addr { get; set; }
            public int Port { get; set; }
            public string CaCertificatePath { get; set; }
            public string CertificatePath { get; set; }
            public string CertificatePassword { get; set; }
            public string CertificatePasswordCa { get; set; }
            public string PaType { get; set; }
            public string ComponentId { get; set; }
            public string WhAddr { get; set; }
        }

        #endregion

        #region LocalMembers

        private IHandler tengConnHandler;
        private WebhookReceiverHandler whrHandler;

        private RestHandler handler;
        private Parameters startupParams;
        private IDisposable webAppHandle;

        #endregion

        public MainEngineRunner(Parameters parameters)
        {
            startupParams = parameters;
        }

        public RestHandler GetHandler()
        {
            return handler;
        }

        public void Run()
        {
            try
            {
                StateObject stateObject = StateObject.Instance;
                stateObject.InstanceId = startupParams.ComponentId;

                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors ) => { return true; };

                HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

                handler = new ConnectMessageHandler(stateObject, httpClient);
                handler.Init();

                Log.Info($"AdapterState {"handler"} connecting to {startupParams.Addr} at port {startupParams.Port}");

                tengConnHandler = new WSConnection(
                    startupParams.Addr,
                    startupParams.Port,
                    startupParams.PaType,
                    startupParams.CertificatePath,
                    startupParams.CaCertificatePath,
                    startupParams.CertificatePassword,
                    startupParams.CertificatePasswordCa,
                    startupParams.ComponentId,
                    ComponentType.TenantEmulator,
                    ComponentType.RestApiPa,
                    stateObject);

                // The two handlers point at each other: replies from handler go out through
                // tengConnHandler, and messages it receives go to handler. Both links are set
                // before either one starts.
                handler.SetMsgHandler(tengConnHandler);
                tengConnHandler.SetMsgHandler(handler);

                handler.Start();

                string whAddr = startupParams.WhAddr;
                if (string.IsNullOrWhiteSpace(startupParams.WhAddr))
                {
                    whAddr = "https://+:5551/";
                    Log.Warn("No Webhook receiver configuration found. Assign default: " + whAddr);
                }

                // Every "+" in the address is replaced with the host address from NetworkHelper.
                // WhrAddress and the health entry then hold a concrete host, while the default
                // port 5551 is kept.
                if (whAddr.Contains("+"))
                {
                    var whAddrIp = NetworkHelper.GetHostIpAddress();
                    whAddr = whAddr.Replace("+", whAddrIp);
                }

                // Failures here are logged and not rethrown, so the websocket connection below
                // still starts. In that case Health keeps Status false, or stays unset if the
                // failure came before it was assigned.
                try
                {
                    stateObject.WhrAddress = whAddr;
                    whrHandler = new WebhookReceiverHandler(tengConnHandler, startupParams.ComponentId, whAddr);
                    handler.SetWHConnectionHandler(whrHandler);
                    whrHandler.Init();
                    whrHandler.Start();
                    // Health is published with Status false, and Status becomes true only after
                    // WebApp.Start returns without throwing.
                    WebhookReceiverHandler.Health = new HealthCheckState
                    {
                        Status = false,
                        ComponentType = ComponentType.WebhookReceiver,
                        ComponentId = startupParams.ComponentId,
                        Name = null,
                        Address = whAddr
                    };
                    var hostIp = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                    Log.Info($"Starting Webhook receiver on URL: {whAddr} at {hostIp.HostName}");
                    webAppHandle = WebApp.Start<ServerStartup>(whAddr);
                    WebhookReceiverHandler.Health.Status = true;
                }
                catch (Exception ex)
                {
                    Log.Error("Whr startup failed ", ex);
                }

                // The connection starts only after handler and the webhook receiver are set up and
                // linked.
                tengConnHandler.Init();
                tengConnHandler.Start();
            }
            catch (Exception ex)
            {
                Log.Error($"MainEngineRunner Run: {ex.Message}");
                throw;
            }
        }

        public void Stop()
        {
            try
            {
                Log.Info($"Protocol stack shutdown. Closing handlers");

                // Each step is null-conditional because Run may have thrown before these fields
                // were assigned. Any exception skips the remaining steps and is rethrown.
                tengConnHandler?.Close();

                whrHandler?.Close();

                handler?.Close();

                webAppHandle?.Dispose();

                ProgramUtilities.ForcefullyKillService();
            }
            catch (Exception ex)
            {
                Log.Error($"MainEngineRunner Stop: {ex.Message}");
                throw;
            }
        }
    }
}
