/*
 * Holds the download-failure configuration. A DownloadFailureBody sets it, and
 * GetDownloadFailureConfig returns it as a DownloadFailureResponse.
 */
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using System.Collections.Concurrent;

namespace Dratavo.Connect.Simulators.GenericThermal.Services.SimulatorSettings;

public interface IFailureSettingsService
{
    void SetDownloadFailureConfig(DownloadFailureBody downloadFailureBody);

    DownloadFailureResponse GetDownloadFailureConfig();
}
