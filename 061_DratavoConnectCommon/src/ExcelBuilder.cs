/*
 * Writes a single-worksheet spreadsheet to the output stream. It sizes columns from each header's
 * type and title length, writes a bold coloured header row, then writes one row per string array,
 * shading every other row. Values in DateTime and Numeric columns are parsed into typed cells, and
 * date-time cells get a custom number format when one is given. The steps must run in order:
 * column widths before StartWorksheetAsync, then styles, then the header row, then the data rows,
 * and FinishAsync before disposal.
 */
using System.Drawing;
using Dratavo.Connect.Common.Databases;
using SpreadCheetah;
using SpreadCheetah.Styling;
using SpreadCheetah.Worksheets;

namespace Dratavo.Connect.Common;

public class ExcelBuilder
{
    private static readonly Color AltColor = Color.FromArgb(233, 241, 255);
    private static readonly Color HeaderFgColor = Color.White;
    private static readonly Color HeaderBgColor = Color.FromArgb(68, 114, 196);

    public static async Task BuildAsync(Stream output, string worksheetName, IReadOnlyList<ReportHeader> headers, IEnumerable<string[]> data, (string OutDate, string OutTime)? dateTimeFormat)
    {
        var spreadsheet = await Spreadsheet.CreateNewAsync(output);
        try
        {
            // Sets Column Widths based on the Header's Column Type and Title Length
            var worksheetOptions = new WorksheetOptions();
            for (var i = 0; i < headers.Count; i++)
            {
                var header = headers[i];
                var colTypeData = header.ColumnType;
                // An unknown column type throws here, before the worksheet is started, and the
                // finally block still disposes the spreadsheet.
                var width = colTypeData.Type switch
                {
                    ReportColumnType.Numeric => 8, //Note 8 looks like the minimum reported by Excel, similar to a Boolean being Numeric (0/1) reported as 8
                    ReportColumnType.DateTime => 20, //Yyyy-MM-dd HH:mm:ss = 19 + 1 for padding
                    ReportColumnType.String => colTypeData.Size.HasValue ? colTypeData.Size.Value * 1.15 : 10,
                    _ => throw new ArgumentOutOfRangeException()
                };
                var headerTitleLength = header.Title.Length * 1.5;
                // The column takes the larger of the type width and the title width, capped at
                // 255. For example, a String column with Size 20 and the title "Customer Name"
                // gets max(23, 19.5) = 23.
                var columnWidth = Math.Min(255, Math.Max(width, headerTitleLength));
                // Worksheet columns are 1-based, so header i maps to column i + 1.
                worksheetOptions.Column(i + 1).Width = columnWidth;
            }

            await spreadsheet.StartWorksheetAsync(worksheetName, worksheetOptions);

            // These Style definitions are ready to be re-used
            var headerStyleId = spreadsheet.AddStyle(new Style
            {
                Font = { Bold = true, Color = HeaderFgColor },
                Fill = new Fill { Color = HeaderBgColor }
            });
            var altStyleId = spreadsheet.AddStyle(new Style
            {
                Fill = new Fill { Color = AltColor }
            });

            // With no format, date-time cells reuse the plain shading style on even rows and get
            // no style on odd rows.
            var (altDateTimeStyleId, dateTimeFormatStyleId) = GetDateTimeStyles(spreadsheet, altStyleId, dateTimeFormat);

            var headerRow = new StyledCell[headers.Count];
            for (var i = 0; i < headers.Count; i++)
                headerRow[i] = new StyledCell(headers[i].Title, headerStyleId);
            // The row buffer is reused, so when a row has fewer values than headers the trailing
            // cells are written empty.
            var dataRow = new Cell[headerRow.Length];

            await spreadsheet.AddRowAsync(headerRow);
            // Rows
            var rowIndex = 0;
            // Rows are enumerated once and streamed to the output one at a time, so data can be a
            // lazy sequence.
            foreach (var rowData in data)
            {
                for (var i = 0; i < headers.Count; i++)
                {
                    if (i < rowData.Length)
                    {
                        var colTypeData = i < headers.Count ? (ReportColumnTypeData?)headers[i].ColumnType : null;
                        // rowIndex counts data rows from zero, so the first data row and every
                        // second one after it are shaded.
                        var styleId = rowIndex % 2 == 0 ? altStyleId : null;
                        if (colTypeData is
                            {
                                Type: ReportColumnType.DateTime
                            })
                        {
                            // Date-time columns replace the plain style so the number format
                            // applies on both shaded and unshaded rows.
                            styleId = rowIndex % 2 == 0 ? altDateTimeStyleId : dateTimeFormatStyleId;
                        }

                        dataRow[i] = PrepareCell(rowData[i], colTypeData, styleId);
                    }
                    else
                    {
                        dataRow[i] = default;
                    }
                }

                await spreadsheet.AddRowAsync(dataRow);
                rowIndex++;
            }

            await spreadsheet.FinishAsync();
        }
        finally
        {
            // Disposal runs whether or not writing succeeded, including after an exception from
            // width calculation or a row write.
            await spreadsheet.DisposeAsync();
        }
    }

    /// <summary>
    /// Tries typed conversions in a fixed order and falls back to a text cell. Parsing uses the
    /// current culture.
    /// </summary>
    private static Cell PrepareCell(string value, ReportColumnTypeData? columnTypeData, StyleId styleId)
    {
        // 32,767 characters is Excel's per-cell text limit, so longer values are cut to fit.
        if (value.Length > 32_767)
            value = value[..32_767];

        // The offset-aware parse comes first. Its .DateTime keeps the clock time as written and
        // drops the offset.
        if (columnTypeData.HasValue && columnTypeData.Value.Type == ReportColumnType.DateTime && DateTimeOffset.TryParse(value, out var valueDateTimeOffset))
            return new Cell(valueDateTimeOffset.DateTime, styleId);

        if (columnTypeData.HasValue && columnTypeData.Value.Type == ReportColumnType.DateTime && DateTime.TryParse(value, out var valueDateTime))
            return new Cell(valueDateTime, styleId);

        // The int parse comes before double so whole numbers stay integers. "3.5" fails the int
        // parse and becomes a double.
        if (columnTypeData.HasValue && columnTypeData.Value.Type == ReportColumnType.Numeric && int.TryParse(value, out var valueInt))
            return new Cell(valueInt, styleId);

        if (columnTypeData.HasValue && columnTypeData.Value.Type == ReportColumnType.Numeric && double.TryParse(value, out var valueDouble))
            return new Cell(valueDouble, styleId);

        // Values that fail to parse, and String columns, are written as text.
        return new Cell(value, styleId);
    }

    private static (StyleId, StyleId) GetDateTimeStyles(Spreadsheet spreadsheet, StyleId altStyleId, (string OutDate, string OutTime)? dateTimeFormat)
    {
        if (!dateTimeFormat.HasValue)
            return (altStyleId, null);

        //By Default the DateTime Format that SqlServer outputs "h:mm:ss t" for AM and PM, whereas Excel will only properly render the AM/PM if it is capitalised.
        var dateTimeFormatExt = dateTimeFormat.Value.OutTime.Replace(" a", " AM/PM");

        // For example, OutDate "yyyy-MM-dd" and OutTime "h:mm:ss a" give "yyyy-MM-dd, h:mm:ss
        // AM/PM".
        var excelFormatString = $"{dateTimeFormat.Value.OutDate}, {dateTimeFormatExt}";

        // Two variants share one format, one with the alternating fill and one without, matching
        // the row shading.
        var altDateTimeStyleId = spreadsheet.AddStyle(new Style
        {
            Format = NumberFormat.Custom(excelFormatString),
            Fill = new Fill { Color = AltColor }
        });

        var dateTimeFormatStyleId = spreadsheet.AddStyle(new Style
        {
            Format = NumberFormat.Custom(excelFormatString)
        });

        return (altDateTimeStyleId, dateTimeFormatStyleId);
    }
}
