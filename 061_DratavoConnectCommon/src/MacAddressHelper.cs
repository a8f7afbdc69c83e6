namespace Dratavo.Connect.Common;

/// <summary>
/// Contains methods for formatting a MAC address in various string representations.
/// </summary>
public class MacAddressHelper
{
    public const int FormatsCount = 5;

    /// <summary>
    /// Gets all formats of given mac address.
    /// </summary>
    /// <param name="inputMac">The mac address to be formatted.</param>
    /// <returns>MAC address in mac address formats.</returns>
    public static string[] GetAllFormats(string inputMac)
    {
        // Null or whitespace input is returned unchanged, so the grouping calls below throw on
        // null.
        string standardizedInputMac = Standardize(inputMac);

        // The order matters to callers that index into it; the count must match FormatsCount. For
        // example, 00:1A:2B:3C:4D:5E gives 001A2B3C4D5E, 00-1A-..., 00:1A:..., 001A.2B3C.4D5E and
        // 001A2B 3C4D5E.
        return
        [
            standardizedInputMac,
            string.Join("-", SplitIntoGroups(standardizedInputMac, 2)),
            string.Join(":", SplitIntoGroups(standardizedInputMac, 2)),
            string.Join(".", SplitIntoGroups(standardizedInputMac, 4)),
            string.Join(" ", SplitIntoGroups(standardizedInputMac, 6))
        ];
    }

    /// <summary>
    /// Standardizes the MAC address into a format where there is no divider between bytes.
    /// </summary>
    /// <param name="inputMac">The input MAC address.</param>
    /// <returns>The standardized MAC address.</returns>
    public static string Standardize(string inputMac)
    {
        if (string.IsNullOrWhiteSpace(inputMac))
        {
            return inputMac;
        }

        string validHexCharacters = "0123456789ABCDEFabcdef";
        return new string(inputMac.Where(c => validHexCharacters.Contains(c)).ToArray()).ToUpper();
    }

    private static IEnumerable<string> SplitIntoGroups(string str, int groupSize)
    {
        // Leftover characters that do not fill a whole group are dropped. For example, 13 hex
        // digits with groups of 4 give three groups.
        return Enumerable.Range(0, str.Length / groupSize).Select(i => str.Substring(i * groupSize, groupSize));
    }
}
