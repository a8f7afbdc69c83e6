/*
 * Supplies the SNMP-specific parts of a CSV bulk import: the expected column headers and a per-row
 * settings hook.
 */
using CsvHelper;
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Snmp;

public class SnmpBulkImportHandler : BaseBulkImportHandler<SnmpSettings>
{
    protected override bool ConfigureSettings(CsvReader reader, SnmpSettings settings)
    {
        // Reads no columns from the row and leaves the settings unchanged.
        return true;
    }

    protected override string[] Headers { get; } = ["address", "public", "private"];
}
