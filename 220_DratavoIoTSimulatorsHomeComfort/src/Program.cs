using System;
using System.Configuration;
using System.Reflection;
using System.ServiceProcess;
using Dratavo.IoT.Simulators.HomeComfort.LocationConfig;
using Dratavo.IoT.Simulators.HomeComfort.Services;
using log4net;
using log4net.Config;
using Microsoft.Owin.Hosting;

namespace Dratavo.IoT.Simulators.HomeComfort
{
    /// <summary>
    /// The service HomeComfortSimulatorService installs (SOTICONNECTSIMHC): at start it builds the
    /// locations of the "locationConfig" section and serves the Web API at the "ThermostatUrl"
    /// setting. Run by the service manager, or here by mono-service.
    /// </summary>
    public class Program : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IDisposable webApp;

        public Program()
        {
            ServiceName = "SOTICONNECTSIMHC";
        }

        protected override void OnStart(string[] args)
        {
            LocationService.InitializeLocations((LocationConfigSection)ConfigurationManager.GetSection("locationConfig"));
            HomeComfortSimulatorInfo.ThermostatUrl = ConfigurationManager.AppSettings["ThermostatUrl"];
            webApp = WebApp.Start(HomeComfortSimulatorInfo.ThermostatUrl, new Startup().Configuration);
            Log.Info("HomeComfort simulator started and hosted in " + HomeComfortSimulatorInfo.ThermostatUrl);
        }

        protected override void OnStop()
        {
            webApp?.Dispose();
        }

        private static void Main()
        {
            XmlConfigurator.Configure();
            Run(new Program());
        }
    }
}
