/*
 * Export document formats, where CSV is zero and so the default.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities;

public enum DocType
{
    CSV = 0,
    PDF = 1,
    CSVZipped = 2,
    Excel = 3
}
