/*
 * Serializes one row of string cells as a comma-separated line onto a TextWriter, escaping each
 * cell through EscapeAndSanitizeAsync. Rows are written with the line break before them rather
 * than after, so the header row must be written first and the output ends without a trailing
 * newline.
 */
namespace Dratavo.Connect.Common;

public class CSVStreamBuilder
{
    public static async ValueTask WriteLineAsync(TextWriter writer, IReadOnlyList<string> cells, bool isHeader)
    {
        // The header row starts with a byte order mark, U+FEFF, and is flushed at once; every
        // later row begins with '\n' instead.
        if (isHeader)
        {
            await writer.WriteAsync('\uFEFF');
            await writer.FlushAsync();
        }
        else
        {
            await writer.WriteAsync('\n');
        }

        for (var i = 0; i < cells.Count; i++)
        {
            await EscapeAndSanitizeAsync(cells[i], writer);
            // No comma follows the last cell, and an empty list writes only the BOM or the
            // newline.
            if (i < cells.Count - 1)
            {
                await writer.WriteAsync(',');
            }
        }
    }

    private static async ValueTask EscapeAndSanitizeAsync(string value, TextWriter writer)
    {
        // A null cell produces an empty field, the same output as an empty string.
        if (value == null)
        {
            await writer.WriteAsync(string.Empty);
            return;
        }
        
        var needsQuotes = false;
        
        // Check if the value contains separators, double quotes or line breaks
        foreach (var c in value)
        {
            if (c == ',' || c == '"' || c == '\n' || c == '\t' || c == '\r')
            {
                needsQuotes = true;
                break;
            }
        }
        
        // Only '+', '-', '=', '@', tab and carriage return get the leading space; it goes inside the
        // quotes when the cell is quoted.
        var needsPrefix = value.StartsWith('+') || value.StartsWith('-') || value.StartsWith('=') ||
                          value.StartsWith('@') || value.StartsWith('\t') || value.StartsWith('\r');

        if (needsQuotes)
        {
            await writer.WriteAsync('"');
            // Example: =a"b contains a quote and starts with '=', so it is written as " =a""b".
            if (needsPrefix)
            {
                await writer.WriteAsync(' ');
            }
            foreach (var c in value)
            {
                if (c == '"')
                {
                    await writer.WriteAsync("\"\"");
                }
                else
                {
                    await writer.WriteAsync(c);
                }
            }
            await writer.WriteAsync('"');
        }
        else
        {
            if (needsPrefix)
            {
                await writer.WriteAsync(' ');
            }
            await writer.WriteAsync(value);
        }
    }
}
