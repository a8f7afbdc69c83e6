using System;
using System.Configuration;
using System.Threading;
using Dratavo.Diagnostics;
using Dratavo.ERG.Common;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Server.Implementation;

namespace Dratavo.ERG.Server
{
    /// <summary>
    /// Host of the ERG proxy (the "DRATAVO surf ERG" service): starts the proxy, with its device
    /// sync, admin token and clean-up threads, on the address and port of the app.config, and runs
    /// until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ConfigurationReader config = ConfigurationReader.GetInstance();
            IProgramTrace logger = ProgramTrace.GetInstance(config);
            string address = ConfigurationManager.AppSettings["IpAddress"] ?? config.IpAddress;
            int port = config.Port;

            ProxyServer server = new ProxyServer(logger);
            server.Start(port, address, config);
            Console.WriteLine(Constants.ServiceName + ": " + string.Format(Constants.SERVER_RUNNING_ADDRESS, port, address));

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
        }
    }
}
