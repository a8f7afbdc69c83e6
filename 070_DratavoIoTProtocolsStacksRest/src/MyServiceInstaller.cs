/*
 * Registers the program as a Windows service that runs under LocalSystem and starts automatically,
 * delayed after boot, when an installer tool runs the two installers this class adds.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class MyServiceInstaller : Installer
    {
        ServiceProcessInstaller process = new ServiceProcessInstaller();
        ServiceInstaller service = new ServiceInstaller();

        public MyServiceInstaller()
        {
            process.Account = ServiceAccount.LocalSystem;
            process.Username = null;
            process.Password = null;

            service.DisplayName = "DRATAVO Connect - Protocol Adapter - REST";
            service.ServiceName = "SOTICONNECTPAREST";
            service.Description = "DRATAVO Connect IOT REST Protocol Adapter";
            service.StartType = ServiceStartMode.Automatic;
            service.DelayedAutoStart = true;

            Installers.Add(process);
            Installers.Add(service);
        }
    }
}
