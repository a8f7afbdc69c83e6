/*
 * Pairs a property identifier with the title of its export column.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures
{
    public interface IColumnExportConfig
    {
        string PropertyId { get; }
        string ColumnTitle { get; }
    }
}
