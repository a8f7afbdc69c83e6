/*
 * Builds a DataTable from entities for the subclasses. InsertData first adds one column for each
 * TableColumnsMap entry, then adds one row per item from the subclass's BuildRow, then accepts the
 * changes. The table passed in must not already contain columns with these names, or adding them
 * throws.
 */
using System.Collections.Generic;
using System.Data;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

public abstract class TableDescriptorBase<T>
{
    /// <summary>
    /// Upper bound on string column length, used by subclasses to truncate values such as Name.
    /// </summary>
    public const int MaxStringColumnLength = 450; 

    public abstract string TableName { get; }
    public abstract string UpdateQuery { get; }
    public abstract string UpdateCountersQuery { get; }
    public abstract string ResetOnStartupQuery { get; }

    protected abstract Dictionary<string, System.Type> TableColumnsMap { get; }

    protected abstract DataRow BuildRow(DataTable table, T item);

    public void InsertData(DataTable table, IEnumerable<T> items)
    {
        foreach (var column in BuildActivityTableColumns())
        {
            table.Columns.Add(column);
        }

        foreach (var item in items)
        {
            var row = BuildRow(table, item);
            table.Rows.Add(row);
        }

        // Marks every added row as Unchanged rather than Added.
        table.AcceptChanges();
    }

    private DataColumn[] BuildActivityTableColumns()
    {
        var result = new List<DataColumn>();

        foreach (var item in TableColumnsMap)
        {
            var column = new DataColumn();
            column.DataType = item.Value;
            column.ColumnName = item.Key;

            result.Add(column);
        }

        return result.ToArray();
    }
}
