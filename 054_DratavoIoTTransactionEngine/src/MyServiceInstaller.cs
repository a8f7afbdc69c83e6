/*
 * Registers the transaction engine as a Windows service that installation tools pick up through
 * RunInstaller(true), running as LocalSystem and starting automatically after a delay.
 */
using Dratavo.IoT.Common;
using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;

namespace Dratavo.IoT.TransactionEngine
{
    [RunInstaller(true)]
    public class MyServiceInstaller : Installer
    {
        public MyServiceInstaller()
        {
            var processInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new ServiceInstaller();

            // set account to run the service
            processInstaller.Account = ServiceAccount.LocalSystem;
            // LocalSystem needs no credentials, so both stay null.
            processInstaller.Username = null;
            processInstaller.Password = null;

            // set properties for our DRATAVO Connect Service
            serviceInstaller.DisplayName = "DRATAVO Connect - Transaction Engine";
            // Service control tools address the service by this name, not the display name.
            serviceInstaller.ServiceName = "SOTICONNECTTE";
            serviceInstaller.Description = "DRATAVO Connect IOT Engine";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            // Delayed start begins the service after the other automatic services.
            serviceInstaller.DelayedAutoStart = true;

            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
