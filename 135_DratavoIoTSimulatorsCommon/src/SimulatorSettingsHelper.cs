/*
 * Holds the network, location, download and error-simulation settings in one instance, which
 * GetInstance creates on its first call and then always returns. The constructor fills only
 * ErrorSimulationOptions. The other three stay null until a caller assigns them.
 */
namespace Dratavo.IoT.Simulators.Common
{
    public class SimulatorSettingsHelper
    {
        private static SimulatorSettingsHelper instance = null;

        public NetworkManager NetworkManager { get; set; }
        public LocationManager LocationManager { get; set; }
        public DownloadFileOptions DownloadFileOptions { get; set; }
        public ErrorSimulationOptions ErrorSimulationOptions { get; set; }

        private SimulatorSettingsHelper()
        {
            ErrorSimulationOptions = new ErrorSimulationOptions();
        }
        public static SimulatorSettingsHelper GetInstance()
        {
            if (instance == null)
            {
                instance = new SimulatorSettingsHelper();
            }

            return instance;
        }
    }
}
