/*
 * Collects a feature's data for one request, the same as DataCollector but without a handler
 * argument.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Interfaces;

namespace Dratavo.XTSocket.Transform.Collectors
{
    internal class SimpleDataCollector(
        IFeature iFeature,
        Request request,
        ILogger<SimpleDataCollector>? logger = null)
        : BaseDataCollector(logger)
    {
        private readonly IFeature feature = iFeature;
        private readonly Request request = request;
        private readonly ILogger<SimpleDataCollector> logger = logger ?? NullLogger<SimpleDataCollector>.Instance;

        protected override object Collect()
        {
            logger.LogDebug("Collect");
            // An IEventFeature throws NotImplementedException here, and the exception propagates
            // out of OnExecute.
            return feature.GetData(request);
        }
    }
}
