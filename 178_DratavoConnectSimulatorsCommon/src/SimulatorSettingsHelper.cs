/*
 * Keeps one shared set of simulator settings, built by the first GetInstance call; only the
 * error-simulation options get a default, and the other three stay null until assigned.
 */
namespace Dratavo.Connect.Simulators.Common;

public class SimulatorSettingsHelper
{
    private static SimulatorSettingsHelper instance;

    public NetworkManager NetworkManager { get; set; }
    public LocationManager LocationManager { get; set; }
    public DownloadFileOptions DownloadFileOptions { get; set; }
    public ErrorSimulationOptions ErrorSimulationOptions  { get; set; }

    /// <summary>
    /// Private, so instances come only through GetInstance.
    /// </summary>
    private SimulatorSettingsHelper()
    {
        ErrorSimulationOptions = new ErrorSimulationOptions();
    }

    public static SimulatorSettingsHelper GetInstance()
    {
        // If the instance is null, create a new instance
        instance ??= new SimulatorSettingsHelper();
        return instance;
    }
}
