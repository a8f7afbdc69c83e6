using CsvHelper;

using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Utilities.PACommon;

#nullable enable

namespace Dratavo.IoT.Protocols.Stacks.Snmp
{
    /// <summary>
    /// Bulk import handler for SNMP.
    /// </summary>
    public class SnmpBulkImportHandler : BaseBulkImportHandler<SnmpSettings>
    {
        /// <summary>
        /// Creates a new <see cref="SnmpBulkImportHandler"/>.
        /// </summary>
        public SnmpBulkImportHandler()
            : base()
        {
        }

        /// <inheritdoc />
        protected override string[] Headers { get; } = { "address", "public", "private" };

        /// <inheritdoc />
        protected override bool ConfigureSettings(CsvReader reader, SnmpSettings settings)
        {
            // No column of the row is read here, so every row leaves the settings object as it was
            // passed in and gets the same true result.
            return true;
        }
    }
}
