/*
 * Builds an in-memory CSV of device addresses for bulk import, one row per device. Each row holds
 * the simulator domain joined to the device port, plus the device's TLS flag.
 */
using System.Globalization;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
// CsvHelper as served in this tree (12.2.2) names the settings class Configuration.
using CsvConfiguration = CsvHelper.Configuration.Configuration;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.Simulators.Tcp.Services
{
    public class TcpDeviceBulkImportCsvGenerator
    {
        private const string IpAddressColumnName = "address";
        private const string UseTlsColumnName = "useTls";

        public async Task<Stream> CreateCsvAsync(IEnumerable<TcpDevice> items, string simulatorFqdn, CancellationToken ct = default)
        {
            var ms = new MemoryStream();
            // A null domain becomes empty, so port 5000 would be written as ":5000".
            var domain = MyUrlHelper.GetDomain(simulatorFqdn) ?? string.Empty;

            // leaveOpen keeps the MemoryStream usable after the writer is disposed at method exit,
            // since the stream is what gets returned. The UTF-8 encoding emits a byte-order mark.
            await using var writer = new StreamWriter(ms, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true), bufferSize: 16384, leaveOpen: true);
            using (var csv = new CsvWriter(writer, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = true,
            }))
            {
                // The header row is written field by field, ahead of any data rows.
                csv.WriteField(IpAddressColumnName);
                csv.WriteField(UseTlsColumnName);
                await csv.NextRecordAsync();

                foreach (var i in items)
                {
                    // Cancellation is checked once per row, so a long item list can stop part way.
                    ct.ThrowIfCancellationRequested();

                    csv.WriteField($"{domain}:{i.Port}");
                    csv.WriteField(i.IsTls);
                    await csv.NextRecordAsync();
                }
                // Flushing before the stream is rewound pushes buffered text into the
                // MemoryStream.
                await writer.FlushAsync();
            }

            // Rewinds the stream so the caller reads from the first byte; the caller owns and
            // disposes it.
            ms.Position = 0;
            return ms;
        }
    }
}
