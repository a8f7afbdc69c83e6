/*
 * Writes string rows into a single-worksheet Excel workbook on the given stream, with a styled
 * header row, shaded alternate rows and typed cells. BuildAsync sizes each column from its
 * header's type and title, starts the worksheet, registers styles, then writes the header and each
 * data row in order before finishing the workbook. GetDateTimeStyles adds the date-time number
 * formats, and PrepareCell turns each string into a date, number or text cell. Style IDs come from
 * the spreadsheet, so they are registered before any row that uses them is written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using SpreadCheetah;
using SpreadCheetah.Styling;
using SpreadCheetah.Worksheets;

namespace Dratavo.IoT.Common;

public class ExcelBuilder
{
    /// <summary>
    /// Light fill for every other data row; the header row uses bold white text on the darker fill.
    /// </summary>
    private static readonly Color AltColor = Color.FromArgb(233, 241, 255);
    private static readonly Color HeaderFgColor = Color.White;
    private static readonly Color HeaderBgColor = Color.FromArgb(68, 114, 196);

    public static async Task BuildAsync(Stream output, string worksheetName, IReadOnlyList<ReportHeader> headers, IEnumerable<string[]> data, (string date, string time)? dateTimeFormat)
    {
        await using var spreadsheet = await Spreadsheet.CreateNewAsync(output);

        var worksheetOptions = new WorksheetOptions();
        for (var i = 0; i < headers.Count; ++i)
        {
            var headerInfo = headers[i];
            // The minimum width comes from the column type; string columns scale their declared
            // size, so a size of 40 gives 46.
            double minColumnWidth = headerInfo.ColumnType.Type switch
            {
                ReportColumnType.Numeric => 8,
                ReportColumnType.DateTime => 20,
                ReportColumnType.String => headerInfo.ColumnType.Size.HasValue ? headerInfo.ColumnType.Size.Value * 1.15 : 10,
                _ => throw new ArgumentOutOfRangeException()
            };
            // The wider of the type minimum and 1.5 per title character wins, capped at 255; a
            // numeric "Temperature" column gets max(8, 16.5) = 16.5.
            double headerColumnWidth = headers[i].Title.Length * 1.5;
            worksheetOptions.Column(i + 1).Width = Math.Min(255, Math.Max(minColumnWidth, headerColumnWidth));
        }

        // Column widths only reach the sheet through the options passed here, so they are computed
        // before the worksheet starts.
        await spreadsheet.StartWorksheetAsync(worksheetName, worksheetOptions);

        var headerStyleId = spreadsheet.AddStyle(new Style
        {
            Font = { Bold = true, Color = HeaderFgColor },
            Fill = new Fill { Color = HeaderBgColor }
        });
        var altStyleId = spreadsheet.AddStyle(new Style
        {
            Fill = new Fill { Color = AltColor }
        });

        // Without a format, both results fall back to ordinary styling, so date-time columns are
        // shaded like any other column.
        var (altDateTimeStyleId, dateTimeFormatStyleId) = GetDateTimeStyles(spreadsheet, altStyleId, dateTimeFormat);

        var headerRow = new StyledCell[headers.Count];
        for (var i = 0; i < headers.Count; ++i)
        {
            headerRow[i] = new StyledCell(headers[i].Title, headerStyleId);
        }
        // One cell array is reused for every row; each pass writes every header position, so no
        // value carries over from the previous row.
        var dataRow = new Cell[headerRow.Length];
        await spreadsheet.AddRowAsync(headerRow);

        int rowIndex = 0;
        foreach (var row in data)
        {
            for (int i = 0; i < headers.Count; i++)
            {
                // Columns past the end of a short row are left empty, and extra values beyond the
                // headers are ignored.
                if (i < row.Length)
                {
                    ReportColumnTypeData? columnTypeData = i < headers.Count ? headers[i].ColumnType : null;
                    // Even rowIndex values are shaded, so the first data row gets the fill.
                    StyleId? styleId = rowIndex % 2 == 0 ? altStyleId : null;
                    if(columnTypeData.HasValue)
                        if(columnTypeData.Value.Type == ReportColumnType.DateTime)
                        {
                            styleId = rowIndex % 2 == 0 ? altDateTimeStyleId : dateTimeFormatStyleId;
                        }
                    
                    dataRow[i] = PrepareCell(row[i], columnTypeData, styleId);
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

    /// <summary>
    /// Date-time columns try a parse with an offset first, keeping only its clock time, then a
    /// plain date-time; numeric columns try int before double, so "42" becomes an integer and "4.5"
    /// a double. Unparsed values and columns without type data stay text.
    /// </summary>
    private static Cell PrepareCell(string value, ReportColumnTypeData? columnTypeData, StyleId styleId)
    {
        // If the string is too long then it will throw an error. 32767 is the Max size.
        if (value.Length >  32767)
            value = value[..32767];
        
        if (columnTypeData.HasValue)
        {
            if(columnTypeData.Value.Type == ReportColumnType.DateTime && DateTimeOffset.TryParse(value, out DateTimeOffset dtOffsetValue))
                return new Cell(dtOffsetValue.DateTime, styleId);
            if(columnTypeData.Value.Type == ReportColumnType.DateTime && DateTime.TryParse(value, out DateTime dtValue))
                return new Cell(dtValue, styleId);
            if(columnTypeData.Value.Type == ReportColumnType.Numeric && int.TryParse(value, out int intValue))
                return new Cell(intValue, styleId);
            if(columnTypeData.Value.Type == ReportColumnType.Numeric && double.TryParse(value, out double dblValue))
                return new Cell(dblValue, styleId);
        }

        return new Cell(value, styleId);
    }

    private static (StyleId? altDateTimeStyleId, StyleId? dateTimeFormatStyleId) GetDateTimeStyles(Spreadsheet spreadsheet, StyleId altStyleId, (string date, string time)? dateTimeFormat)
    {
        if (!dateTimeFormat.HasValue)
            return (altStyleId, null!);

        // The " a" marker becomes Excel's AM/PM token; date "dd/mm/yyyy" and time "h:mm a" yield
        // "dd/mm/yyyy, h:mm AM/PM".
        string time = dateTimeFormat.Value.time.Replace(" a", " AM/PM");
        string dateTimeFormatString = dateTimeFormat.Value.date + ", " + time;
        // Two styles share the format: one with the alternate fill for even rows, one without.
        StyleId altDateTimeStyleId = spreadsheet.AddStyle(new Style{ Format = NumberFormat.Custom(dateTimeFormatString), Fill = new Fill { Color = AltColor } });
        StyleId dateTimeFormatStyleId = spreadsheet.AddStyle(new Style{ Format = NumberFormat.Custom(dateTimeFormatString)});

        return (altDateTimeStyleId, dateTimeFormatStyleId);
    }
}
