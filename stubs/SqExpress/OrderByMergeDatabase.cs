// Stands in for SqExpress (not served): ORDER BY items, SELECT TOP, MERGE of data rows (upsert), and
// (ISqDatabase / SqDatabase are in Database.cs).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using SqExpress.QueryBuilders.Merge;
using SqExpress.QueryBuilders.RecordSetter;
using SqExpress.QueryBuilders.Select;
using SqExpress.SqlExport;
using SqExpress.Syntax;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace SqExpress
{
    public static partial class SqQueryBuilder
    {
        public static ExprOrderBy Asc(ExprValue value) => new ExprOrderBy(value, false);

        public static ExprOrderBy Desc(ExprValue value) => new ExprOrderBy(value, true);

        public static SelectBuilder SelectTop(int top, params IExprSelecting[] columns) => new SelectBuilder(columns) { Top = top };

        public static MergeDataBuilder<TTable, TItem> MergeDataInto<TTable, TItem>(TTable table, IEnumerable<TItem> data) where TTable : TableBase
            => new MergeDataBuilder<TTable, TItem>(table, data);
    }
}

namespace SqExpress.Syntax.Select
{
    /// <summary>ORDER BY of one value, ascending or descending.</summary>
    public sealed class ExprOrderBy : Expr
    {
        public ExprOrderBy(ExprValue value, bool descendant)
        {
            Value = value;
            Descendant = descendant;
        }

        public ExprValue Value { get; }

        public bool Descendant { get; }

        internal override void Write(SqlWriter writer)
        {
            Value.Write(writer);
            writer.Append(Descendant ? " DESC" : " ASC");
        }

        public static implicit operator ExprOrderByItem(ExprOrderBy orderBy) => new ExprOrderByItem(orderBy.Value, orderBy.Descendant);
    }
}

namespace SqExpress.QueryBuilders.Merge
{
    /// <summary>
    /// MERGE of data rows into a table: rows match the target on the key columns (MapDataKeys); a
    /// matched row is updated with the AlsoSet values, an unmatched one inserted with its keys and
    /// the AlsoInsert values.
    /// </summary>
    public sealed class MergeDataBuilder<TTable, TItem> where TTable : TableBase
    {
        private readonly TTable table;
        private readonly IReadOnlyList<TItem> data;
        private Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> keyMapping;
        private Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> dataMapping;
        private Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> updateMapping;
        private Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> insertMapping;
        private bool update;
        private bool insert;

        internal MergeDataBuilder(TTable table, IEnumerable<TItem> data)
        {
            this.table = table;
            this.data = data.ToList();
        }

        public MergeDataBuilder<TTable, TItem> MapDataKeys(Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> keys)
        {
            keyMapping = keys;
            return this;
        }

        /// <summary>The columns each row sets from its item: updated when matched, inserted when not.</summary>
        public MergeDataBuilder<TTable, TItem> MapData(Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> values)
        {
            dataMapping = values;
            return this;
        }

        public MergeDataBuilder<TTable, TItem> WhenMatchedThenUpdate()
        {
            update = true;
            return this;
        }

        public MergeDataBuilder<TTable, TItem> AlsoSet(Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> values)
        {
            updateMapping = values;
            return this;
        }

        public MergeDataBuilder<TTable, TItem> WhenNotMatchedByTargetThenInsert()
        {
            insert = true;
            return this;
        }

        public MergeDataBuilder<TTable, TItem> AlsoInsert(Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> values)
        {
            insertMapping = values;
            return this;
        }

        public Expr Done()
        {
            if (data.Count == 0 || keyMapping == null)
            {
                throw new InvalidOperationException("A merge needs data rows and MapDataKeys.");
            }
            var rows = data.Select(item =>
            {
                var setter = new DataMapSetter<TTable, TItem>(table, item);
                keyMapping(setter);
                var keyCount = setter.Values.Count;
                dataMapping?.Invoke(setter);
                return (KeyCount: keyCount, setter.Values);
            }).ToList();
            var keyColumns = rows[0].Values.Take(rows[0].KeyCount).Select(v => v.Column).ToList();
            return new ExprMergeData(table, keyColumns, rows[0].Values.Skip(rows[0].KeyCount).Select(v => v.Column).ToList(),
                rows.Select(r => (IReadOnlyList<object>)r.Values.Select(v => v.Value).ToList()).ToList(),
                update ? Values(updateMapping) : null,
                insert ? Values(insertMapping) : null);
        }

        private List<(TableColumn Column, object Value)> Values(Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> mapping)
        {
            var setter = new DataMapSetter<TTable, TItem>(table, default);
            mapping?.Invoke(setter);
            return setter.Values;
        }
    }

    internal sealed class ExprMergeData(TableBase table, IReadOnlyList<TableColumn> keys, IReadOnlyList<TableColumn> dataColumns, IReadOnlyList<IReadOnlyList<object>> rows,
        List<(TableColumn Column, object Value)> updateValues, List<(TableColumn Column, object Value)> insertValues) : Expr, IExprExec
    {
        internal override void Write(SqlWriter writer)
        {
            var target = writer.AliasOf(table) ?? writer.NewAlias();
            var source = writer.NewAlias();
            writer.Append("MERGE ").TableName(table).Append(" ").Name(target).Append(" USING (VALUES ");
            for (var r = 0; r < rows.Count; r++)
            {
                writer.Append(r > 0 ? ",(" : "(");
                for (var c = 0; c < rows[r].Count; c++)
                {
                    if (c > 0)
                    {
                        writer.Append(",");
                    }
                    writer.Literal(rows[r][c]);
                }
                writer.Append(")");
            }
            writer.Append(") ").Name(source).Append("(");
            WriteNames(writer, keys.Concat(dataColumns).Select(k => k.ColumnName.Name));
            writer.Append(") ON ");
            for (var k = 0; k < keys.Count; k++)
            {
                writer.Append(k > 0 ? " AND " : "").Name(target).Append(".").Name(keys[k].ColumnName.Name)
                    .Append("=").Name(source).Append(".").Name(keys[k].ColumnName.Name);
            }
            if (updateValues != null && updateValues.Count + dataColumns.Count > 0)
            {
                writer.Append(" WHEN MATCHED THEN UPDATE SET ");
                for (var i = 0; i < dataColumns.Count; i++)
                {
                    writer.Append(i > 0 ? "," : "").Name(target).Append(".").Name(dataColumns[i].ColumnName.Name)
                        .Append("=").Name(source).Append(".").Name(dataColumns[i].ColumnName.Name);
                }
                for (var i = 0; i < updateValues.Count; i++)
                {
                    writer.Append(i + dataColumns.Count > 0 ? "," : "").Name(target).Append(".").Name(updateValues[i].Column.ColumnName.Name).Append("=");
                    writer.Literal(updateValues[i].Value);
                }
            }
            if (insertValues != null)
            {
                writer.Append(" WHEN NOT MATCHED BY TARGET THEN INSERT(");
                WriteNames(writer, keys.Concat(dataColumns).Select(k => k.ColumnName.Name).Concat(insertValues.Select(v => v.Column.ColumnName.Name)));
                writer.Append(") VALUES(");
                var sourceColumns = keys.Concat(dataColumns).ToList();
                for (var k = 0; k < sourceColumns.Count; k++)
                {
                    writer.Append(k > 0 ? "," : "").Name(source).Append(".").Name(sourceColumns[k].ColumnName.Name);
                }
                foreach (var value in insertValues)
                {
                    writer.Append(",");
                    writer.Literal(value.Value);
                }
                writer.Append(")");
            }
            // T-SQL requires MERGE to end with a semicolon.
            writer.Append(";");
        }

        private static void WriteNames(SqlWriter writer, IEnumerable<string> names)
        {
            var first = true;
            foreach (var name in names)
            {
                writer.Append(first ? "" : ",").Name(name);
                first = false;
            }
        }
    }
}
