/*
 * Installer found by the install tooling through RunInstaller(true), which registers the process
 * as a Windows service running under LocalSystem with automatic, delayed start.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    [RunInstaller(true)]
    public class MyServiceInstaller : Installer
    {
        public MyServiceInstaller()
        {
            var processInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new ServiceInstaller();

            processInstaller.Account = ServiceAccount.LocalSystem;
            // Username and Password stay null because the LocalSystem account needs no
            // credentials.
            processInstaller.Username = null;
            processInstaller.Password = null;
            serviceInstaller.DisplayName = "DRATAVO Connect - Protocol Adapter - LWM2M";
            serviceInstaller.ServiceName = "SOTICONNECTPALWM2M";
            serviceInstaller.Description = "DRATAVO Connect IOT LWM2M Protocol Adapter";

            serviceInstaller.StartType = ServiceStartMode.Automatic;
            // Delayed auto-start makes Windows start the service after the other automatic
            // services rather than with them.
            serviceInstaller.DelayedAutoStart = true;

            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }

	}
}
