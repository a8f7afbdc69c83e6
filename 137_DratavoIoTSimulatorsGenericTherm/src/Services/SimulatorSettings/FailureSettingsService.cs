/*
 * Maps the download failure settings used by the REST API onto a shared counter-based failure
 * generator. Two static keys share the name "download" but differ in FailureType. A failing
 * download and a timing-out download are therefore configured and removed independently.
 * GetDownloadFailureConfig reads both entries back into a response, and SetDownloadFailureConfig
 * writes, replaces or removes them from a request body.
 */
using Dratavo.IoT.Simulators.Common.FailureManager;
using Dratavo.IoT.Simulators.Common.FailureManager.FailureGenerators;
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
using Dratavo.IoT.Simulators.GenericThermal.Models.Responses;

namespace Dratavo.IoT.Simulators.GenericThermal.Services.SimulatorSettings;

public class FailureSettingsService : IFailureSettingsService
{
    public static readonly IFailureGeneratorKey downloadFailFailureGeneratorKey = new FailureGeneratorStringFailTypeKey("download", FailureType.FAIL);
    public static readonly IFailureGeneratorKey downloadTimeoutFailureGeneratorKey = new FailureGeneratorStringFailTypeKey("download", FailureType.TIMEOUT);

    private CounterFailureGenerator _counterFailureGenerator;

    public FailureSettingsService(IFailureManager failureManager)
    {
        _counterFailureGenerator = failureManager.GetGenerator<CounterFailureGenerator>();
    }

    /// <summary>
    /// Fields stay null for a failure kind with no config. When both kinds are configured, the
    /// timeout entry's isRepeating overwrites the value taken from the fail entry, because the
    /// response has only one recurring flag.
    /// </summary>
    public DownloadFailureResponse GetDownloadFailureConfig()
    {
        var response = new DownloadFailureResponse();

        //download fail failure config
        if (_counterFailureGenerator.TryGetConfig(downloadFailFailureGeneratorKey, out var downloadFailCounterFailureGeneratorConfig))
        {
            response.SimulateFileDownloadFailureOnceAfterSteps = downloadFailCounterFailureGeneratorConfig.issueStep;
            response.SimulateRecurringFileDownloadFailure = downloadFailCounterFailureGeneratorConfig.isRepeating;
        }

        //download timeout failure config
        if (_counterFailureGenerator.TryGetConfig(downloadTimeoutFailureGeneratorKey, out var downloadTimeoutCounterFailureGeneratorConfig))
        {
            response.SimulateFileDownloadTimeoutOnceAfterSteps = downloadTimeoutCounterFailureGeneratorConfig.issueStep;
            response.SimulateRecurringFileDownloadFailure = downloadTimeoutCounterFailureGeneratorConfig.isRepeating;
        }

        return response;
    }

    /// <summary>
    /// A null body changes nothing, and one isRepeating value applies to both kinds. Example: fail
    /// steps 3, timeout steps null and recurring true store a fail config of 3 steps that repeats,
    /// and remove any existing timeout config.
    /// </summary>
    public void SetDownloadFailureConfig(DownloadFailureBody downloadFailureBody)
    {
        if (downloadFailureBody == null)
        {
            return;
        }

        bool isRepeating = downloadFailureBody.SimulateRecurringFileDownloadFailure;
        var downloadFailSteps = downloadFailureBody.SimulateFileDownloadFailureOnceAfterSteps;
        var downloadTimeoutSteps = downloadFailureBody.SimulateFileDownloadTimeoutOnceAfterSteps;

        //download fail failure config
        if (downloadFailSteps != null)
        {
            CounterFailureGeneratorConfig downloadFailCounterFailureGeneratorConfig = new(downloadFailFailureGeneratorKey, (int)downloadFailSteps, isRepeating);
            // Failures throw instead of returning. The fail entry is handled before the timeout
            // entry, so an exception in the timeout part leaves the fail change already applied.
            if (!_counterFailureGenerator.TryAddOrUpdate(downloadFailCounterFailureGeneratorConfig, out _))
            {
                throw new InvalidOperationException("Issue occured while adding or updating download failure configuration. Try restarting simulator");
            }
        }
        else if (_counterFailureGenerator.TryGetConfig(downloadFailFailureGeneratorKey, out _))
        {
            if (!_counterFailureGenerator.TryRemove(downloadFailFailureGeneratorKey, out var removedGenerator))
            {
                throw new InvalidOperationException("Issue occured while removal and clean up of download failure configuration. Try restarting simulator");
            }
        }

        //download timeout failure config
        if (downloadTimeoutSteps != null)
        {
            CounterFailureGeneratorConfig downloadTimeoutCounterFailureGeneratorConfig = new(downloadTimeoutFailureGeneratorKey, (int)downloadTimeoutSteps, isRepeating);
            if (!_counterFailureGenerator.TryAddOrUpdate(downloadTimeoutCounterFailureGeneratorConfig, out _))
            {
                throw new InvalidOperationException("Issue occured while adding or updating download timeout configuration. Try restarting simulator");
            }
        }
        else if (_counterFailureGenerator.TryGetConfig(downloadTimeoutFailureGeneratorKey, out _))
        {
            if (!_counterFailureGenerator.TryRemove(downloadTimeoutFailureGeneratorKey, out var removedGenerator))
            {
                throw new InvalidOperationException("Issue occured while removal and clean up of download timeout configuration. Try restarting simulator");
            }
        }
    }
}
