// Stands in for SqExpress (not served): the expression tree that the exporter turns into T-SQL.
using System.Collections.Generic;
using SqExpress.Syntax.Names;
using SqExpress.Utils;

namespace SqExpress.Syntax
{
    /// <summary>Any piece of a statement.</summary>
    public abstract class Expr : IExpr
    {
        internal abstract void Write(SqlWriter writer);
    }
}

namespace SqExpress.Syntax.Value
{
    public abstract partial class ExprValue : Expr, IExprSelecting
    {
        public static implicit operator ExprValue(int value) => new ExprLiteral(value);

        public static implicit operator ExprValue(bool value) => new ExprLiteral(value);

        public static implicit operator ExprValue(string value) => new ExprLiteral(value);
    }

    /// <summary>A constant, written as a T-SQL literal (strings quoted and escaped).</summary>
    public sealed class ExprLiteral : ExprValue
    {
        public ExprLiteral(object value)
        {
            Value = value;
        }

        public object Value { get; }

        internal override void Write(SqlWriter writer) => writer.Literal(Value);
    }

    /// <summary>SQL text taken as it is.</summary>
    public sealed class ExprUnsafeValue : ExprValue
    {
        public ExprUnsafeValue(string sql)
        {
            Sql = sql;
        }

        public string Sql { get; }

        internal override void Write(SqlWriter writer) => writer.Append(Sql);
    }
}

namespace SqExpress.Syntax.Names
{
    public sealed class ExprColumnName
    {
        public ExprColumnName(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class ExprColumnAlias
    {
        public ExprColumnAlias(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class ExprColumn : Value.ExprValue
    {
    }
}

namespace SqExpress.Syntax.Select.SelectItems
{
    public sealed class ExprAliasedColumn : Expr, IExprSelecting
    {
        public ExprAliasedColumn(ExprColumn column, ExprColumnAlias alias)
        {
            Column = column;
            Alias = alias;
        }

        public ExprColumn Column { get; }

        public ExprColumnAlias Alias { get; }

        internal override void Write(SqlWriter writer)
        {
            Column.Write(writer);
            writer.Append(" ").Name(Alias.Name);
        }
    }
}

namespace SqExpress.Syntax.Boolean
{
    public abstract class ExprBoolean : Expr
    {
        public static ExprBoolean operator &(ExprBoolean left, ExprBoolean right) => new ExprBooleanAnd(left, right);

        public static ExprBoolean operator |(ExprBoolean left, ExprBoolean right) => new ExprBooleanOr(left, right);
    }

    internal sealed class ExprBooleanAnd(ExprBoolean left, ExprBoolean right) : ExprBoolean
    {
        internal override void Write(SqlWriter writer)
        {
            WritePart(writer, left);
            writer.Append(" AND ");
            WritePart(writer, right);
        }

        // OR binds weaker than AND, so an OR inside an AND keeps its parentheses.
        private static void WritePart(SqlWriter writer, ExprBoolean part)
        {
            if (part is ExprBooleanOr)
            {
                writer.Append("(");
                part.Write(writer);
                writer.Append(")");
            }
            else
            {
                part.Write(writer);
            }
        }
    }

    internal sealed class ExprBooleanOr(ExprBoolean left, ExprBoolean right) : ExprBoolean
    {
        internal override void Write(SqlWriter writer)
        {
            left.Write(writer);
            writer.Append(" OR ");
            right.Write(writer);
        }
    }

    /// <summary>column = value, or column IS NULL when the value is null (and the negations).</summary>
    internal sealed class ExprBooleanEq(ExprColumn column, Value.ExprLiteral value, bool negate) : Predicate.ExprPredicate
    {
        internal override void Write(SqlWriter writer)
        {
            column.Write(writer);
            if (value.Value is null)
            {
                writer.Append(negate ? " IS NOT NULL" : " IS NULL");
                return;
            }
            writer.Append(negate ? "!=" : "=");
            value.Write(writer);
        }
    }
}
