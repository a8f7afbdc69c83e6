/*
 * Post-processes a REST protocol adapter's validation result when it runs in a cluster. It
 * deserializes the JSON result and, if the adapter reported unreachable API instances, fetches the
 * instances the cluster already knows to be unreachable through ClusterizationService. The result
 * stays as deserialized only if every reported address is already known. Otherwise, the same
 * object is marked invalid with an ErrorInfo message on the first unknown API or address, on a
 * failed lookup, or on an exception, and it is returned rather than thrown.
 */
using Newtonsoft.Json;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;

namespace Dratavo.IoT.Installer.Common.Services.Clusterization
{
    public class RestClusterizationCustomization : IComponentClusterizationCustomization
    {
        private ClusterizationService ClusterizationService { get; }

        /// <summary>
        /// Serilog logger tagged with this class as its source context.
        /// </summary>
        protected static readonly ILogger Log = global::Serilog.Log.ForContext(typeof(RestClusterizationCustomization));

        /// <summary>
        /// Registers this customization for the protocol adapter component type.
        /// </summary>
        public ComponentType ComponentType => ComponentType.ProtocolAdapter;

        public RestClusterizationCustomization(ClusterizationService clusterizationService)
        {
            ClusterizationService = clusterizationService;
        }

        public RestProtocolAdapterValidationResult Deserialize(string validationResultText)
        {
            return JsonConvert.DeserializeObject<RestProtocolAdapterValidationResult>(validationResultText);
        }

        public async ValueTask<ProtocolAdapterValidationResult> DeserializeValidateAndApplyResultsToConfig(
            string validationResultText,
            ServiceConfig config)
        {
            RestProtocolAdapterValidationResult resultObject = Deserialize(validationResultText);

            // With nothing reported unreachable, the result is returned unchanged and the service
            // is not called.
            if (resultObject.UnreachableApiInstancesByApiIds == null || resultObject.UnreachableApiInstancesByApiIds.Count == 0)
            {
                return resultObject;
            }

            try
            {
                int clusterId = config.ProtocolAdapterClusterId;

                Dictionary<string, HashSet<string>>? unreachableApiInstancesInMqttBroker = await ClusterizationService.GetUnreachableApiInstancesForClusterTargetAsync(clusterId).ConfigureAwait(false);
                // A failed lookup is treated as a validation failure, not as an exception.
                if (unreachableApiInstancesInMqttBroker == null)
                {
                    resultObject.IsValid = false;
                    resultObject.ErrorInfo = "Failed to fetch unreachable API instance information from MS";
                    return resultObject;
                }

                // APIs with an empty or null address list are skipped.
                foreach ((string api, IList<string>? unreachableApiInstanceAddresses) in resultObject.UnreachableApiInstancesByApiIds)
                {
                    if (unreachableApiInstanceAddresses != null && unreachableApiInstanceAddresses.Count > 0)
                    {
                        // An API missing from the known set means none of its instances were
                        // expected to be unreachable. For example, two reported addresses give
                        // "expected: 0 unreachable, actual: 2 unreachable".
                        if (!unreachableApiInstancesInMqttBroker.TryGetValue(api, out HashSet<string>? knownUnreachableApiInstanceAddresses))
                        {
                            resultObject.IsValid = false;
                            resultObject.ErrorInfo = $"Protocol adapter being validated was unable to reach API instances for API {api} (expected: 0 unreachable, actual: {unreachableApiInstanceAddresses.Count} unreachable)";
                            return resultObject;
                        }

                        // For example, reported {a, b} against known {a} gives unexpected [b] and
                        // total 1. The joined list is truncated to 500 characters, while the total
                        // still counts every address.
                        if (unreachableApiInstanceAddresses.Any(x => !knownUnreachableApiInstanceAddresses.Contains(x)))
                        {
                            List<string> unexpectedUnreachableApiInstanceAddresses = unreachableApiInstanceAddresses.Except(knownUnreachableApiInstanceAddresses).ToList();
                            resultObject.IsValid = false;
                            resultObject.ErrorInfo = $"Protocol adapter being validated was unable to reach API instances for API {api}"
                                                     + $" (unexpected unreachable addresses: {string.Join(", ", unexpectedUnreachableApiInstanceAddresses).Truncate(500)}, total: {unexpectedUnreachableApiInstanceAddresses.Count})";
                            return resultObject;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception when processing validation results");
                resultObject.IsValid = false;
                resultObject.ErrorInfo = "Exception when processing validation results: " + ex.Message;
            }

            // When every reported address is known, IsValid and ErrorInfo keep their deserialized
            // values.
            return resultObject;
        }
    }
}
