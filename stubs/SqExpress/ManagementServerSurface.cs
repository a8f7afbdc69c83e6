// Stands in for SqExpress (not served): the members the Management Server's method bodies call
// beyond the basic surface: typed literals and predicates (=, !=, LIKE, NOT), IN lists, bitwise and
// date values, ORDER BY helpers, query modifiers (With..., AddOrderBy, AddOffsetFetch), data pages,
// INSERT ... SELECT, MERGE, VALUES tables, DELETE with joins, window functions, temporary table
// scripts, record getters and syntax-tree walking (Descendants, Modify, FirstOrDefault).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SqExpress.QueryBuilders.Select;
using SqExpress.SqlExport;
using SqExpress.Syntax;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Functions;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Type;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace SqExpress.Syntax.Value
{
    public sealed class ExprStringLiteral(string value) : ExprLiteral(value)
    {
        public new string Value { get; } = value;
    }

    public sealed class ExprInt32Literal(int? value) : ExprLiteral(value)
    {
        public new int? Value { get; } = value;
    }

    public abstract partial class ExprValue
    {
        public static implicit operator ExprValue(decimal value) => new ExprLiteral(value);

        public static implicit operator ExprValue(DateTime value) => new ExprLiteral(value);

        public static implicit operator ExprValue(DateTimeOffset value) => new ExprLiteral(value);

        public static implicit operator ExprValue(DateTimeOffset? value) => new ExprLiteral(value);

        /// <summary>Bitwise AND of two integer values.</summary>
        public static ExprValue operator &(ExprValue left, ExprValue right) => new ExprArithmetic(left, "&", right);

        public ExprBoolean In<T>(IEnumerable<T> values) => new ExprInValues(this, values.Select(v => ExprLiteral.Of(v)).ToList());

        public ExprBoolean IsNull() => SqQueryBuilder.IsNull(this);

        public ExprBoolean IsNotNull() => SqQueryBuilder.IsNotNull(this);

        public ExprAliasedSelecting As(ExprColumnName column) => new ExprAliasedSelecting(this, column.Name);

        public ExprOrderByItem Asc() => new ExprOrderByItem(this, false);

        public ExprOrderByItem Desc() => new ExprOrderByItem(this, true);
    }
}

namespace SqExpress.Syntax.Boolean
{
    public sealed class ExprBooleanNot(ExprBoolean expr) : ExprBoolean
    {
        public ExprBoolean Expr { get; } = expr;

        internal override void Write(SqlWriter writer)
        {
            writer.Append("NOT(");
            Expr.Write(writer);
            writer.Append(")");
        }
    }
}

namespace SqExpress.Syntax.Boolean.Predicate
{
    /// <summary>
    /// left = right. C# needs == and != to return one type, so != gives an ExprBooleanNotEq that is
    /// also an ExprBooleanEq; callers test for ExprBooleanNotEq after ExprBooleanEq.
    /// </summary>
    public class ExprBooleanEq : ExprPredicateLeftRight
    {
        public ExprBooleanEq(ExprValue left, ExprValue right) : base(left, "=", right)
        {
        }

        private protected ExprBooleanEq(ExprValue left, string op, ExprValue right) : base(left, op, right)
        {
        }
    }

    public sealed class ExprBooleanNotEq(ExprValue left, ExprValue right) : ExprBooleanEq(left, "!=", right);

    /// <summary>test LIKE pattern.</summary>
    public sealed class ExprLike(ExprValue test, ExprStringLiteral pattern) : ExprPredicate
    {
        public ExprValue Test { get; } = test;

        public ExprStringLiteral Pattern { get; } = pattern;

        internal override void Write(SqlWriter writer)
        {
            Test.Write(writer);
            writer.Append(" LIKE ");
            Pattern.Write(writer);
        }
    }
}

namespace SqExpress
{
    public static partial class SqQueryBuilder
    {
        public static ExprInt32Literal Literal(int value) => new ExprInt32Literal(value);

        public static ExprStringLiteral Literal(string value) => new ExprStringLiteral(value);

        public static ExprOrderBy Asc(ExprColumnName column) => Asc(new ExprColumn(null, column));

        public static ExprOrderBy Desc(ExprColumnName column) => Desc(new ExprColumn(null, column));

        /// <summary>ORDER BY a result column named in the SELECT list.</summary>
        public static ExprOrderBy Asc(string columnName) => Asc(new ExprColumnName(columnName));

        public static ExprOrderBy Desc(string columnName) => Desc(new ExprColumnName(columnName));

        /// <summary>ISNULL(value, replacement).</summary>
        public static ExprValue IsNull(ExprValue value, ExprValue replacement) => new ExprFunction("ISNULL", false, value, replacement);

        public static QueryBuilders.Select.SelectBuilder Select(IReadOnlyList<IExprSelecting> columns) => new QueryBuilders.Select.SelectBuilder(columns);

        /// <summary>function OVER([PARTITION BY ...] [ORDER BY ...]).</summary>
        public static ExprValue Over(ExprValue function, IReadOnlyList<ExprValue> partitions, IReadOnlyList<ExprOrderByItem> orderBy)
            => new ExprOverFunction(function, new ExprOver(partitions, orderBy, null));

        public static InsertIntoBuilder InsertInto(TableBase table, params TableColumn[] columns) => new InsertIntoBuilder(table, columns);

        public static MergeIntoBuilder MergeInto(TableBase target, IExprTableSource source) => new MergeIntoBuilder(target, source);

        /// <summary>A VALUES table: one row per item, its columns set by the mapping.</summary>
        public static ExprValueTable ValueTable<TItem>(IEnumerable<TItem> items, Func<IValueTableSetter<TItem>, IValueTableSetter<TItem>> mapping)
        {
            var rows = items.Select(item =>
            {
                var setter = new ValueTableSetter<TItem>(item);
                mapping(setter);
                return setter.Values;
            }).ToList();
            if (rows.Count == 0)
            {
                throw new InvalidOperationException("A VALUES table needs at least one row.");
            }
            return new ExprValueTable(rows[0].Select(v => v.Column.ColumnName).ToList(), rows.Select(r => (IReadOnlyList<ExprValue>)r.Select(v => v.Value).ToList()).ToList());
        }

        /// <summary>A system table function used as a table: name(arguments) alias.</summary>
        public static ExprTableFunction TableFunctionSys(string name, params ExprValue[] arguments) => new ExprTableFunction(new ExprFunction(name, false, arguments), null);
    }

    public static partial class SqQueryBuilderExtensions
    {
        public static ExprBoolean In<T>(ExprValue value, IEnumerable<T> values) => value.In(values);

        public static ExprBoolean In(ExprValue value, IExprSubQuery query) => value.In(query);

        /// <summary>The conditions joined by OR; null when there are none.</summary>
        public static ExprBoolean JoinAsOr(this IEnumerable<ExprBoolean> conditions) => conditions.Aggregate((ExprBoolean)null, (acc, c) => acc == null ? c : acc | c);

        public static ExprBoolean JoinAsAnd(this IEnumerable<ExprBoolean> conditions) => conditions.Aggregate((ExprBoolean)null, (acc, c) => acc == null ? c : acc & c);

        /// <summary>The items of both lists, in order.</summary>
        public static IReadOnlyList<IExprSelecting> Combine(this IEnumerable<IExprSelecting> first, IEnumerable<IExprSelecting> second) => first.Concat(second).ToList();

        public static ExprAliasedSelecting As(this IExprSelecting selecting, ExprColumn column) => selecting switch
        {
            ExprValue value => value.As(column),
            ExprAliasedSelecting aliased => aliased.Value.As(column),
            _ => throw new NotSupportedException($"{selecting.GetType()} cannot take an alias."),
        };

        public static string ToSql(this IExpr expr, TSqlExporter exporter) => exporter.ToSql((Expr)expr);

        public static ExprQuerySpecification WithSelectList(this ExprQuerySpecification query, params IExprSelecting[] columns) => query.With(columns: columns);

        public static ExprQuerySpecification WithInnerJoin(this ExprQuerySpecification query, IExprTableSource source, ExprBoolean on)
            => query.With(joins: [.. query.Joins, (source, on, " JOIN ")]);

        public static ExprQuerySpecification WithLeftJoin(this ExprQuerySpecification query, IExprTableSource source, ExprBoolean on)
            => query.With(joins: [.. query.Joins, (source, on, " LEFT JOIN ")]);

        public static ExprQuerySpecification WithGroupBy(this ExprQuerySpecification query, IReadOnlyList<ExprColumn> columns) => query.With(groupBy: columns);

        public static ExprSelect AddOrderBy(this IExprSubQuery query, IEnumerable<ExprOrderByItem> items) => new ExprSelect(query, items.ToList());

        public static ExprSelectOffsetFetch AddOffsetFetch(this ExprSelect select, int offset, int? fetch = null) => new ExprSelectOffsetFetch(select.SelectQuery, select.OrderBy, offset, fetch);

        /// <summary>Runs a query and folds its rows into seed with the aggregator.</summary>
        public static Task<TAgg> Query<TAgg>(this IExprQuery query, ISqDatabase database, TAgg seed, Func<TAgg, ISqDataRecordReader, TAgg> aggregator, CancellationToken cancellationToken = default)
            => database.Query(query, seed, aggregator, cancellationToken);

        /// <summary>Streams the rows of a query.</summary>
        public static IAsyncEnumerable<ISqDataRecordReader> Query(this IExprQuery query, ISqDatabase database, CancellationToken cancellationToken = default)
            => database.Query(query, cancellationToken);

        /// <summary>
        /// One page of a query: the page's rows read by the reader, and the total row count, got
        /// by adding COUNT(1) OVER() to the query's select list.
        /// </summary>
        public static async Task<DataPage<T>> QueryPage<T>(this ExprSelectOffsetFetch query, ISqDatabase database, Func<ISqDataRecordReader, T> reader, CancellationToken cancellationToken = default)
        {
            const string totalColumn = "$total";
            var inner = query.SelectQuery as ExprQuerySpecification
                ?? throw new NotSupportedException("A page is read from a single SELECT.");
            var counted = inner.With(columns: [.. inner.Columns, Over(new ExprFunction("COUNT", false, new ExprUnsafeValue("1")), null, null).As(totalColumn)]);
            var items = new List<T>();
            var total = -1;
            await foreach (var record in database.Query(new ExprSelectOffsetFetch(counted, query.OrderBy.OrderList, query.OrderBy.OffsetFetch.Offset.Value ?? 0, query.OrderBy.OffsetFetch.Fetch?.Value), cancellationToken).ConfigureAwait(false))
            {
                total = Convert.ToInt32(record.GetValue(totalColumn), CultureInfo.InvariantCulture);
                items.Add(reader(record));
            }
            if (total < 0)
            {
                // The page is past the end (or the query has no rows): count the rows on their own.
                total = Convert.ToInt32(await database.QueryScalar(inner.With(columns: [new ExprFunction("COUNT", false, new ExprUnsafeValue("1"))]), cancellationToken).ConfigureAwait(false) ?? 0, CultureInfo.InvariantCulture);
            }
            return new DataPage<T>(items, query.OrderBy.OffsetFetch.Offset.Value ?? 0, total);

            static ExprValue Over(ExprValue function, IReadOnlyList<ExprValue> partitions, IReadOnlyList<ExprOrderByItem> orderBy) => SqQueryBuilder.Over(function, partitions, orderBy);
        }

        public static async Task<object> QueryScalar(this IExprQuery query, ISqDatabase database, CancellationToken cancellationToken = default)
            => await database.QueryScalar(query, cancellationToken).ConfigureAwait(false);

        public static DateTimeOffset GetDateTimeOffset(this ISqDataRecordReader record, string name) => record.GetValue(name) switch
        {
            DateTimeOffset value => value,
            DateTime value => new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc)),
            var value => DateTimeOffset.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
        };

        public static int GetInt32(this ISqDataRecordReader record, string name) => Convert.ToInt32(record.GetValue(name), CultureInfo.InvariantCulture);

        public static int? GetNullableInt32(this ISqDataRecordReader record, string name) => record.IsDBNull(name) ? null : record.GetInt32(name);

        public static string GetString(this ISqDataRecordReader record, string name) => Convert.ToString(record.GetValue(name), CultureInfo.InvariantCulture);

        public static string GetNullableString(this ISqDataRecordReader record, string name) => record.IsDBNull(name) ? null : record.GetString(name);

        public static bool? GetNullableBoolean(this ISqDataRecordReader record, string name) => record.IsDBNull(name) ? null : Convert.ToBoolean(record.GetValue(name), CultureInfo.InvariantCulture);
    }

    /// <summary>One page of rows: the items, the offset of the first, and the total count of the query.</summary>
    public sealed class DataPage<T>(IReadOnlyList<T> items, int offset, int total)
    {
        public IReadOnlyList<T> Items { get; } = items;

        public int Offset { get; } = offset;

        public int Total { get; } = total;
    }

    public interface IValueTableSetter<out TItem>
    {
        TItem Item { get; }

        IValueTableSetter<TItem> Set(CustomColumn column, object value);
    }

    internal sealed class ValueTableSetter<TItem>(TItem item) : IValueTableSetter<TItem>
    {
        public TItem Item { get; } = item;

        public List<(CustomColumn Column, ExprValue Value)> Values { get; } = [];

        public IValueTableSetter<TItem> Set(CustomColumn column, object value)
        {
            Values.Add((column, ExprLiteral.Of(value)));
            return this;
        }
    }

    /// <summary>(VALUES (...),(...)) alias(columns): a table of literal rows.</summary>
    public sealed class ExprValueTable(IReadOnlyList<ExprColumnName> columns, IReadOnlyList<IReadOnlyList<ExprValue>> rows) : Expr, IExprTableSource
    {
        public ExprTableAlias Alias { get; } = new ExprTableAlias(null);

        public IReadOnlyList<ExprColumnName> Columns { get; } = columns;

        public IReadOnlyList<IReadOnlyList<ExprValue>> Rows { get; } = rows;

        /// <summary>The column of this table named like the given one.</summary>
        public ExprColumn Column(CustomColumn column) => new ExprColumn(Alias, column.ColumnName);

        internal override void Write(SqlWriter writer)
        {
            writer.Append("(VALUES ");
            for (var r = 0; r < Rows.Count; r++)
            {
                writer.Append(r > 0 ? ",(" : "(");
                for (var c = 0; c < Rows[r].Count; c++)
                {
                    writer.Append(c > 0 ? "," : "");
                    Rows[r][c].Write(writer);
                }
                writer.Append(")");
            }
            writer.Append(") ").Name(writer.AliasOf(Alias)).Append("(");
            for (var c = 0; c < Columns.Count; c++)
            {
                writer.Append(c > 0 ? "," : "").Name(Columns[c].Name);
            }
            writer.Append(")");
        }
    }

    public sealed class ExprTableFunction(ExprFunction function, ExprTableAlias alias) : Expr, IExprTableSource
    {
        public ExprTableAlias Alias { get; } = alias;

        public ExprTableFunction As(ExprTableAlias alias) => new ExprTableFunction(function, alias);

        internal override void Write(SqlWriter writer)
        {
            function.Write(writer);
            if (Alias != null)
            {
                writer.Append(" ").Name(writer.AliasOf(Alias));
            }
        }
    }

    /// <summary>INSERT INTO table(columns) followed by a query.</summary>
    public sealed class InsertIntoBuilder(TableBase table, IReadOnlyList<TableColumn> columns)
    {
        public ExprInsertQuery From(IExprQuery query) => new ExprInsertQuery(table, columns, query);
    }

    public sealed class ExprInsertQuery(TableBase table, IReadOnlyList<TableColumn> columns, IExprQuery query) : Expr, IExprExec
    {
        internal override void Write(SqlWriter writer)
        {
            writer.Append("INSERT INTO ").TableName(table).Append("(");
            for (var i = 0; i < columns.Count; i++)
            {
                writer.Append(i > 0 ? "," : "").Name(columns[i].ColumnName.Name);
            }
            writer.Append(") ");
            ((Expr)query).Write(writer);
        }
    }

    /// <summary>MERGE target USING source ON ... WHEN MATCHED THEN UPDATE SET ... WHEN NOT MATCHED BY TARGET THEN INSERT ...</summary>
    public sealed class MergeIntoBuilder
    {
        private readonly TableBase target;
        private readonly IExprTableSource source;
        private readonly List<(TableColumn Column, ExprValue Value)> update = [];
        private readonly List<(TableColumn Column, ExprValue Value)> insert = [];
        private List<(TableColumn Column, ExprValue Value)> current;
        private ExprBoolean on;

        internal MergeIntoBuilder(TableBase target, IExprTableSource source)
        {
            this.target = target;
            this.source = source;
        }

        public MergeIntoBuilder On(ExprBoolean condition)
        {
            on = condition;
            return this;
        }

        public MergeIntoBuilder WhenMatched() => this;

        public MergeIntoBuilder WhenNotMatchedByTarget() => this;

        public MergeIntoBuilder ThenUpdate()
        {
            current = update;
            return this;
        }

        public MergeIntoBuilder ThenInsert()
        {
            current = insert;
            return this;
        }

        public MergeIntoBuilder Set(TableColumn column, ExprValue value)
        {
            (current ?? throw new InvalidOperationException("Set comes after ThenUpdate or ThenInsert.")).Add((column, value));
            return this;
        }

        public ExprMerge Done() => new ExprMerge(target, source, on ?? throw new InvalidOperationException("A merge needs On."), update, insert);
    }

    public sealed class ExprMerge(TableBase target, IExprTableSource source, ExprBoolean on, IReadOnlyList<(TableColumn Column, ExprValue Value)> update, IReadOnlyList<(TableColumn Column, ExprValue Value)> insert) : Expr, IExprExec
    {
        internal override void Write(SqlWriter writer)
        {
            source.Register(writer);
            writer.Append("MERGE ").Table(target).Append(" USING ");
            source.WriteSource(writer);
            writer.Append(" ON ");
            on.Write(writer);
            if (update.Count > 0)
            {
                writer.Append(" WHEN MATCHED THEN UPDATE SET ");
                for (var i = 0; i < update.Count; i++)
                {
                    writer.Append(i > 0 ? "," : "").Column(update[i].Column).Append("=");
                    update[i].Value.Write(writer);
                }
            }
            if (insert.Count > 0)
            {
                writer.Append(" WHEN NOT MATCHED BY TARGET THEN INSERT(");
                for (var i = 0; i < insert.Count; i++)
                {
                    writer.Append(i > 0 ? "," : "").Name(insert[i].Column.ColumnName.Name);
                }
                writer.Append(") VALUES(");
                for (var i = 0; i < insert.Count; i++)
                {
                    writer.Append(i > 0 ? "," : "");
                    insert[i].Value.Write(writer);
                }
                writer.Append(")");
            }
            // T-SQL requires MERGE to end with a semicolon.
            writer.Append(";");
        }
    }

    /// <summary>DELETE of a table's rows found through joins: DELETE t FROM t JOIN ... WHERE ...</summary>
    public sealed class DeleteFromBuilder(TableBase table, IExprTableSource from)
    {
        private readonly List<(IExprTableSource Source, ExprBoolean On, string Kind)> joins = [];

        public DeleteFromBuilder InnerJoin(IExprTableSource source, ExprBoolean on)
        {
            joins.Add((source, on, " JOIN "));
            return this;
        }

        public DeleteFromBuilder LeftJoin(IExprTableSource source, ExprBoolean on)
        {
            joins.Add((source, on, " LEFT JOIN "));
            return this;
        }

        public ExprDeleteFrom Where(ExprBoolean filter) => new ExprDeleteFrom(table, from, joins, filter);

        public ExprDeleteFrom All() => new ExprDeleteFrom(table, from, joins, null);
    }

    public sealed class ExprDeleteFrom(TableBase table, IExprTableSource from, IReadOnlyList<(IExprTableSource Source, ExprBoolean On, string Kind)> joins, ExprBoolean filter) : Expr, IExprExec
    {
        internal override void Write(SqlWriter writer)
        {
            from.Register(writer);
            foreach (var join in joins)
            {
                join.Source.Register(writer);
            }
            writer.Append("DELETE ").TableReference(table).Append(" FROM ");
            from.WriteSource(writer);
            foreach (var join in joins)
            {
                writer.Append(join.Kind);
                join.Source.WriteSource(writer);
                writer.Append(" ON ");
                join.On.Write(writer);
            }
            if (filter != null)
            {
                writer.Append(" WHERE ");
                filter.Write(writer);
            }
        }
    }

    public sealed partial class DeleteBuilder
    {
        public DeleteFromBuilder From(IExprTableSource source) => new DeleteFromBuilder(table, source);
    }

    /// <summary>CREATE TABLE / DROP TABLE statements of a (temporary) table, from its columns.</summary>
    public sealed class TableScript(TableBase table)
    {
        public Expr Create() => new ExprTableStatement(table, true);

        public Expr Drop() => new ExprTableStatement(table, false);
    }

    internal sealed class ExprTableStatement(TableBase table, bool create) : Expr, IExprExec
    {
        internal override void Write(SqlWriter writer)
        {
            writer.Append(create ? "CREATE TABLE " : "DROP TABLE ").TableName(table);
            if (!create)
            {
                return;
            }
            writer.Append("(");
            for (var i = 0; i < table.Columns.Count; i++)
            {
                var column = table.Columns[i];
                writer.Append(i > 0 ? "," : "").Name(column.ColumnName.Name).Append(" ").Append(column.SqlType);
                if (column.ColumnMeta?.IsIdentity == true)
                {
                    writer.Append(" IDENTITY(1,1)");
                }
                writer.Append(column.IsNullable ? " NULL" : " NOT NULL");
                if (column.ColumnMeta?.Default is { } defaultValue)
                {
                    writer.Append(" DEFAULT(");
                    defaultValue.Write(writer);
                    writer.Append(")");
                }
            }
            var keys = table.Columns.Where(c => c.ColumnMeta?.IsPrimaryKey == true).ToList();
            if (keys.Count > 0)
            {
                writer.Append(",PRIMARY KEY(");
                for (var i = 0; i < keys.Count; i++)
                {
                    writer.Append(i > 0 ? "," : "").Name(keys[i].ColumnName.Name);
                }
                writer.Append(")");
            }
            writer.Append(")");
        }
    }

    public abstract partial class TempTableBase
    {
        public TableScript Script => new TableScript(this);
    }

    /// <summary>
    /// Walks an expression tree: its nodes are the expressions held in the fields of each node
    /// (tables, derived tables and CTEs are leaves).
    /// </summary>
    public static class SyntaxTreeExtensions
    {
        public static SyntaxTreeActions SyntaxTree(this IExpr expr) => new SyntaxTreeActions(expr);

        public static SyntaxTreeActions SyntaxTree(this IExprTableSource source) => new SyntaxTreeActions(source as IExpr ?? throw new NotSupportedException($"{source.GetType()} is no expression."));
    }

    public sealed class SyntaxTreeActions(IExpr root)
    {
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly MethodInfo Clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>Every node below the root, parents before children.</summary>
        public IEnumerable<IExpr> Descendants() => DescendantsAndSelf().Skip(1);

        public IEnumerable<IExpr> DescendantsAndSelf()
        {
            var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var stack = new Stack<IExpr>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (!visited.Add(node))
                {
                    continue;
                }
                yield return node;
                foreach (var child in Children(node).Reverse())
                {
                    stack.Push(child);
                }
            }
        }

        /// <summary>The first node of type T (the root included) that the filter accepts (any, when it is null).</summary>
        public T FirstOrDefault<T>(Func<T, bool> filter) where T : class => DescendantsAndSelf().OfType<T>().FirstOrDefault(n => filter == null || filter(n));

        /// <summary>
        /// A copy of the tree with each node replaced by what the modifier returns for it; children are
        /// modified before their parent, and what the modifier returns is not walked again.
        /// </summary>
        public IExpr Modify(Func<IExpr, IExpr> modifier) => Rebuild(root, modifier);

        private static bool IsLeaf(object node) => node is TableBase or DerivedTableBase or CteBase;

        private static IEnumerable<FieldInfo> NodeFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(Fields))
                {
                    yield return field;
                }
            }
        }

        private static IEnumerable<IExpr> Children(IExpr node)
        {
            if (IsLeaf(node))
            {
                yield break;
            }
            foreach (var field in NodeFields(node.GetType()))
            {
                foreach (var child in Items(field.GetValue(node)))
                {
                    yield return child;
                }
            }
        }

        private static IEnumerable<IExpr> Items(object value)
        {
            switch (value)
            {
                case IExpr expr:
                    yield return expr;
                    break;
                case ITuple tuple:
                    for (var i = 0; i < tuple.Length; i++)
                    {
                        foreach (var item in Items(tuple[i]))
                        {
                            yield return item;
                        }
                    }
                    break;
                case IEnumerable list when value is not string:
                    foreach (var element in list)
                    {
                        foreach (var item in Items(element))
                        {
                            yield return item;
                        }
                    }
                    break;
            }
        }

        private static IExpr Rebuild(IExpr node, Func<IExpr, IExpr> modifier)
        {
            if (!IsLeaf(node))
            {
                object copy = null;
                foreach (var field in NodeFields(node.GetType()))
                {
                    var value = field.GetValue(node);
                    var rebuilt = RebuildValue(value, field.FieldType, modifier);
                    if (!ReferenceEquals(rebuilt, value))
                    {
                        copy ??= Clone.Invoke(node, null);
                        field.SetValue(copy, rebuilt);
                    }
                }
                node = (IExpr)copy ?? node;
            }
            return modifier(node);
        }

        private static object RebuildValue(object value, Type type, Func<IExpr, IExpr> modifier)
        {
            switch (value)
            {
                case IExpr expr:
                    return Rebuild(expr, modifier);
                case ITuple tuple when value.GetType().IsValueType:
                    var items = new object[tuple.Length];
                    var changed = false;
                    var types = value.GetType().GetGenericArguments();
                    for (var i = 0; i < tuple.Length; i++)
                    {
                        items[i] = RebuildValue(tuple[i], types[i], modifier);
                        changed |= !ReferenceEquals(items[i], tuple[i]);
                    }
                    return changed ? Activator.CreateInstance(value.GetType(), items) : value;
                case IEnumerable list when value is not string && type.IsGenericType && type.GetGenericArguments().Length == 1:
                    var elementType = type.GetGenericArguments()[0];
                    var elements = list.Cast<object>().ToList();
                    var rebuilt = elements.Select(e => RebuildValue(e, elementType, modifier)).ToList();
                    if (rebuilt.SequenceEqual(elements, ReferenceEqualityComparer.Instance))
                    {
                        return value;
                    }
                    var result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                    foreach (var element in rebuilt)
                    {
                        result.Add(element);
                    }
                    return type.IsAssignableFrom(result.GetType()) ? result : value;
                default:
                    return value;
            }
        }
    }
}

namespace SqExpress.Syntax.Functions
{
    internal sealed class ExprOverFunction(ExprValue function, ExprOver over) : ExprValue
    {
        internal override void Write(SqlWriter writer)
        {
            function.Write(writer);
            writer.Append(" ");
            over.Write(writer);
        }
    }

    public sealed partial class ExprRowNumber
    {
        public ExprRowNumberPartitioned OverPartitionBy(params ExprValue[] partitions) => new ExprRowNumberPartitioned(partitions);
    }

    public sealed class ExprRowNumberPartitioned(IReadOnlyList<ExprValue> partitions)
    {
        public ExprValue OverOrderBy(params ExprOrderByItem[] orderBy) => new ExprAnalyticFunction("ROW_NUMBER", [], new ExprOver(partitions, orderBy, null));
    }
}
