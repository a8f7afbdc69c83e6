/*
 * Checks the result a REST protocol adapter reports after trying to reach API instances. The
 * result is accepted only when every unreachable instance it reports is already in the list
 * ClusterizationService returns for the adapter's cluster. The JSON text is deserialized and
 * compared per API id, and the first unexpected API or address marks the result invalid with an
 * error message. Failures while fetching or comparing are logged and turned into an invalid result
 * instead of being thrown.
 */
using Newtonsoft.Json;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;

namespace Dratavo.Connect.Installer.Common.Services.Clusterization
{
    /// <summary>
    /// Provides REST-protocol-specific clusterization validation logic.
    /// </summary>
    public class RestClusterizationCustomization : IComponentClusterizationCustomization
    {
        protected static readonly ILogger Log = Serilog.Log.ForContext(typeof(RestClusterizationCustomization));

        public RestClusterizationCustomization(ClusterizationService clusterizationService)
        {
            ClusterizationService = clusterizationService;
        }

        public ComponentType ComponentType => ComponentType.RestPA;

        private ClusterizationService ClusterizationService { get; }

        /// <summary>
        /// Plain Json.NET deserialization with default settings; fields missing from the text keep
        /// their defaults.
        /// </summary>
        public RestProtocolAdapterValidationResult Deserialize(string validationResultText)
        {
            return JsonConvert.DeserializeObject<RestProtocolAdapterValidationResult>(validationResultText);
        }

        /// <summary>
        /// With no reported unreachable instances, the adapter's own validity is returned
        /// unchanged. Otherwise an API id absent from the known list, or any address not in that
        /// API's known list, sets IsValid false. Example: the adapter reports API 7 unreachable at
        /// A and B while the known list for 7 holds only A; the result is invalid and names B with
        /// total 1. When everything is known, IsValid is left as deserialized.
        /// </summary>
        public async ValueTask<ProtocolAdapterValidationResult> DeserializeValidateAndApplyResultsToConfig(
            string validationResultText, ServiceConfig config)
        {
            var resultObject = Deserialize(validationResultText);

            if (resultObject.UnreachableApiInstancesByApiIds == null ||
                resultObject.UnreachableApiInstancesByApiIds.Count == 0)
            {
                return resultObject;
            }

            try
            {
                //Get the list of known unreachable instances by asking management server
                var protocolAdapterClusterId = config.ProtocolAdapterClusterId;
                // The adapter's cluster id from the config selects which known list is fetched.
                var unreachableApiInstancesByApiIds = await ClusterizationService.GetUnreachableApiInstancesForClusterTargetAsync(protocolAdapterClusterId).ConfigureAwait(false);

                // A null answer counts as a failed fetch, not as an empty known list.
                if (unreachableApiInstancesByApiIds == null)
                {
                    resultObject.IsValid = false;
                    resultObject.ErrorInfo = $"Failed to fetch unreachable API instance information from MS";
                    return resultObject;
                }

                foreach (var (apiId, unreachableApiInstanceAddresses) in resultObject.UnreachableApiInstancesByApiIds)
                {
                    // APIs with no listed addresses are ignored.
                    if (unreachableApiInstanceAddresses == null || unreachableApiInstanceAddresses.Count == 0)
                    {
                        continue;
                    }

                    if (!unreachableApiInstancesByApiIds.TryGetValue(apiId, out var knownUnreachableApiInstanceAddresses))
                    {
                        resultObject.IsValid = false;
                        resultObject.ErrorInfo = $"Protocol adapter being validated was unable to reach API instances for API {apiId} (expected: 0 unreachable, actual: {unreachableApiInstanceAddresses.Count} unreachable)";
                        return resultObject;
                    }

                    if (unreachableApiInstanceAddresses.Any(x => !knownUnreachableApiInstanceAddresses.Contains(x)))
                    {
                        // The joined address list goes through Truncate(500) for the message,
                        // while total still counts every unknown address.
                        var unknownUnreachableAddresses = unreachableApiInstanceAddresses.Except(knownUnreachableApiInstanceAddresses).ToList();
                        resultObject.IsValid = false;
                        resultObject.ErrorInfo = $"Protocol adapter being validated was unable to reach API instances for API {apiId} (unexpected unreachable addresses: {string.Join(", ", unknownUnreachableAddresses).Truncate(500)}, total: {unknownUnreachableAddresses.Count})";
                        return resultObject;
                    }
                }
            }
            catch (Exception ex) // Prevent any issues here from causing the entire AR install to fail
            {
                // The result message carries only the exception's Message; the full exception goes
                // to the log.
                Log.Error(ex, "Exception when processing validation results");
                resultObject.IsValid = false;
                resultObject.ErrorInfo = "Exception when processing validation results: " + ex.Message;
            }
            return resultObject;
        }
    }
}
