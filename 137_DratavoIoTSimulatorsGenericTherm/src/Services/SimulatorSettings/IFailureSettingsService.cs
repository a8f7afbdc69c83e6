/*
 * Contract for reading and writing the download failure configuration: the setter takes a
 * DownloadFailureBody and the getter returns a DownloadFailureResponse.
 */
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
using Dratavo.IoT.Simulators.GenericThermal.Models.Responses;

namespace Dratavo.IoT.Simulators.GenericThermal.Services.SimulatorSettings;

public interface IFailureSettingsService
{
    void SetDownloadFailureConfig(DownloadFailureBody downloadFailureBody);
    DownloadFailureResponse GetDownloadFailureConfig();
}
