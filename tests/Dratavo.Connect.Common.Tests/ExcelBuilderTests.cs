using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.Connect.Common.Tests;

public class ExcelBuilderTests
{
    [Fact]
    public async Task A_short_row_does_not_repeat_the_previous_row()
    {
        var text = new ReportColumnTypeData(ReportColumnType.String);
        using var output = new MemoryStream();

        // The second row has no value for column B; that cell must stay empty instead of carrying
        // b1 over.
        await ExcelBuilder.BuildAsync(output, "Report", [new("A", text), new("B", text)], [["a1", "b1"], ["a2"]], null);

        using var zip = new ZipArchive(new MemoryStream(output.ToArray()));
        var sheet = new StreamReader(zip.GetEntry("xl/worksheets/sheet1.xml")!.Open()).ReadToEnd();
        Assert.Single(Regex.Matches(sheet, "b1"));
    }
}
