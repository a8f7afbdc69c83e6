// Stands in for SqExpress (not served): the expression tree that the exporter turns into T-SQL.
using System;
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
        public static implicit operator ExprValue(int value) => new ExprInt32Literal(value);

        public static implicit operator ExprValue(bool value) => new ExprLiteral(value);

        public static implicit operator ExprValue(string value) => new ExprStringLiteral(value);
    }

    /// <summary>A constant, written as a T-SQL literal (strings quoted and escaped).</summary>
    public class ExprLiteral : ExprValue
    {
        /// <summary>The literal node for a constant: strings and ints get their typed nodes; an expression stays as it is.</summary>
        public static ExprValue Of(object value) => value switch
        {
            ExprValue expr => expr,
            string text => new ExprStringLiteral(text),
            int number => new ExprInt32Literal(number),
            _ => new ExprLiteral(value),
        };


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
    public sealed class ExprColumnName : IEquatable<ExprColumnName>
    {
        public ExprColumnName(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static implicit operator ExprColumnName(string name) => new ExprColumnName(name);

        /// <summary>This column read from the given source: [alias].[name].</summary>
        public ExprColumn WithSource(IExprColumnSource source) => new ExprColumn(source, this);

        public bool Equals(ExprColumnName other) => other is not null && Name == other.Name;

        public override bool Equals(object obj) => Equals(obj as ExprColumnName);

        public override int GetHashCode() => Name?.GetHashCode() ?? 0;

        public static bool operator ==(ExprColumnName left, ExprColumnName right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ExprColumnName left, ExprColumnName right) => !(left == right);
    }

    public sealed class ExprColumnAlias
    {
        public ExprColumnAlias(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>What a column can be read from: a table alias.</summary>
    public interface IExprColumnSource
    {
    }

    /// <summary>A column by name, optionally of a source: [source].[name].</summary>
    public class ExprColumn : Value.ExprValue
    {
        public ExprColumn(IExprColumnSource source, ExprColumnName columnName)
        {
            Source = source;
            ColumnName = columnName;
        }

        protected ExprColumn()
        {
        }

        public IExprColumnSource Source { get; protected set; }

        public ExprColumnName ColumnName { get; protected init; }

        internal override void Write(SqlWriter writer)
        {
            if (Source is ExprTableAlias alias)
            {
                writer.Name(writer.AliasOf(alias)).Append(".");
            }
            writer.Name(ColumnName.Name);
        }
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
        public static ExprBoolean operator &(ExprBoolean left, ExprBoolean right) => left is null ? right : right is null ? left : new ExprBooleanAnd(left, right);

        public static ExprBoolean operator |(ExprBoolean left, ExprBoolean right) => new ExprBooleanOr(left, right);

        public static ExprBoolean operator !(ExprBoolean value) => new ExprBooleanNot(value);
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
}
