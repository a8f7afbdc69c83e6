namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Document Type
/// </summary>
public enum DocType
{
    /// <summary>
    /// Values are explicit, so reordering members keeps the numbers clients already send.
    /// </summary>
    CSV = 0,

    PDF = 1,

    CSVZipped = 2,

    Excel = 3
}
