/*
 * Program entry point. It enables TLS 1.0 through 1.2 for ServicePointManager connections, then
 * starts the broker host: on Windows through the ServiceBase lifecycle methods, elsewhere
 * directly. Any exception that escapes startup is appended to an error log under the application
 * data folder and rethrown.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Microsoft.Extensions.Hosting.WindowsServices;
using Dratavo.NetStandard.Utils;

namespace Dratavo.CloudLink.Broker.Service
{
    internal class Service : ServiceBase
    {
        private const string ApplicationName = "CloudLinkBrokerService";

        private static void Main(string[] args)
        {
            try
            {
                ServicePointManager.SecurityProtocol =
                    SecurityProtocolType.Tls |
                    SecurityProtocolType.Tls11 |
                    SecurityProtocolType.Tls12;

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    var service = new Service();

                    // Outside the service control manager, OnStart blocks inside the host until it
                    // stops, then OnStop runs and Main returns without going through ServiceBase.
                    if (!WindowsServiceHelpers.IsWindowsService())
                    {
                        // This solution allow us not to require Admin privs for testing
                        service.OnStart(args);
                        service.OnStop();
                        return;
                    }

                    // Inside a Windows service, BrokerServiceHost.Run detects this and runs the
                    // host with RunAsService.
                    service.OnStart(args);
                }
                else
                {
                    BrokerServiceHost.Run(args);
                }
            }
            catch (Exception e)
            {
                AppUtils.AppendException(e, AppUtils.GetAppDataRelativePath("DRATAVO", ApplicationName, $"{ApplicationName}.error.log"));

                throw;
            }
        }

        /// <summary>
        /// On failure StopServices runs first, then the exception is rethrown to Main, where it is
        /// logged.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                StartServices(args);
            }
            catch
            {
                StopServices();
                throw;
            }
        }

        protected override void OnStop()
        {
            StopServices();
        }

        private void StartServices(string[] args)
        {
            BrokerServiceHost.Run(args);
        }

        private void StopServices()
        {
        }
    }
}
