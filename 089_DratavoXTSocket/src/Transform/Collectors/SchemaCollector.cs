/*
 * Returns the application's schema list as the collected output.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Transform.Controllers;

namespace Dratavo.XTSocket.Transform.Collectors
{
    internal class SchemaCollector(
        XtsApplication xtsApp,
        ILogger<SchemaCollector>? logger = null)
        : BaseDataCollector(logger)
    {
        private readonly ILogger<SchemaCollector> logger = logger ?? NullLogger<SchemaCollector>.Instance;

        protected override object Collect()
        {
            // The property is read at execution time, so a later SetSchema is reflected, and an
            // unset schema serializes as [].
            return xtsApp.Schema;
        }
    }
}
