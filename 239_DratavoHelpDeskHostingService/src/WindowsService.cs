namespace Dratavo.HelpDesk.Hosting.Service
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.ServiceProcess;
    using log4net;
    using log4net.Config;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Hosting.Startup;

    /// <summary>
    /// The HelpDesk services as one Windows service: they start with the service and stop with it.
    /// </summary>
    public class WindowsService : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WindowsService));

        private HostBundle _hostBundle;

        public WindowsService()
        {
            ServiceName = "DratavoHelpDesk";
        }

        protected override void OnStart(string[] args)
        {
            // The Service Control Manager starts services in the system folder; the settings name files relative
            // to the program.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            XmlConfigurator.ConfigureAndWatch(new FileInfo(ConfigurationManager.AppSettings["LogConfigFile"]));
            Log.TraceBegin();
            HostBundle.LogVersionInfo();
            _hostBundle = new HostBundle();
            _hostBundle.StartServices();
            Log.TraceEnd();
        }

        protected override void OnStop()
        {
            Log.TraceBegin();
            _hostBundle?.Dispose();
            _hostBundle = null;
            Log.TraceEnd();
        }
    }
}
