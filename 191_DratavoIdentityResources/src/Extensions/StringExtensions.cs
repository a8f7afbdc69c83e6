namespace Dratavo.Identity.Resources.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// True when the value is null or empty: every caller uses it to detect a missing value
    /// (for example "client_id is missing" when ClientId.IsExists()).
    /// </summary>
    public static bool IsExists(this string value)
    {
        return string.IsNullOrEmpty(value);
    }
}
