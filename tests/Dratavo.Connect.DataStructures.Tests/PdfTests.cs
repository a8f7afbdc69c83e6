using System;
using System.IO;
using System.Linq;
using System.Text;
using Dratavo.Connect.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Dratavo.Connect.DataStructures.Tests;

public class PdfTests
{
    private static (string Head, int Pages) Build(string[] headers, string[][] rows)
    {
        var builder = new PdfBuilder();
        builder.CreateTable(headers, rows);
        using var stream = builder.SavePdfToStream();
        var head = Encoding.ASCII.GetString(new BinaryReader(stream).ReadBytes(5));
        stream.Seek(0, SeekOrigin.Begin);
        using var document = PdfReader.Open(stream, PdfDocumentOpenMode.Import);
        return (head, document.PageCount);
    }

    [Fact]
    public void Report_table_becomes_a_pdf_with_a_page_per_band_of_rows()
    {
        var rows = Enumerable.Range(1, 200).Select(i => new[] { $"Printer {i}", "Online", "37 ℉" }).ToArray();

        var (head, pages) = Build(["Device", "Status", "Temperature"], rows);

        Assert.Equal("%PDF-", head);
        Assert.True(pages > 1, $"200 rows fit on {pages} page(s)");
    }

    [Fact]
    public void Columns_wider_than_the_page_spill_onto_pages_to_the_right()
    {
        var headers = Enumerable.Range(1, 12).Select(i => $"A rather long column heading {i}").ToArray();

        var (_, pages) = Build(headers, [headers.Select(h => "value").ToArray()]);

        Assert.True(pages > 1);
    }

    [Fact]
    public void Rows_must_match_the_headers()
    {
        var builder = new PdfBuilder();

        Assert.Throws<InvalidOperationException>(() => builder.CreateTable(["A", "B"], [["only one"]]));
        Assert.Throws<InvalidOperationException>(() => builder.CreateTable([], []));
    }
}
