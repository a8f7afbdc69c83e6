// Stand-in for Microsoft.AspNetCore.Hosting.WindowsServices (package not served): runs an IWebHost
// as a Windows service through ServiceBase; started and stopped by the service control manager.
using System.ServiceProcess;

namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public static class WebHostWindowsServiceExtensions
    {
        public static void RunAsService(this IWebHost host)
        {
            ServiceBase.Run(new WebHostService(host));
        }

        private sealed class WebHostService : ServiceBase
        {
            private readonly IWebHost _host;

            public WebHostService(IWebHost host)
            {
                _host = host;
            }

            protected override void OnStart(string[] args) => _host.Start();

            protected override void OnStop()
            {
                _host.StopAsync().GetAwaiter().GetResult();
                _host.Dispose();
            }
        }
    }
}
