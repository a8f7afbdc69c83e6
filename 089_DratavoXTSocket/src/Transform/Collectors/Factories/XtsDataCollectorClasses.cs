/*
 * Builds fresh data collectors. Each factory keeps the dependencies given at construction and
 * passes them into every collector it creates. Each collector gets a logger from the supplied
 * function, or a no-op logger when that function returns null.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using Dratavo.XTSocket.Transform.Collectors;
using Dratavo.XTSocket.Transform.Collectors.Factories.Interfaces;
using Dratavo.XTSocket.Transform.Controllers;
using Dratavo.XTSocket.Transform.Interfaces;
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Transform.Collectors.Factories
{
    internal class InfoCollectorFactory : IInfoCollectorFactory
    {
        private IFeature _feature;
        private Func<ILogger<InfoCollector>> _createLogger;

        public InfoCollectorFactory(IFeature iFeature, Func<ILogger<InfoCollector>> createLogger)
        {
            _feature = iFeature;
            _createLogger = createLogger;
        }

        public BaseDataCollector Create(List<Request> attributes)
        {
            // Attributes come with each call, so every collector works on its own request list
            // while sharing the one feature instance.
            return new InfoCollector(_feature, attributes, _createLogger() ?? NullLogger<InfoCollector>.Instance);
        }
    }

    internal class SchemaCollectorFactory : ISchemaCollectorFactory
    {
        private XtsApplication _xtsApplication;
        private Func<ILogger<SchemaCollector>> _createLogger;

        public SchemaCollectorFactory(XtsApplication xtsApplication, Func<ILogger<SchemaCollector>> createLogger)
        {
            _xtsApplication = xtsApplication;
            _createLogger = createLogger;
        }

        public BaseDataCollector Create()
        {
            // A new SchemaCollector per call, all sharing the same application instance; the
            // logger function runs again each time.
            return new SchemaCollector(_xtsApplication, _createLogger() ?? NullLogger<SchemaCollector>.Instance);
        }
    }
}
