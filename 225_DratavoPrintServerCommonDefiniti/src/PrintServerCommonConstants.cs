namespace Dratavo.PrintServer.Common.Definitions;

/// <summary>
/// Common constant members shared by the PrintServer components.
/// </summary>
public static class PrintServerCommonConstants
{
    /// <summary>
    /// Represents an array of expected headers for printer import operations.
    /// </summary>
    public static readonly string[] PrinterImportHeaders = ["serialNumber", "address", "port", "useTls", "manufacturer", "model", "printLanguage"];
}
