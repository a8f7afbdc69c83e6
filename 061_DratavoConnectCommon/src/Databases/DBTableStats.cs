/*
 * Holds a table's row count and data size in kilobytes as public fields.
 */
namespace Dratavo.Connect.Common.Databases;

public class DBTableStats
{
    public int rows;
    public int datatSizeKb;

}
