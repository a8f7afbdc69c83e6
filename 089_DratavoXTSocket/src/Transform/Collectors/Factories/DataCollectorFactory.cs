/*
 * Produces a new DataCollector for each request, sharing one feature and one handler across all of
 * them and drawing the logger from a delegate.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Collectors.Factories.Interfaces;
using Dratavo.XTSocket.Transform.Controllers;
using Dratavo.XTSocket.Transform.Interfaces;

namespace Dratavo.XTSocket.Transform.Collectors.Factories
{
    internal class DataCollectorFactory(
        IFeature iFeature,
        DataHandler dataHandler,
        Func<ILogger<DataCollector>?> createLogger)
        : IDataCollectorFactory
    {
        private readonly IFeature feature = iFeature;
        private readonly DataHandler dataHandler = dataHandler;
        private readonly Func<ILogger<DataCollector>?> createLogger = createLogger;

        public BaseDataCollector Create(Request request)
        {
            // createLogger runs on every Create call, so each collector can receive its own
            // logger, and a null result falls back to a no-op logger.
            return new DataCollector(
                iFeature: feature,
                request: request,
                handler: dataHandler,
                logger: createLogger() ?? NullLogger<DataCollector>.Instance);
        }
    }
}
