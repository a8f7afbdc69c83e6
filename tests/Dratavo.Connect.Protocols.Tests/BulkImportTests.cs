using System.Collections.Generic;
using System.Linq;
using System.Text;
using CsvHelper;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Xunit;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// The CSV bulk import every adapter shares (BulkImportDevices): rows become device settings, incomplete rows and
/// rows without a usable address are left out.
/// </summary>
public class BulkImportTests
{
    /// <summary>
    /// Accepts every row and adds no settings of its own, so only the shared import rules decide
    /// which rows survive.
    /// </summary>
    private sealed class DeviceImport : BaseBulkImportHandler<SettingsNG>
    {
        protected override bool ConfigureSettings(CsvReader reader, SettingsNG settings) => true;
    }

    /// <summary>
    /// With or without a header line, with or without a byte-order mark, and in either column
    /// order, the same two rows must come out. Rows with an empty username, an unusable address or
    /// fewer than three fields are dropped.
    /// </summary>
    [Theory]
    [InlineData("\uFEFFΩusername,address,password\nadmin,10.0.0.5,secret\n,10.0.0.6,secret\nadmin,not an address!,secret\nroot,printer.example.com:9100,pw\n")]
    [InlineData("10.0.0.5,admin,secret\n10.0.0.6,,secret\nnot an address!,admin,secret\nprinter.example.com:9100,root,pw\n")]
    [InlineData("Ωusername,address,password\nadmin,10.0.0.5,secret\n,10.0.0.6,secret\nroot,printer.example.com:9100,pw\n")]
    [InlineData("10.0.0.5,admin,secret\n10.0.0.7,admin\nprinter.example.com:9100,root,pw\n")]
    public void CsvRowsBecomeDeviceSettings(string csv)
    {
        var file = new FileType("devices.csv", "text/csv", Encoding.UTF8.GetBytes(csv));

        Assert.True(new DeviceImport().TryGetSettingsFromCsvFile(file, out IList<SettingsNG> settings, out var error), error);

        Assert.Equal(["10.0.0.5:admin:secret", "printer.example.com:9100:root:pw"], settings.Select(s => $"{s.ApiIpAddress}:{s.ApiKey}:{s.ApiSecret}"));
    }

    [Fact]
    public void AFileThatIsNotCsvIsRefused()
    {
        // Only the file name and content type differ here; the body would parse as CSV.
        var file = new FileType("devices.json", "application/json", Encoding.UTF8.GetBytes("[]"));

        Assert.False(new DeviceImport().TryGetSettingsFromCsvFile(file, out _, out var error));
        Assert.Equal("File must be CSV format", error);
    }
}
