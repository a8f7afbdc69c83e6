/*
 * Maps free-text printer language strings onto a small enum and falls back to Unknown for anything
 * it cannot place.
 */
namespace Dratavo.PrintServer.Common.Definitions;

public enum PrinterLanguage
{
    Unknown,
    Zpl
}

public static class PrinterLanguageExtensions
{
    /// <summary>
    /// Traced: null or "" gives Unknown, and "EPL" or "Epl_Zpl" gives Zpl by the explicit checks.
    /// "zpl" parses to Zpl. A numeric string such as "7" parses but is not a defined member, so it
    /// gives Unknown.
    /// </summary>
    public static PrinterLanguage CreateSafely(string rawString)
    {
        if (string.IsNullOrEmpty(rawString))
        {
            return PrinterLanguage.Unknown;
        }

        if (string.Equals(rawString, "epl_zpl", StringComparison.OrdinalIgnoreCase))
        {
            return PrinterLanguage.Zpl;
        }

        if (string.Equals(rawString, "epl", StringComparison.OrdinalIgnoreCase))
        {
            return PrinterLanguage.Zpl;
        }

        // Matched ignoring case; values outside the defined members become Unknown.
        return Enum.TryParse<PrinterLanguage>(rawString, true, out var parsedLanguage)
            && Enum.IsDefined(typeof(PrinterLanguage), parsedLanguage)
            ? parsedLanguage
            : PrinterLanguage.Unknown;
    }
}
