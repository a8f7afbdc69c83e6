using CsvHelper;

namespace Dratavo.Connect.Protocols.Stacks.Rest.BulkImportHandlers;

/// <summary>
/// Handler class for Epson-specific bulk import operations.
/// Inherits from the <see cref="RestBulkImportHandler"/>.
/// </summary>
public sealed class RestBulkImportHandlerEpson : RestBulkImportHandler
{
    /// <summary>
    /// Position of "serial" in Headers, used only when the file has no header row.
    /// </summary>
    private const int SerialNumberIndex = 3;

    /// <summary>
    /// Epson CSV headers: address, username, password, serial.
    /// </summary>
    protected override string[] Headers => ["address", "username", "password", "serial"];

    /// <inheritdoc />
    protected override bool ConfigureSettings(CsvReader reader, RestSettings settings)
    {
        string serialNumber = null;
        if (reader.Context.HeaderRecord is not null)
        {
            // If the serial column is absent, TryGetField leaves serialNumber null. The row is
            // then rejected below instead of throwing.
            reader.TryGetField<string>("serial", out serialNumber);
        }
        else
        {
            serialNumber = reader.GetField<string>(SerialNumberIndex);
        }

        if (string.IsNullOrWhiteSpace(serialNumber))
        {
            return false;
        }

        // The serial is carried in AuxiliaryString1.
        settings.AuxiliaryString1 = serialNumber;

        return true;
    }
}
