using CsvHelper;

using Dratavo.IoT.Protocols.Stacks.Base;

namespace Dratavo.IoT.Protocols.Stacks.Rest.BulkImportHandlers
{
    /// <summary>
    /// Csv Import Handler for Epson devices to manage Certificates
    /// </summary>
    public sealed class RestBulkImportHandlerEpson : RestBulkImportHandler
    {
        /// <summary>
        /// Csv Header Row
        /// </summary>
        protected override string[] Headers => ["address", "username", "password", "serial"];

        /// <summary>
        /// Configures Settings
        /// </summary>
        /// <returns>true if the device serial was specified</returns>
        protected override bool ConfigureSettings(CsvReader reader, RestSettings settings)
        {
            // Extract Device Serial from Custom CSV
            string? serial = null;
            // With a header row the serial is found by column name; without one, by index 3, the
            // fourth column in Headers.
            if (reader.HeaderRecord != null)
            {
                reader.TryGetField("serial", out serial);
            }
            else
            {
                serial = reader.GetField<string>(3);
            }

            // Rows without a serial are rejected.
            if (string.IsNullOrWhiteSpace(serial))
            {
                return false;
            }

            // The device serial is carried in AuxiliaryString1.
            settings.AuxiliaryString1 = serial;

            return true;
        }
    }
}
