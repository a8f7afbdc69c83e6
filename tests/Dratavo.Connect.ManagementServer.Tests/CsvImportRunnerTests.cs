using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport;
using Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class CsvImportRunnerTests
{
    /// <summary>
    /// A trailing line holding only spaces is a blank row: it is skipped, not parsed as data, so
    /// a file with only the header reads as having no data rather than as a broken file.
    /// </summary>
    [Fact]
    public async Task TrailingSpacesLineIsSkippedAsBlankRow()
    {
        // Without deleting existing definitions, nothing before the rows needs the database.
        var strategy = new StoredPropertyDefinitionsTypeLevelImportStrategy(null!);
        strategy.Initialize(null!, null!, false, 1);
        var runner = new CsvImportRunner<FailedImportPropertyDefinitionsTypeLevelRow, PropertyDefinitionsTypeLevelParsedRow>(strategy, null);
        var csv = string.Join(",", StoredPropertyDefinitionsTypeLevelImportStrategy.ColumnNames) + "\n   \n";

        using var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(csv)));
        var response = await runner.BulkImportAsync(reader, CancellationToken.None);

        Assert.False(response.Success);
        Assert.Equal(CsvErrorCode.NoContentOrInvalidHeaders, response.CsvErrorDescription.CsvErrorCode);
        Assert.Empty(runner.FailedRows);
    }
}
