namespace Dratavo.Connect.Common;

/// <summary>
/// String shortening used when a value must fit a column of limited length.
/// </summary>
public static class StringTruncateExtensions
{
    private const string Ellipsis = "...";

    /// <summary>
    /// Returns the value unchanged when it has at most maxLength characters; otherwise its start
    /// followed by "...", maxLength characters in all. Null stays null.
    /// </summary>
    public static string TruncateWithEllipsis(this string value, int maxLength)
    {
        if (value == null || value.Length <= maxLength)
        {
            return value;
        }

        return maxLength <= Ellipsis.Length
            ? value.Substring(0, maxLength)
            : value.Substring(0, maxLength - Ellipsis.Length) + Ellipsis;
    }
}
