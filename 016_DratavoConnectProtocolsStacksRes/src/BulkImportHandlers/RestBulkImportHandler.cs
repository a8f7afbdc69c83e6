/*
 * Base REST bulk import handler whose only override adds no per-row configuration of its own.
 */
using CsvHelper;
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Rest.BulkImportHandlers;

/// <inheritdoc />
public class RestBulkImportHandler : BaseBulkImportHandler<RestSettings>
{
    /// <inheritdoc />
    protected override bool ConfigureSettings(CsvReader reader, RestSettings settings)
    {
        // Accepts every row as it is, without reading fields or changing settings.
        return true;
    }
}
