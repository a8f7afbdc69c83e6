/*
 * Receives a subscription controller and the application at construction and keeps a logger,
 * falling back to a no-op logger when none is given.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Transform.Interfaces;


namespace Dratavo.XTSocket.Transform.Controllers
{
    internal class DataHandler
    {
        private readonly ILogger<DataHandler> logger;

        public DataHandler(
            ISubscriptionController subscriptionController,
            XtsApplication app,
            ILogger<DataHandler>? logger = null)
        {
            this.logger = logger ?? NullLogger<DataHandler>.Instance;
        }
    }
}
