/*
 * Default REST bulk-import handler whose ConfigureSettings accepts every CSV row and leaves the
 * settings unchanged.
 */
using CsvHelper;

using Dratavo.IoT.Protocols.Stacks.Base;

namespace Dratavo.IoT.Protocols.Stacks.Rest.BulkImportHandlers
{
    public class RestBulkImportHandler : BaseBulkImportHandler<RestSettings>
    {
        protected override bool ConfigureSettings(CsvReader reader, RestSettings settings)
        {
            return true;
        }
    }
}
