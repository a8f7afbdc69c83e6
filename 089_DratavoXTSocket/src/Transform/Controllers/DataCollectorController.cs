/*
 * Runs any collector by logging the call and delegating to its OnExecute.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Transform.Collectors;
using Dratavo.XTSocket.Transform.Interfaces;

namespace Dratavo.XTSocket.Transform.Controllers
{
    internal class DataCollectorController(
        ILogger<DataCollectorController>? logger = null)
        : IDataCollectorController
    {
        private readonly ILogger<DataCollectorController> logger = logger ?? NullLogger<DataCollectorController>.Instance;

        public string Execute(BaseDataCollector dataCollector)
        {
            logger.LogDebug("Execute");
            // Returns the JSON text, and exceptions from validation hooks or Collect pass straight
            // to the caller.
            return dataCollector.OnExecute();
        }
    }
}
