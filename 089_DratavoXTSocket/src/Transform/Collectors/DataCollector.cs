/*
 * Collects a feature's data for one request, with the base class adding the validation steps and
 * JSON serialization.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Controllers;
using Dratavo.XTSocket.Transform.Interfaces;

namespace Dratavo.XTSocket.Transform.Collectors
{
    internal class DataCollector(
        IFeature iFeature,
        Request request,
        DataHandler handler,
        ILogger<DataCollector>? logger = null)
        : BaseDataCollector(logger)
    {
        private readonly IFeature feature = iFeature;
        private readonly Request request = request;
        /// <summary>
        /// The same logger instance also reaches the base constructor, because ILogger&lt;T&gt; is
        /// covariant in its category type.
        /// </summary>
        private readonly ILogger<DataCollector> logger = logger ?? NullLogger<DataCollector>.Instance;

        protected override object? Collect()
        {
            logger.LogDebug("Collect");
            // For an IEventFeature, GetData is sealed to throw NotImplementedException, and that
            // exception propagates out of OnExecute.
            return feature.GetData(request);
            
        }
    }
}
