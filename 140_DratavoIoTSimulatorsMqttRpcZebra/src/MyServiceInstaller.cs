using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra
{
    /// <summary>
    /// RunInstaller(true) lets installation tools find this installer by reflection.
    /// </summary>
    [RunInstaller(true)]
    public class MyServiceInstaller : Installer
    {
        public MyServiceInstaller() : base()
        {
            // LocalSystem is a built-in account, so no username or password is needed.
            var process = new ServiceProcessInstaller
            {
                Account = ServiceAccount.LocalSystem,
                Username = null,
                Password = null
            };

            var serviceAdmin = new ServiceInstaller()
            {
                DisplayName = "DRATAVO Connect MQTT RPC Zebra Simulator",
                ServiceName = "SOTICONNECTSIMMQTTRPCZEBRA",
                Description = "DRATAVO Connect MQTT RPC Zebra Simulator",
                StartType = ServiceStartMode.Automatic,
                DelayedAutoStart = true
            };

            Installers.Add(process);
            Installers.Add(serviceAdmin);
        }
    }
}
