/*
 * Pairs a property id with the title of its export column.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public interface IColumnExportConfig
    {
        public string PropertyId { get; }

        public string ColumnTitle { get; }
    }
}
