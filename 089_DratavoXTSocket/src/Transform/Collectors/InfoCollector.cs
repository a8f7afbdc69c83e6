/*
 * Returns the feature's info object for a list of request attributes, serialized to JSON by the
 * base pipeline.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Interfaces;

namespace Dratavo.XTSocket.Transform.Collectors
{
    internal class InfoCollector(
        IFeature iFeature,
        List<Request> attributes,
        ILogger<InfoCollector>? logger = null)
        : BaseDataCollector(logger)
    {
        private readonly IFeature feature = iFeature;
        private readonly List<Request> attributes = attributes;
        private readonly ILogger<InfoCollector> logger = logger ?? NullLogger<InfoCollector>.Instance;

        protected override object Collect()
        {
            logger.LogDebug("Collect");
            // With the default IFeature.GetInfo, this returns an empty JObject, which serializes
            // as {}.
            return feature.GetInfo(attributes);
        }
    }
}
