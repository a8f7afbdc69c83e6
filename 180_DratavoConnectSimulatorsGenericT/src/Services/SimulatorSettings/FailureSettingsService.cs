/*
 * Reads and writes the simulated download failure and download timeout settings. Both are stored
 * on the counter failure generator taken from the failure manager, each under its own fixed key.
 * Setting a value adds or updates a config when a step count is given and removes any existing one
 * when it is not, handling failure first and then timeout. If the generator refuses a change, an
 * InvalidOperationException is thrown. Reading maps whichever configs exist back into a response
 * and leaves defaults for the rest.
 */
using Dratavo.Connect.Simulators.Common.FailureManager;
using Dratavo.Connect.Simulators.Common.FailureManager.FailureGenerators;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using System;

namespace Dratavo.Connect.Simulators.GenericThermal.Services.SimulatorSettings
{
    public class FailureSettingsService : IFailureSettingsService
    {
        /// <summary>
        /// Both keys share the "download" name and differ only in failure type, so failure and
        /// timeout are tracked as separate counter configs.
        /// </summary>
        public static readonly IFailureGeneratorKey downloadTimeoutFailureGeneratorKey = new FailureGeneratorStringFailTypeKey("download", FailureType.Timeout);
        public static readonly IFailureGeneratorKey downloadFailFailureGeneratorKey = new FailureGeneratorStringFailTypeKey("download", FailureType.Failed);
        private CounterFailureGenerator _counterFailureGenerator;

        public FailureSettingsService(IFailureManager failureManager)
        {
            // Fetched once, at construction; every later read and write goes to this same
            // generator reference.
            _counterFailureGenerator = failureManager.GetGenerator<CounterFailureGenerator>();
        }

        public DownloadFailureResponse GetDownloadFailureConfig()
        {
            DownloadFailureResponse downloadFailureResponse = new DownloadFailureResponse();

            // When a config is missing, its response fields keep their defaults.
            if (_counterFailureGenerator.TryGetConfig(downloadFailFailureGeneratorKey, out CounterFailureGeneratorConfig config))
            {
                downloadFailureResponse.SimulateFileDownloadFailureOnceAfterSteps = config.issueStep;
                downloadFailureResponse.SimulateRecurringFileDownloadFailure = config.isRepeating;
            }
            if (_counterFailureGenerator.TryGetConfig(downloadTimeoutFailureGeneratorKey, out CounterFailureGeneratorConfig timeoutconfig))
            {
                downloadFailureResponse.SimulateFileDownloadTimeoutOnceAfterSteps = timeoutconfig.issueStep;
                // The timeout config's repeat flag is written to the same
                // SimulateRecurringFileDownloadFailure field, so it wins when both configs exist.
                // SetDownloadFailureConfig writes one shared flag to both configs, so the two
                // normally agree.
                downloadFailureResponse.SimulateRecurringFileDownloadFailure = timeoutconfig.isRepeating;
            }

            return downloadFailureResponse;
        }

        public void SetDownloadFailureConfig(DownloadFailureBody downloadFailureBody)
        {
            // A null body changes nothing, so neither config is added, updated or removed.
            if (downloadFailureBody == null) return;

            // This single repeat flag is applied to both the failure config and the timeout
            // config.
            bool isRepeating = downloadFailureBody.SimulateRecurringFileDownloadFailure;
            int? issueStep = downloadFailureBody.SimulateFileDownloadFailureOnceAfterSteps;

            // A step count adds or replaces the config. A null step clears it, and clearing when
            // no config exists does nothing rather than throwing.
            if (issueStep.HasValue)
            {
                CounterFailureGeneratorConfig generatorConfig = new CounterFailureGeneratorConfig(downloadFailFailureGeneratorKey, issueStep.Value, isRepeating);
                if (!_counterFailureGenerator.TryAddOrUpdate(generatorConfig, out _))
                {
                    throw new InvalidOperationException("Issue occured while adding or updating download failure configuration. Try restarting simulator");
                }
            }
            else
            {
                //Clean up if no setting is provided
                if (
                    _counterFailureGenerator.TryGetConfig(downloadFailFailureGeneratorKey, out CounterFailureGeneratorConfig _)
                    && !_counterFailureGenerator.TryRemove(downloadFailFailureGeneratorKey, out _))
                {
                    throw new InvalidOperationException("Issue occured while removal and clean up of download failure configuration. Try restarting simulator");
                }
            }

            // The same local now holds the timeout step; the repeat flag read from the body above
            // still applies.
            issueStep = downloadFailureBody.SimulateFileDownloadTimeoutOnceAfterSteps;
            if (issueStep.HasValue)
            {
                CounterFailureGeneratorConfig configTimeout = new CounterFailureGeneratorConfig(downloadTimeoutFailureGeneratorKey, issueStep.Value, isRepeating);
                // The two updates are not atomic. If this step throws, the failure change made
                // above stays applied.
                if (!_counterFailureGenerator.TryAddOrUpdate(configTimeout, out _))
                {
                    throw new InvalidOperationException("Issue occured while adding or updating download timeout configuration. Try restarting simulator");
                }
            }
            else
            {
                //Clean up if no setting is provided
                if (
                    _counterFailureGenerator.TryGetConfig(downloadTimeoutFailureGeneratorKey, out CounterFailureGeneratorConfig _)
                    && !_counterFailureGenerator.TryRemove(downloadTimeoutFailureGeneratorKey, out _))
                {
                    throw new InvalidOperationException("Issue occured while removal and clean up of download timeout configuration. Try restarting simulator");
                }
            }
        }
    }
}
