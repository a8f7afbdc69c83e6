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
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace SqExpress
{
    public static partial class SqQueryBuilder
    {
        public static ExprValue Null { get; } = new ExprLiteral(null);

        public static ExprValue UnsafeValue(string sql) => new ExprUnsafeValue(sql);

        public static ExprValue GetUtcDate() => new ExprUnsafeValue("GETUTCDATE()");

        public static SelectBuilder Select(params IExprSelecting[] columns) => new SelectBuilder(columns);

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
    /// <summary>A SELECT being built once its FROM is given: joins, WHERE and the rest may follow.</summary>
    public interface IQuerySpecificationBuilderJoin : IQuerySpecificationBuilderFiltered
    {
        IQuerySpecificationBuilderJoin InnerJoin(Syntax.Select.IExprTableSource source, ExprBoolean on);

        IQuerySpecificationBuilderJoin LeftJoin(Syntax.Select.IExprTableSource source, ExprBoolean on);

        IQuerySpecificationBuilderFiltered Where(ExprBoolean filter);
    }

    /// <summary>A SELECT being built after its WHERE: GROUP BY, ORDER BY, set operators or Done.</summary>
    public interface IQuerySpecificationBuilderFiltered : IExprSubQuery
    {
        SelectBuilder GroupBy(params ExprColumn[] columns);

        ExprQuerySpecification Done();

        Syntax.Select.ExprQueryExpression UnionAll(IExprSubQuery other);

        Syntax.Select.ExprDerivedTableQuery As(ExprTableAlias alias);

        Syntax.Select.ExprQueryExpression Except(IExprSubQuery other);

        Syntax.Select.ExprSelect OrderBy(params Syntax.Select.ExprOrderByItem[] items);

        Syntax.Select.ExprSelect OrderBy(IEnumerable<Syntax.Select.ExprOrderByItem> items);
    }

    public sealed class SelectBuilder : Syntax.Select.ExprSubQueryBase, IQuerySpecificationBuilderJoin
    {
        private readonly IReadOnlyList<IExprSelecting> columns;
        private readonly List<(Syntax.Select.IExprTableSource Source, ExprBoolean On, string Kind)> joins = new();
        private Syntax.Select.IExprTableSource from;
        private ExprBoolean where;
        private IReadOnlyList<ExprColumn> groupBy;

        internal int? Top { get; set; }

        internal bool IsDistinct { get; set; }

        internal SelectBuilder(IReadOnlyList<IExprSelecting> columns)
        {
            this.columns = columns;
        }

        public SelectBuilder From(Syntax.Select.IExprTableSource table)
        {
            from = table;
            return this;
        }

        public SelectBuilder InnerJoin(Syntax.Select.IExprTableSource source, ExprBoolean on)
        {
            joins.Add((source, on, " JOIN "));
            return this;
        }

        public SelectBuilder LeftJoin(Syntax.Select.IExprTableSource source, ExprBoolean on)
        {
            joins.Add((source, on, " LEFT JOIN "));
            return this;
        }

        IQuerySpecificationBuilderJoin IQuerySpecificationBuilderJoin.InnerJoin(Syntax.Select.IExprTableSource source, ExprBoolean on) => InnerJoin(source, on);

        IQuerySpecificationBuilderJoin IQuerySpecificationBuilderJoin.LeftJoin(Syntax.Select.IExprTableSource source, ExprBoolean on) => LeftJoin(source, on);

        public SelectBuilder Where(ExprBoolean filter)
        {
            where = filter;
            return this;
        }

        IQuerySpecificationBuilderFiltered IQuerySpecificationBuilderJoin.Where(ExprBoolean filter) => Where(filter);

        public SelectBuilder GroupBy(params ExprColumn[] columns)
        {
            groupBy = columns;
            return this;
        }

        public ExprQuerySpecification Done() => new ExprQuerySpecification(columns, from, where) { Top = Top, IsDistinct = IsDistinct, Joins = joins.ToList(), GroupBy = groupBy };

        

        internal override void Write(SqlWriter writer) => Done().Write(writer);
    }

    public sealed class ExprQuerySpecification : Syntax.Select.ExprSubQueryBase
    {
        /// <summary>A copy with other columns, joins or grouping (the With... extensions).</summary>
        internal ExprQuerySpecification With(IReadOnlyList<IExprSelecting> columns = null, IReadOnlyList<(Syntax.Select.IExprTableSource Source, ExprBoolean On, string Kind)> joins = null, IReadOnlyList<ExprColumn> groupBy = null)
            => new ExprQuerySpecification(columns ?? Columns, From, Where) { Top = Top, IsDistinct = IsDistinct, Joins = joins ?? Joins, GroupBy = groupBy ?? GroupBy };

        internal ExprQuerySpecification(IReadOnlyList<IExprSelecting> columns, Syntax.Select.IExprTableSource from, ExprBoolean where)
        {
            Columns = columns;
            From = from;
            Where = where;
        }

        public IReadOnlyList<IExprSelecting> Columns { get; }

        public Syntax.Select.IExprTableSource From { get; }

        public ExprBoolean Where { get; }

        internal int? Top { get; set; }

        internal bool IsDistinct { get; set; }

        internal IReadOnlyList<(Syntax.Select.IExprTableSource Source, ExprBoolean On, string Kind)> Joins { get; set; } = [];

        internal IReadOnlyList<ExprColumn> GroupBy { get; set; }

        internal override void Write(SqlWriter writer)
        {
            // The FROM and JOIN sources take their aliases before the columns name them.
            if (From != null)
            {
                From.Register(writer);
            }
            foreach (var join in Joins)
            {
                join.Source.Register(writer);
            }
            writer.Append("SELECT ").Append(IsDistinct ? "DISTINCT " : "").Append(Top.HasValue ? $"TOP({Top}) " : "");
            for (var i = 0; i < Columns.Count; i++)
            {
                if (i > 0)
                {
                    writer.Append(",");
                }
                ((Expr)Columns[i]).Write(writer);
            }
            if (From != null)
            {
                writer.Append(" FROM ");
                From.WriteSource(writer);
            }
            foreach (var join in Joins)
            {
                writer.Append(join.Kind);
                join.Source.WriteSource(writer);
                writer.Append(" ON ");
                join.On.Write(writer);
            }
            if (Where != null)
            {
                writer.Append(" WHERE ");
                Where.Write(writer);
            }
            if (GroupBy is { Count: > 0 })
            {
                writer.Append(" GROUP BY ");
                for (var i = 0; i < GroupBy.Count; i++)
                {
                    writer.Append(i > 0 ? "," : "");
                    GroupBy[i].Write(writer);
                }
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
