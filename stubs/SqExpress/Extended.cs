// Stands in for SqExpress (not served): the rest of the expression tree the Management Server's
// query builders use: predicates (EXISTS, IN, LIKE, IS NULL, comparisons), CASE, functions and
// window functions, CAST types, derived tables, CTEs, temporary tables, custom columns, set
// operators and ORDER BY / OFFSET FETCH. Each node writes the T-SQL it stands for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SqExpress.QueryBuilders.Case;
using SqExpress.Syntax;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Functions;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Select.SelectItems;
using SqExpress.Syntax.Type;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace SqExpress
{
    /// <summary>What a SELECT list holds: a value, or a value with an alias.</summary>
    public interface IExprSelecting : Syntax.IExpr
    {
    }

    /// <summary>A query that can stand inside another: a SELECT or a set of SELECTs joined by UNION / EXCEPT / INTERSECT.</summary>
    public interface IExprSubQuery : IExprQuery, Syntax.IExpr
    {
    }

    public static partial class SqQueryBuilder
    {
        public static ExprValue Literal(object value) => new ExprLiteral(value);

        public static DeleteBuilder Delete(TableBase table) => new DeleteBuilder(table);

        public static QueryBuilders.Select.SelectBuilder SelectOne() => Select(new ExprUnsafeValue("1"));

        public static ExprExists Exists(IExprSubQuery query) => new ExprExists(query);

        public static ExprBoolean Like(ExprValue value, string pattern) => new ExprLike(value, new ExprStringLiteral(pattern));

        public static ExprBoolean IsNull(ExprValue value) => new ExprIsNull(value, false);

        public static ExprBoolean IsNotNull(ExprValue value) => new ExprIsNull(value, true);

        public static CaseInitialBuilder Case() => new CaseInitialBuilder();

        public static ExprTableAlias TableAlias(string name = null) => new ExprTableAlias(name);

        public static ExprColumnName Column(string name) => new ExprColumnName(name);

        public static ExprValue CountOne() => new ExprFunction("COUNT", false, new ExprUnsafeValue("1"));

        public static ExprValue Count(ExprValue value) => new ExprFunction("COUNT", false, value);

        public static ExprValue CountDistinct(ExprValue value) => new ExprFunction("COUNT", true, value);

        public static ExprValue Sum(ExprValue value) => new ExprFunction("SUM", false, value);

        public static ExprValue SumDistinct(ExprValue value) => new ExprFunction("SUM", true, value);

        public static ExprValue Min(ExprValue value) => new ExprFunction("MIN", false, value);

        public static ExprValue Max(ExprValue value) => new ExprFunction("MAX", false, value);

        public static ExprValue ScalarFunctionSys(string name, params ExprValue[] arguments) => new ExprFunction(name, false, arguments);

        public static ExprValue Cast(ExprValue value, ExprType type) => new ExprCast(value, type);

        /// <summary>A one-value query used as a value: (SELECT ...).</summary>
        public static ExprValue ValueQuery(IExprSubQuery query) => new ExprValueQuery(query);

        public static ExprRowNumber RowNumber() => new ExprRowNumber();

        public static ExprValue AnalyticFunction(string name, IReadOnlyList<ExprValue> arguments, ExprOver over) => new ExprAnalyticFunction(name, arguments, over);

        /// <summary>The T-SQL types that CAST names.</summary>
        public static partial class SqlType
        {
            public static ExprType Int { get; } = new ExprType("int");

            public static ExprType Int32 { get; } = new ExprType("int");

            public static ExprType Double { get; } = new ExprType("float");

            public static ExprType Decimal(DecimalPrecisionScale precisionScale = null)
                => new ExprType(precisionScale == null ? "decimal" : $"decimal({precisionScale.Precision},{precisionScale.Scale})");
        }
    }

    /// <summary>Creates columns of derived tables and CTEs, named as the query that fills them names them.</summary>
    public static class CustomColumnFactory
    {
        public static Int32CustomColumn Int32(string name) => new Int32CustomColumn(name, null);

        public static NullableInt32CustomColumn NullableInt32(string name) => new NullableInt32CustomColumn(name, null);

        public static StringCustomColumn String(string name) => new StringCustomColumn(name, null);

        public static NullableStringCustomColumn NullableString(string name) => new NullableStringCustomColumn(name, null);

        public static DateTimeOffsetCustomColumn DateTimeOffset(string name) => new DateTimeOffsetCustomColumn(name, null);

        public static NullableDecimalCustomColumn NullableDecimal(string name) => new NullableDecimalCustomColumn(name, null);

        public static NullableDoubleCustomColumn NullableDouble(string name) => new NullableDoubleCustomColumn(name, null);
    }

    /// <summary>A column of a derived table, a CTE or a query result: its name and, if given, the alias of its source.</summary>
    public abstract class CustomColumn : ExprColumn
    {
        protected CustomColumn(string name, ExprTableAlias source)
        {
            ColumnName = new ExprColumnName(name);
            Source = source;
        }

        public new ExprTableAlias Source { get => (ExprTableAlias)base.Source; internal set => base.Source = value; }

        /// <summary>The value of a record read by this column's name.</summary>
        protected object ReadValue(ISqDataRecordReader record) => record.IsDBNull(ColumnName.Name) ? null : record.GetValue(ColumnName.Name);
    }

    public sealed class Int32CustomColumn(string name, ExprTableAlias source) : CustomColumn(name, source)
    {
        public Int32CustomColumn WithSource(ExprTableAlias alias) => new Int32CustomColumn(ColumnName.Name, alias);

        public int Read(ISqDataRecordReader record) => Convert.ToInt32(ReadValue(record) ?? throw new InvalidOperationException($"Column {ColumnName.Name} holds NULL."));
    }

    public sealed class NullableInt32CustomColumn(string name, ExprTableAlias source) : CustomColumn(name, source)
    {
        public NullableInt32CustomColumn WithSource(ExprTableAlias alias) => new NullableInt32CustomColumn(ColumnName.Name, alias);

        public int? Read(ISqDataRecordReader record) => ReadValue(record) is { } value ? Convert.ToInt32(value) : null;
    }

    public sealed class StringCustomColumn(string name, ExprTableAlias source) : CustomColumn(name, source)
    {
        public StringCustomColumn WithSource(ExprTableAlias alias) => new StringCustomColumn(ColumnName.Name, alias);

        public string Read(ISqDataRecordReader record) => (ReadValue(record) ?? throw new InvalidOperationException($"Column {ColumnName.Name} holds NULL.")).ToString();
    }

    public sealed class NullableStringCustomColumn(string name, ExprTableAlias source) : CustomColumn(name, source)
    {
        public NullableStringCustomColumn WithSource(ExprTableAlias alias) => new NullableStringCustomColumn(ColumnName.Name, alias);

        public string Read(ISqDataRecordReader record) => ReadValue(record)?.ToString();
    }

    public sealed class DateTimeOffsetCustomColumn(string name, ExprTableAlias source) : CustomColumn(name, source)
    {
        public DateTimeOffsetCustomColumn WithSource(ExprTableAlias alias) => new DateTimeOffsetCustomColumn(ColumnName.Name, alias);

        public DateTimeOffset Read(ISqDataRecordReader record) => ReadValue(record) switch
        {
            DateTimeOffset value => value,
            DateTime value => new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc)),
            _ => throw new InvalidOperationException($"Column {ColumnName.Name} holds no date."),
        };
    }

    public sealed class NullableDecimalCustomColumn(string name, ExprTableAlias source) : CustomColumn(name, source)
    {
        public NullableDecimalCustomColumn WithSource(ExprTableAlias alias) => new NullableDecimalCustomColumn(ColumnName.Name, alias);

        public decimal? Read(ISqDataRecordReader record) => ReadValue(record) is { } value ? Convert.ToDecimal(value) : null;
    }

    public sealed class NullableDoubleCustomColumn(string name, ExprTableAlias source) : CustomColumn(name, source)
    {
        public NullableDoubleCustomColumn WithSource(ExprTableAlias alias) => new NullableDoubleCustomColumn(ColumnName.Name, alias);

        public double? Read(ISqDataRecordReader record) => ReadValue(record) is { } value ? Convert.ToDouble(value) : null;
    }

    /// <summary>
    /// A table made by a query, written as (query) alias in FROM. Its custom columns take the
    /// table's alias as their source when the table is first written.
    /// </summary>
    public abstract class DerivedTableBase : IExprTableSource
    {
        protected DerivedTableBase(Alias alias = null)
        {
            Alias = new ExprTableAlias(alias?.Name);
        }

        public ExprTableAlias Alias { get; }

        protected abstract IExprSubQuery CreateQuery();

        internal IExprSubQuery Query() => CreateQuery();

        // Instance creators for constructors (base.Create...); the static ones with the extra
        // optional argument serve field initializers, where no instance is at hand.
        protected Int32CustomColumn CreateInt32Column(string name) => CustomColumnFactory.Int32(name);

        protected NullableInt32CustomColumn CreateNullableInt32Column(string name) => CustomColumnFactory.NullableInt32(name);

        protected StringCustomColumn CreateStringColumn(string name) => CustomColumnFactory.String(name);

        protected NullableStringCustomColumn CreateNullableStringColumn(string name) => CustomColumnFactory.NullableString(name);

        protected static Int32CustomColumn CreateInt32Column(string name, ExprTableAlias source = null) => new Int32CustomColumn(name, source);

        internal static void BindColumns(object owner, ExprTableAlias alias)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var values = owner.GetType().GetFields(flags).Select(f => f.GetValue(owner))
                .Concat(owner.GetType().GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0 && typeof(CustomColumn).IsAssignableFrom(p.PropertyType)).Select(p => p.GetValue(owner)));
            foreach (var column in values.OfType<CustomColumn>())
            {
                column.Source ??= alias;
            }
        }
    }

    /// <summary>A common table expression: WITH name AS (query) goes before the statement that reads it.</summary>
    public abstract class CteBase : IExprTableSource
    {
        protected CteBase(string name, Alias alias)
        {
            Name = name;
            Alias = new ExprTableAlias(alias?.Name);
        }

        public string Name { get; }

        public ExprTableAlias Alias { get; }

        public abstract IExprSubQuery CreateQuery();

        protected Int32CustomColumn CreateInt32Column(string name) => new Int32CustomColumn(name, Alias);

        protected NullableInt32CustomColumn CreateNullableInt32Column(string name) => new NullableInt32CustomColumn(name, Alias);

        protected StringCustomColumn CreateStringColumn(string name) => new StringCustomColumn(name, Alias);

        protected DateTimeOffsetCustomColumn CreateDateTimeOffsetColumn(string name) => new DateTimeOffsetCustomColumn(name, Alias);
    }

    /// <summary>DELETE of the rows of a table that match a condition, or of all its rows.</summary>
    public sealed partial class DeleteBuilder
    {
        private readonly TableBase table;

        internal DeleteBuilder(TableBase table)
        {
            this.table = table;
        }

        public ExprDelete Where(ExprBoolean filter) => new ExprDelete(table, filter);

        public ExprDelete All() => new ExprDelete(table, null);
    }

    public sealed class ExprDelete : Expr, IExprExec
    {
        internal ExprDelete(TableBase table, ExprBoolean filter)
        {
            Table = table;
            Filter = filter;
        }

        public TableBase Table { get; }

        public ExprBoolean Filter { get; }

        internal override void Write(SqlWriter writer)
        {
            writer.AliasOf(Table);
            writer.Append("DELETE ").TableReference(Table).Append(" FROM ").Table(Table);
            if (Filter != null)
            {
                writer.Append(" WHERE ");
                Filter.Write(writer);
            }
        }
    }

    /// <summary>A temporary table (#name) of the session, declared like any table.</summary>
    public abstract partial class TempTableBase : TableBase
    {
        protected TempTableBase(string name, Alias alias = null) : base(null, name.StartsWith('#') ? name : "#" + name, alias)
        {
        }
    }
}

namespace SqExpress.Syntax
{
    /// <summary>Any piece of a statement.</summary>
    public interface IExpr
    {
    }
}

namespace SqExpress.Syntax.Names
{
    /// <summary>An alias of a table source; without a name it is given A0, A1, ... at export.</summary>
    public sealed class ExprTableAlias : IExprColumnSource
    {
        public ExprColumn Column(ExprColumnName name) => new ExprColumn(this, name);

        public ExprTableAlias(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace SqExpress.Syntax.Value
{
    public abstract partial class ExprValue
    {
        public static ExprBooleanEq operator ==(ExprValue left, ExprValue right) => new ExprBooleanEq(left, right);

        public static ExprBooleanEq operator !=(ExprValue left, ExprValue right) => new ExprBooleanNotEq(left, right);

        public static ExprBoolean operator >(ExprValue left, ExprValue right) => new ExprPredicateLeftRight(left, ">", right);

        public static ExprBoolean operator <(ExprValue left, ExprValue right) => new ExprPredicateLeftRight(left, "<", right);

        public static ExprBoolean operator >=(ExprValue left, ExprValue right) => new ExprPredicateLeftRight(left, ">=", right);

        public static ExprBoolean operator <=(ExprValue left, ExprValue right) => new ExprPredicateLeftRight(left, "<=", right);

        public static ExprValue operator +(ExprValue left, ExprValue right) => new ExprArithmetic(left, "+", right);

        public static ExprValue operator -(ExprValue left, ExprValue right) => new ExprArithmetic(left, "-", right);

        public static implicit operator ExprValue(double value) => new ExprLiteral(value);

        public ExprAliasedSelecting As(ExprColumn column) => new ExprAliasedSelecting(this, column.ColumnName.Name);

        public ExprAliasedSelecting As(string alias) => new ExprAliasedSelecting(this, alias);

        public ExprBoolean In(IExprSubQuery query) => new ExprInSubQuery(this, query);

        public ExprBoolean In(IEnumerable<ExprValue> values) => new ExprInValues(this, values.ToList());

        public ExprBoolean Like(string pattern) => SqQueryBuilder.Like(this, pattern);

        public override bool Equals(object obj) => ReferenceEquals(this, obj);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
    }

    internal sealed class ExprArithmetic(ExprValue left, string op, ExprValue right) : ExprValue
    {
        internal override void Write(SqlWriter writer)
        {
            writer.Append("(");
            left.Write(writer);
            writer.Append(op);
            right.Write(writer);
            writer.Append(")");
        }
    }

    internal sealed class ExprValueQuery(IExprSubQuery query) : ExprValue
    {
        internal override void Write(SqlWriter writer)
        {
            writer.Append("(");
            ((Expr)query).Write(writer);
            writer.Append(")");
        }
    }

    /// <summary>CASE WHEN ... THEN ... [ELSE ...] END.</summary>
    public sealed class ExprCase : ExprValue
    {
        internal ExprCase(IReadOnlyList<(ExprBoolean When, ExprValue Then)> cases, ExprValue defaultValue)
        {
            Cases = cases;
            DefaultValue = defaultValue;
        }

        public IReadOnlyList<(ExprBoolean When, ExprValue Then)> Cases { get; }

        public ExprValue DefaultValue { get; }

        internal override void Write(SqlWriter writer)
        {
            writer.Append("CASE");
            foreach (var (when, then) in Cases)
            {
                writer.Append(" WHEN ");
                when.Write(writer);
                writer.Append(" THEN ");
                then.Write(writer);
            }
            if (DefaultValue is not null)
            {
                writer.Append(" ELSE ");
                DefaultValue.Write(writer);
            }
            writer.Append(" END");
        }
    }
}

namespace SqExpress.QueryBuilders.Case
{
    public sealed class CaseInitialBuilder
    {
        public CaseThenBuilder When(ExprBoolean condition) => new CaseThenBuilder([], condition);
    }

    public sealed class CaseThenBuilder
    {
        private readonly List<(ExprBoolean, ExprValue)> cases;
        private readonly ExprBoolean condition;

        internal CaseThenBuilder(List<(ExprBoolean, ExprValue)> cases, ExprBoolean condition)
        {
            this.cases = cases;
            this.condition = condition;
        }

        public CaseWhenBuilder Then(ExprValue value) => new CaseWhenBuilder([.. cases, (condition, value)]);
    }

    public sealed class CaseWhenBuilder
    {
        private readonly List<(ExprBoolean, ExprValue)> cases;

        internal CaseWhenBuilder(List<(ExprBoolean, ExprValue)> cases)
        {
            this.cases = cases;
        }

        public CaseThenBuilder When(ExprBoolean condition) => new CaseThenBuilder(cases, condition);

        public ExprCase Else(ExprValue value) => new ExprCase(cases, value);
    }
}

namespace SqExpress.Syntax.Boolean.Predicate
{
    /// <summary>A condition on values (comparison, LIKE, IN, IS NULL, EXISTS).</summary>
    public abstract class ExprPredicate : ExprBoolean
    {
    }

    /// <summary>left op right, e.g. a = b or a LIKE 'x%'.</summary>
    public class ExprPredicateLeftRight : ExprPredicate
    {
        public ExprPredicateLeftRight(ExprValue left, string op, ExprValue right)
        {
            Left = left;
            Operator = op;
            Right = right;
        }

        public ExprValue Left { get; }

        public string Operator { get; }

        public ExprValue Right { get; }

        internal override void Write(SqlWriter writer)
        {
            // = NULL never holds in T-SQL; comparing with a NULL literal means IS [NOT] NULL.
            if (Right is ExprLiteral { Value: null } && Operator is "=" or "!=")
            {
                Left.Write(writer);
                writer.Append(Operator == "=" ? " IS NULL" : " IS NOT NULL");
                return;
            }
            Left.Write(writer);
            writer.Append(Operator);
            Right.Write(writer);
        }
    }

    public sealed class ExprExists(IExprSubQuery subQuery) : ExprPredicate
    {
        public IExprSubQuery SubQuery { get; } = subQuery;

        internal override void Write(SqlWriter writer)
        {
            writer.Append("EXISTS(");
            ((Expr)SubQuery).Write(writer);
            writer.Append(")");
        }
    }

    public sealed class ExprIsNull(ExprValue value, bool not) : ExprPredicate
    {
        internal override void Write(SqlWriter writer)
        {
            value.Write(writer);
            writer.Append(not ? " IS NOT NULL" : " IS NULL");
        }
    }

    public sealed class ExprInSubQuery(ExprValue value, IExprSubQuery query) : ExprPredicate
    {
        internal override void Write(SqlWriter writer)
        {
            value.Write(writer);
            writer.Append(" IN(");
            ((Expr)query).Write(writer);
            writer.Append(")");
        }
    }

    public sealed class ExprInValues(ExprValue value, IReadOnlyList<ExprValue> items) : ExprPredicate
    {
        internal override void Write(SqlWriter writer)
        {
            if (items.Count == 0)
            {
                // IN () is not T-SQL; an empty list matches nothing.
                writer.Append("1=0");
                return;
            }
            value.Write(writer);
            writer.Append(" IN(");
            for (var i = 0; i < items.Count; i++)
            {
                writer.Append(i > 0 ? "," : "");
                items[i].Write(writer);
            }
            writer.Append(")");
        }
    }
}

namespace SqExpress.Syntax.Type
{
    /// <summary>A T-SQL type as CAST names it.</summary>
    public class ExprType : Expr
    {
        public ExprType(string sql)
        {
            Sql = sql;
        }

        public string Sql { get; }

        internal override void Write(SqlWriter writer) => writer.Append(Sql);
    }
}

namespace SqExpress.Syntax.Functions
{
    /// <summary>name([DISTINCT] arguments).</summary>
    public sealed class ExprFunction : ExprValue
    {
        public ExprFunction(string name, bool distinct, params ExprValue[] arguments)
        {
            Name = name;
            Distinct = distinct;
            Arguments = arguments;
        }

        public string Name { get; }

        public bool Distinct { get; }

        public IReadOnlyList<ExprValue> Arguments { get; }

        internal override void Write(SqlWriter writer)
        {
            writer.Append(Name).Append(Distinct ? "(DISTINCT " : "(");
            for (var i = 0; i < Arguments.Count; i++)
            {
                writer.Append(i > 0 ? "," : "");
                Arguments[i].Write(writer);
            }
            writer.Append(")");
        }
    }

    public sealed class ExprCast(ExprValue value, ExprType type) : ExprValue
    {
        internal override void Write(SqlWriter writer)
        {
            writer.Append("CAST(");
            value.Write(writer);
            writer.Append(" AS ");
            type.Write(writer);
            writer.Append(")");
        }
    }

    /// <summary>OVER([PARTITION BY ...] [ORDER BY ...]); a null part is left out.</summary>
    public sealed class ExprOver : Expr
    {
        public ExprOver(IReadOnlyList<ExprValue> partitions, IReadOnlyList<ExprOrderByItem> orderBy, object frame)
        {
            Partitions = partitions;
            OrderBy = orderBy;
        }

        public IReadOnlyList<ExprValue> Partitions { get; }

        public IReadOnlyList<ExprOrderByItem> OrderBy { get; }

        internal override void Write(SqlWriter writer)
        {
            writer.Append("OVER(");
            if (Partitions is { Count: > 0 })
            {
                writer.Append("PARTITION BY ");
                for (var i = 0; i < Partitions.Count; i++)
                {
                    writer.Append(i > 0 ? "," : "");
                    Partitions[i].Write(writer);
                }
            }
            if (OrderBy is { Count: > 0 })
            {
                writer.Append(Partitions is { Count: > 0 } ? " ORDER BY " : "ORDER BY ");
                ExprOrderByItem.WriteList(writer, OrderBy);
            }
            writer.Append(")");
        }
    }

    public sealed class ExprAnalyticFunction(string name, IReadOnlyList<ExprValue> arguments, ExprOver over) : ExprValue
    {
        internal override void Write(SqlWriter writer)
        {
            new ExprFunction(name, false, arguments.ToArray()).Write(writer);
            writer.Append(" ");
            over.Write(writer);
        }
    }

    /// <summary>ROW_NUMBER(), numbered over an ORDER BY.</summary>
    public sealed partial class ExprRowNumber
    {
        public ExprValue OverOrderBy(params ExprOrderByItem[] orderBy) => new ExprAnalyticFunction("ROW_NUMBER", [], new ExprOver(null, orderBy, null));
    }
}

namespace SqExpress.Syntax.Functions.Known
{
    /// <summary>The date parts DATEADD and DATEDIFF take; written lower-case by name.</summary>
    public enum DateAddDatePart
    {
        Year,
        Month,
        Day,
        Week,
        Hour,
        Minute,
        Second,
        Millisecond
    }
}

namespace SqExpress.Syntax.Select
{
    /// <summary>What FROM and JOIN take: a table, a derived table, a CTE or an aliased query.</summary>
    public interface IExprTableSource
    {
    }

    public abstract class ExprSubQueryBase : Expr, IExprSubQuery
    {
        public ExprQueryExpression UnionAll(IExprSubQuery other) => new ExprQueryExpression(this, " UNION ALL ", other);

        public ExprQueryExpression Except(IExprSubQuery other) => new ExprQueryExpression(this, " EXCEPT ", other);

        public ExprQueryExpression Intersect(IExprSubQuery other) => new ExprQueryExpression(this, " INTERSECT ", other);

        public ExprSelect OrderBy(params ExprOrderByItem[] items) => new ExprSelect(this, items);

        public ExprSelect OrderBy(IEnumerable<ExprOrderByItem> items) => new ExprSelect(this, items.ToList());

        /// <summary>This query as a table of its own in FROM: (query) alias.</summary>
        public ExprDerivedTableQuery As(ExprTableAlias alias) => new ExprDerivedTableQuery(this, alias);
    }

    public sealed class ExprQueryExpression : ExprSubQueryBase
    {
        internal ExprQueryExpression(IExprSubQuery left, string op, IExprSubQuery right)
        {
            Left = left;
            Operator = op;
            Right = right;
        }

        public IExprSubQuery Left { get; }

        public string Operator { get; }

        public IExprSubQuery Right { get; }

        public ExprQueryExpression Done() => this;

        internal override void Write(SqlWriter writer)
        {
            ((Expr)Left).Write(writer);
            writer.Append(Operator);
            ((Expr)Right).Write(writer);
        }
    }

    public sealed class ExprAliasedSelecting : Expr, IExprSelecting
    {
        public ExprAliasedSelecting(ExprValue value, string alias)
        {
            Value = value;
            Alias = alias;
        }

        public ExprValue Value { get; }

        public string Alias { get; }

        internal override void Write(SqlWriter writer)
        {
            Value.Write(writer);
            writer.Append(" ").Name(Alias);
        }
    }

    /// <summary>One item of ORDER BY.</summary>
    public sealed class ExprOrderByItem : Expr
    {
        public ExprOrderByItem(ExprValue value, bool descendant)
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

        internal static void WriteList(SqlWriter writer, IReadOnlyList<ExprOrderByItem> items)
        {
            for (var i = 0; i < items.Count; i++)
            {
                writer.Append(i > 0 ? "," : "");
                items[i].Write(writer);
            }
        }

        public static implicit operator ExprOrderByItem(ExprColumn column) => new ExprOrderByItem(column, false);
    }

    /// <summary>A query with its ORDER BY.</summary>
    public sealed class ExprSelect : Expr, IExprQuery
    {
        internal ExprSelect(IExprSubQuery query, IReadOnlyList<ExprOrderByItem> orderBy)
        {
            SelectQuery = query;
            OrderBy = orderBy;
        }

        public IExprSubQuery SelectQuery { get; }

        public IReadOnlyList<ExprOrderByItem> OrderBy { get; }

        public ExprSelect Done() => this;

        public ExprSelectOffsetFetch OffsetFetch(int offset, int fetch) => new ExprSelectOffsetFetch(SelectQuery, OrderBy, offset, fetch);

        internal override void Write(SqlWriter writer)
        {
            ((Expr)SelectQuery).Write(writer);
            writer.Append(" ORDER BY ");
            ExprOrderByItem.WriteList(writer, OrderBy);
        }
    }

    /// <summary>A query with ORDER BY ... OFFSET n ROWS [FETCH NEXT m ROWS ONLY]: one page of its rows.</summary>
    public sealed class ExprSelectOffsetFetch : Expr, IExprQuery
    {
        internal ExprSelectOffsetFetch(IExprSubQuery query, IReadOnlyList<ExprOrderByItem> orderBy, int offset, int? fetch)
        {
            SelectQuery = query;
            OrderBy = new ExprOrderByOffsetFetch(orderBy, new ExprOffsetFetch(new ExprInt32Literal(offset), fetch.HasValue ? new ExprInt32Literal(fetch) : null));
        }

        public IExprSubQuery SelectQuery { get; }

        public ExprOrderByOffsetFetch OrderBy { get; }

        internal override void Write(SqlWriter writer)
        {
            ((Expr)SelectQuery).Write(writer);
            writer.Append(" ORDER BY ");
            ExprOrderByItem.WriteList(writer, OrderBy.OrderList);
            writer.Append($" OFFSET {OrderBy.OffsetFetch.Offset.Value} ROWS");
            if (OrderBy.OffsetFetch.Fetch is not null)
            {
                writer.Append($" FETCH NEXT {OrderBy.OffsetFetch.Fetch.Value} ROWS ONLY");
            }
        }
    }

    public sealed class ExprOrderByOffsetFetch(IReadOnlyList<ExprOrderByItem> orderList, ExprOffsetFetch offsetFetch) : Expr
    {
        public IReadOnlyList<ExprOrderByItem> OrderList { get; } = orderList;

        public ExprOffsetFetch OffsetFetch { get; } = offsetFetch;

        internal override void Write(SqlWriter writer) => ExprOrderByItem.WriteList(writer, OrderList);
    }

    public sealed class ExprOffsetFetch(ExprInt32Literal offset, ExprInt32Literal fetch) : Expr
    {
        public ExprInt32Literal Offset { get; } = offset;

        public ExprInt32Literal Fetch { get; } = fetch;

        internal override void Write(SqlWriter writer) => writer.Append($"OFFSET {Offset.Value} ROWS" + (Fetch is null ? "" : $" FETCH NEXT {Fetch.Value} ROWS ONLY"));
    }

    /// <summary>A query used as a table: (query) alias.</summary>
    public sealed class ExprDerivedTableQuery(IExprSubQuery query, ExprTableAlias alias) : IExprTableSource
    {
        public IExprSubQuery Query { get; } = query;

        public ExprTableAlias Alias { get; } = alias;
    }

    /// <summary>Writes each kind of table source as FROM and JOIN need it.</summary>
    internal static class TableSourceWriter
    {
        /// <summary>Gives the source its alias before the SELECT list names its columns.</summary>
        internal static void Register(this IExprTableSource source, SqlWriter writer)
        {
            switch (source)
            {
                case TableBase table:
                    writer.AliasOf(table);
                    break;
                case DerivedTableBase derived:
                    DerivedTableBase.BindColumns(derived, derived.Alias);
                    writer.AliasOf(derived.Alias);
                    break;
                case CteBase cte:
                    writer.AliasOf(cte.Alias);
                    break;
                case ExprDerivedTableQuery query:
                    writer.AliasOf(query.Alias);
                    break;
                case ExprValueTable values:
                    writer.AliasOf(values.Alias);
                    break;
                case ExprTableFunction function when function.Alias != null:
                    writer.AliasOf(function.Alias);
                    break;
            }
        }

        internal static void WriteSource(this IExprTableSource source, SqlWriter writer)
        {
            switch (source)
            {
                case TableBase table:
                    writer.Table(table);
                    break;
                case DerivedTableBase derived:
                    writer.Append("(");
                    ((Expr)derived.Query()).Write(writer);
                    writer.Append(") ").Name(writer.AliasOf(derived.Alias));
                    break;
                case CteBase cte:
                    // The CTE's own query goes in a WITH before the statement; here it is named.
                    writer.UseCte(cte);
                    writer.Name(cte.Name).Append(" ").Name(writer.AliasOf(cte.Alias));
                    break;
                case ExprDerivedTableQuery query:
                    writer.Append("(");
                    ((Expr)query.Query).Write(writer);
                    writer.Append(") ").Name(writer.AliasOf(query.Alias));
                    break;
                case ExprValueTable values:
                    values.Write(writer);
                    break;
                case ExprTableFunction function:
                    function.Write(writer);
                    break;
                default:
                    throw new NotSupportedException($"No table source {source.GetType()}");
            }
        }
    }
}
