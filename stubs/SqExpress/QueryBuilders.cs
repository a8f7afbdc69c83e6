// Stands in for SqExpress (not served): SqQueryBuilder with SELECT ... FROM ... WHERE, and INSERT / UPDATE of mapped data rows.
using System;
using System.Collections.Generic;
using System.Linq;
using SqExpress.QueryBuilders;
using SqExpress.QueryBuilders.RecordSetter;
using SqExpress.QueryBuilders.Select;
using SqExpress.Syntax;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace SqExpress
{
    public static partial class SqQueryBuilder
    {
        public static ExprValue Null { get; } = new ExprLiteral(null);

        public static ExprValue UnsafeValue(string sql) => new ExprUnsafeValue(sql);

        public static ExprValue GetUtcDate() => new ExprUnsafeValue("GETUTCDATE()");

        public static SelectBuilder Select(params ExprColumn[] columns) => new SelectBuilder(columns);

        public static DataBuilder<TTable, TItem> InsertDataInto<TTable, TItem>(TTable table, IEnumerable<TItem> data) where TTable : TableBase
            => new DataBuilder<TTable, TItem>(table, data, isUpdate: false);

        public static DataBuilder<TTable, TItem> UpdateData<TTable, TItem>(TTable table, IEnumerable<TItem> data) where TTable : TableBase
            => new DataBuilder<TTable, TItem>(table, data, isUpdate: true);
    }

    /// <summary>Reads model objects of TItem from rows of TTable.</summary>
    public interface ISqModelReader<out TItem, in TTable>
    {
        IReadOnlyList<ExprColumn> GetColumns(TTable table);

        TItem Read(ISqDataRecordReader record, TTable table);

        TItem ReadOrdinal(ISqDataRecordReader record, TTable table, int offset);
    }

    /// <summary>Maps model objects of TItem to the columns of TTable.</summary>
    public interface ISqModelUpdater<TItem, TTable>
    {
        IRecordSetterNext GetMapping(IDataMapSetter<TTable, TItem> dataMapSetter);
    }

    public interface ISqModelUpdaterKey<TItem, TTable> : ISqModelUpdater<TItem, TTable>
    {
        IRecordSetterNext GetUpdateKeyMapping(IDataMapSetter<TTable, TItem> dataMapSetter);

        IRecordSetterNext GetUpdateMapping(IDataMapSetter<TTable, TItem> dataMapSetter);
    }
}

namespace SqExpress.QueryBuilders.RecordSetter
{
    public interface IRecordSetterNext
    {
        IRecordSetterNext Set<T>(TableColumn<T> column, T value);
    }

    /// <summary>Target is the table, Source the data row being mapped.</summary>
    public interface IDataMapSetter<out TTable, out TItem>
    {
        TTable Target { get; }

        TItem Source { get; }

        IRecordSetterNext Set<T>(TableColumn<T> column, T value);
    }

    internal sealed class DataMapSetter<TTable, TItem>(TTable target, TItem source) : IDataMapSetter<TTable, TItem>, IRecordSetterNext
    {
        public TTable Target { get; } = target;

        public TItem Source { get; } = source;

        public List<(TableColumn Column, object Value)> Values { get; } = new List<(TableColumn, object)>();

        public IRecordSetterNext Set<T>(TableColumn<T> column, T value)
        {
            Values.Add((column, value));
            return this;
        }
    }
}

namespace SqExpress.QueryBuilders.Select
{
    public sealed class SelectBuilder
    {
        private readonly IReadOnlyList<ExprColumn> columns;
        private TableBase from;
        private ExprBoolean where;

        internal int? Top { get; set; }

        internal SelectBuilder(IReadOnlyList<ExprColumn> columns)
        {
            this.columns = columns;
        }

        public SelectBuilder From(TableBase table)
        {
            from = table;
            return this;
        }

        public SelectBuilder Where(ExprBoolean filter)
        {
            where = filter;
            return this;
        }

        public ExprQuerySpecification Done() => new ExprQuerySpecification(columns, from, where) { Top = Top };
    }

    public sealed class ExprQuerySpecification : Expr, IExprQuery
    {
        internal ExprQuerySpecification(IReadOnlyList<ExprColumn> columns, TableBase from, ExprBoolean where)
        {
            Columns = columns;
            From = from;
            Where = where;
        }

        public IReadOnlyList<ExprColumn> Columns { get; }

        public TableBase From { get; }

        public ExprBoolean Where { get; }

        internal int? Top { get; set; }

        internal override void Write(SqlWriter writer)
        {
            if (From != null)
            {
                // The FROM table takes the first alias, before the columns name it.
                writer.AliasOf(From);
            }
            writer.Append(Top.HasValue ? $"SELECT TOP({Top}) " : "SELECT ");
            for (var i = 0; i < Columns.Count; i++)
            {
                if (i > 0)
                {
                    writer.Append(",");
                }
                Columns[i].Write(writer);
            }
            if (From != null)
            {
                writer.Append(" FROM ").Table(From);
            }
            if (Where != null)
            {
                writer.Append(" WHERE ");
                Where.Write(writer);
            }
        }
    }
}

namespace SqExpress.QueryBuilders
{
    /// <summary>INSERT or UPDATE of a list of data rows; MapDataKeys names the key columns an update matches on.</summary>
    public sealed class DataBuilder<TTable, TItem> where TTable : TableBase
    {
        private readonly TTable table;
        private readonly IReadOnlyList<TItem> data;
        private readonly bool isUpdate;
        private Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> keyMapping;
        private Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> mapping;

        internal DataBuilder(TTable table, IEnumerable<TItem> data, bool isUpdate)
        {
            this.table = table;
            this.data = data.ToList();
            this.isUpdate = isUpdate;
        }

        public DataBuilder<TTable, TItem> MapDataKeys(Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> keys)
        {
            keyMapping = keys;
            return this;
        }

        public DataBuilder<TTable, TItem> MapData(Func<IDataMapSetter<TTable, TItem>, IRecordSetterNext> values)
        {
            mapping = values;
            return this;
        }

        public Expr Done()
        {
            if (data.Count == 0)
            {
                throw new InvalidOperationException("The data list is empty.");
            }
            if (mapping == null || (isUpdate && keyMapping == null))
            {
                throw new InvalidOperationException(isUpdate ? "An update needs MapDataKeys and MapData." : "An insert needs MapData.");
            }
            var rows = data.Select(item =>
            {
                var setter = new DataMapSetter<TTable, TItem>(table, item);
                var keyCount = 0;
                if (isUpdate)
                {
                    keyMapping(setter);
                    keyCount = setter.Values.Count;
                }
                mapping(setter);
                return (KeyCount: keyCount, setter.Values);
            }).ToList();
            var keyColumns = rows[0].Values.Take(rows[0].KeyCount).Select(v => v.Column).ToList();
            var columns = rows[0].Values.Skip(rows[0].KeyCount).Select(v => v.Column).ToList();
            var values = rows.Select(r => (IReadOnlyList<object>)r.Values.Select(v => v.Value).ToList()).ToList();
            return isUpdate
                ? new ExprUpdateData(table, keyColumns, columns, values)
                : new ExprInsertData(table, columns, values);
        }
    }

    internal sealed class ExprInsertData(TableBase table, IReadOnlyList<TableColumn> columns, IReadOnlyList<IReadOnlyList<object>> rows) : Expr, IExprExec
    {
        internal override void Write(SqlWriter writer)
        {
            writer.Append("INSERT INTO ").TableName(table);
            WriteColumnList(writer, columns);
            writer.Append(" VALUES ");
            WriteRows(writer, rows);
        }

        internal static void WriteColumnList(SqlWriter writer, IReadOnlyList<TableColumn> columns)
        {
            writer.Append("(");
            for (var i = 0; i < columns.Count; i++)
            {
                writer.Append(i > 0 ? "," : "").Name(columns[i].ColumnName.Name);
            }
            writer.Append(")");
        }

        internal static void WriteRows(SqlWriter writer, IReadOnlyList<IReadOnlyList<object>> rows)
        {
            for (var r = 0; r < rows.Count; r++)
            {
                writer.Append(r > 0 ? ",(" : "(");
                for (var i = 0; i < rows[r].Count; i++)
                {
                    writer.Append(i > 0 ? "," : "").Literal(rows[r][i]);
                }
                writer.Append(")");
            }
        }
    }

    /// <summary>UPDATE t SET ... FROM t JOIN (VALUES ...) src(keys, columns) ON t.key = src.key.</summary>
    internal sealed class ExprUpdateData(TableBase table, IReadOnlyList<TableColumn> keys, IReadOnlyList<TableColumn> columns, IReadOnlyList<IReadOnlyList<object>> rows) : Expr, IExprExec
    {
        internal override void Write(SqlWriter writer)
        {
            writer.AliasOf(table);
            var source = writer.NewAlias();
            writer.Append("UPDATE ").TableReference(table).Append(" SET ");
            for (var i = 0; i < columns.Count; i++)
            {
                writer.Append(i > 0 ? "," : "").Column(columns[i]).Append("=").Name(source).Append(".").Name(columns[i].ColumnName.Name);
            }
            writer.Append(" FROM ").Table(table).Append(" JOIN (VALUES ");
            ExprInsertData.WriteRows(writer, rows);
            writer.Append(")").Name(source);
            ExprInsertData.WriteColumnList(writer, keys.Concat(columns).ToList());
            writer.Append(" ON ");
            for (var i = 0; i < keys.Count; i++)
            {
                writer.Append(i > 0 ? " AND " : "").Column(keys[i]).Append("=").Name(source).Append(".").Name(keys[i].ColumnName.Name);
            }
        }
    }
}
