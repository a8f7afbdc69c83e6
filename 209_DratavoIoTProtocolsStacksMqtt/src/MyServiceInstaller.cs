/*
 * Registers the program as a Windows service when run by the installer tooling. The service runs
 * under the LocalSystem account, so no user name or password is set, and it starts automatically
 * with a delayed start after boot.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    [RunInstaller(true)]
    public class MyServiceInstaller : Installer
    {
        public MyServiceInstaller()
        {
            // process configuration settings
            var serviceProcessInstaller = new ServiceProcessInstaller
            {
                Account = ServiceAccount.LocalSystem,
                Username = null,
                Password = null
            };

            var serviceInstaller = new ServiceInstaller
            {
                DisplayName = "DRATAVO Connect - Protocol Adapter - MQTT",
                ServiceName = "SOTICONNECTPAMQTT",
                Description = $"DRATAVO Connect IOT MQTT Protocol Adapter",
                StartType = ServiceStartMode.Automatic,
                DelayedAutoStart = true
            };

            // Both installers must be added to Installers for the service to register, and the
            // process installer supplies the account it runs under.
            Installers.Add(serviceProcessInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
