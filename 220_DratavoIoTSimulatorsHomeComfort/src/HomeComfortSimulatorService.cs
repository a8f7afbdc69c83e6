/*
 * Registers the simulator as a Windows service through the .NET installer tooling. RunInstaller
 * marks the class for discovery, and the constructor builds a process installer and a service
 * installer, then adds both to Installers.
 */
using System.ComponentModel;
using System.ServiceProcess;

namespace Dratavo.IoT.Simulators.HomeComfort
{
    [RunInstaller(true)]
    public class HomeComfortSimulatorService : System.Configuration.Install.Installer
    {
        public HomeComfortSimulatorService()
        {
            var serviceProcessInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new ServiceInstaller();

            //set the privileges
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            // The LocalSystem account needs no credentials, so both are cleared.
            serviceProcessInstaller.Username = null;
            serviceProcessInstaller.Password = null;

            serviceInstaller.DisplayName = "DRATAVO Connect - Simulator - HomeComfort";
            serviceInstaller.ServiceName = "SOTICONNECTSIMHC";
            serviceInstaller.Description = "DRATAVO Connect HomeComefort Simulator";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            // With delayed automatic start, the service starts after boot, once the other
            // automatic services have begun.
            serviceInstaller.DelayedAutoStart = true;

            Installers.Add(serviceProcessInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
