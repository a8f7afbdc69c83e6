namespace Dratavo.IoT.Simulators.Mqtt.Sensors
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;

    /// <summary>
    /// Installer of the simulator service
    /// </summary>
    [RunInstaller(true)]
    public class MyServiceInstaller : Installer
    {
        /// <summary>
        /// Configures how the service is installed
        /// </summary>
        public MyServiceInstaller()
        {
            var spi = new ServiceProcessInstaller();
            var si = new ServiceInstaller();

            // Service will run under system account
            spi.Account = ServiceAccount.LocalSystem;

            // LocalSystem runs without credentials, so none are stored.
            spi.Username = null;
            spi.Password = null;

            si.DisplayName = "DRATAVO Connect MQTT Sensors Simulator";
            // The service is registered and controlled under this name. DisplayName is only the
            // label shown to users.
            si.ServiceName = "SOTICONNECTSIMMQTTSENS";
            si.Description = "DRATAVO Connect MQTT Sensors Simulator";
            si.StartType = ServiceStartMode.Automatic;
            // The service starts shortly after the other automatic services instead of during
            // boot.
            si.DelayedAutoStart = true;


            // Both installers are needed: one sets the process account and the other registers the
            // service.
            Installers.Add(spi);
            Installers.Add(si);

        }
    }
}
