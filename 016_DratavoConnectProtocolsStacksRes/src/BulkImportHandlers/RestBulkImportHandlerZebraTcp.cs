using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Stacks.Rest.BulkImportHandlers;

/// <summary>
/// Handler class for Zebra TCP-specific bulk import operations.
/// Inherits from the <see cref="RestBulkImportHandler"/>.
/// CSV columns: address (IP or FQDN), useTls (true/false).
/// </summary>
public class RestBulkImportHandlerZebraTcp : RestBulkImportHandler
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(typeof(RestBulkImportHandlerZebraTcp));

    private const int UseTlsIndex = 1;

    /// <summary>
    /// Zebra TCP CSV headers: address, useTls.
    /// </summary>
    protected override string[] Headers => ["address", "useTls"];

    /// <inheritdoc />
    protected override void PopulateSettingsFromHeader(CsvReader reader, RestSettings settings)
    {
        // Headers[0] is the address. A missing useTls column or an unparsable value means false.
        string address = reader.GetField<string>(Headers[0]);
        bool useTls = reader.TryGetField<bool>(Headers[UseTlsIndex], out var tls) && tls;

        settings.ApiIpAddress = address;
        settings.UseTls = useTls;
    }

    /// <inheritdoc />
    protected override void PopulateSettingsFromIndex(CsvReader reader, RestSettings settings)
    {
        // Files without a header row use the same positions: address in column 0 and useTls in
        // column 1.
        string address = reader.GetField<string>(0);
        bool useTls = reader.TryGetField<bool>(UseTlsIndex, out var tls) && tls;

        settings.ApiIpAddress = address;
        settings.UseTls = useTls;
    }

    /// <inheritdoc />
    /// <remarks>
    /// More info: https://www.zebra.com/content/dam/support-dam/en/documentation/unrestricted/guide/software/zebra-link-os-programming-reference-manual-en-us.pdf (section 8.2.2)
    /// </remarks>
    protected override bool IsRequiredDataValid(RestSettings setting, int rowNumber)
    {
        // Only the address is checked. UseTls always has a value because parse failures become
        // false.
        if (!setting.ApiIpAddress.IsValidAddress())
        {
            Log.Warn($"Device address is not a valid IP address, IP endpoint, or FQDN on row {rowNumber}");
            return false;
        }

        return true;
    }
}
