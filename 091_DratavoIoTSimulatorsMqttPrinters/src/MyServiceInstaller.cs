/*
 * Registers the simulator as a Windows service through the .NET installer tooling, pairing a
 * process installer that sets the account with a service installer that sets names and delayed
 * automatic start.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Dratavo.IoT.Simulators.Mqtt.Printers
{
    [RunInstaller(true)]
    public class MyServiceInstaller : Installer
    {
        public MyServiceInstaller()
        {
            // LocalSystem needs no credentials, hence null username and password.
            var process = new ServiceProcessInstaller
            {
                Account = ServiceAccount.LocalSystem,
                Username = null,
                Password = null
            };

            var serviceAdmin = new ServiceInstaller
            {
                DisplayName = $"DRATAVO Connect MQTT Printers Simulator",
                ServiceName = @"SOTICONNECTSIMMQTTPRINT",
                Description = "DRATAVO Connect MQTT Printers Simulator",
                StartType = ServiceStartMode.Automatic,
                DelayedAutoStart = true
            };

            Installers.Add(process);
            Installers.Add(serviceAdmin);
        }
    }
}
