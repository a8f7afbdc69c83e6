// Stands in for SqExpress (not served): writes T-SQL text: bracketed names, table aliases, literals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SqExpress.Utils
{
    internal sealed class SqlWriter
    {
        private StringBuilder sql = new StringBuilder();
        private readonly List<CteBase> ctes = new List<CteBase>();
        private readonly Dictionary<object, string> autoAliases = new Dictionary<object, string>();
        private int nextAlias;

        public SqlWriter Append(string text)
        {
            sql.Append(text);
            return this;
        }

        public SqlWriter Name(string name) => Append("[" + name.Replace("]", "]]") + "]");

        /// <summary>A new alias A0, A1, ... for this statement.</summary>
        public string NewAlias() => "A" + nextAlias++;

        /// <summary>The table's alias in this statement, or null if it has none; Auto aliases are given on first use.</summary>
        public string AliasOf(TableBase table)
        {
            return table.Alias.Name ?? (table.Alias.IsAuto ? AutoAlias(table) : null);
        }

        /// <summary>The alias A0, A1, ... given to this key in this statement, given on first use.</summary>
        public string AutoAlias(object key)
        {
            if (!autoAliases.TryGetValue(key, out var alias))
            {
                alias = NewAlias();
                autoAliases.Add(key, alias);
            }
            return alias;
        }

        /// <summary>A named alias as it is; an unnamed one gets A0, A1, ... in this statement.</summary>
        public string AliasOf(Syntax.Names.ExprTableAlias alias) => alias.Name ?? AutoAlias(alias);

        public SqlWriter TableName(TableBase table)
        {
            if (!string.IsNullOrEmpty(table.Schema))
            {
                Name(table.Schema).Append(".");
            }
            return Name(table.TableName);
        }

        /// <summary>[schema].[table] followed by its alias, as in FROM.</summary>
        public SqlWriter Table(TableBase table)
        {
            TableName(table);
            var alias = AliasOf(table);
            return alias == null ? this : Append(" ").Name(alias);
        }

        /// <summary>How the table is named before a column: its alias, or its full name without one.</summary>
        public SqlWriter TableReference(TableBase table)
        {
            var alias = AliasOf(table);
            return alias == null ? TableName(table) : Name(alias);
        }

        public SqlWriter Column(TableColumn column)
        {
            if (AliasOf(column.Table) is { } alias)
            {
                Name(alias).Append(".");
            }
            return Name(column.ColumnName.Name);
        }

        public SqlWriter Literal(object value) => Append(value switch
        {
            null => "NULL",
            string text => "N'" + text.Replace("'", "''") + "'",
            bool flag => flag ? "1" : "0",
            DateTimeOffset date => "'" + date.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture) + "'",
            DateTime date => "'" + date.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'",
            Guid guid => "'" + guid.ToString("D") + "'",
            byte[] bytes => "0x" + Convert.ToHexString(bytes),
            IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
            _ => throw new NotSupportedException($"No T-SQL literal for {value.GetType()}")
        });

        /// <summary>Notes a CTE the statement reads (once per name); its definition goes in the WITH before the statement.</summary>
        public void UseCte(CteBase cte)
        {
            if (!ctes.Exists(c => c.Name == cte.Name))
            {
                ctes.Add(cte);
            }
        }

        /// <summary>
        /// The statement, preceded by WITH and the definitions of the CTEs it reads. A definition may
        /// read further CTEs (or itself, when recursive); those it finds later go before it.
        /// </summary>
        public string ToStatement()
        {
            var statement = sql.ToString();
            if (ctes.Count == 0)
            {
                return statement;
            }
            var definitions = new List<string>();
            for (var i = 0; i < ctes.Count; i++)
            {
                var main = sql;
                sql = new StringBuilder();
                Name(ctes[i].Name).Append(" AS(");
                ((Syntax.Expr)ctes[i].CreateQuery()).Write(this);
                Append(")");
                definitions.Add(sql.ToString());
                sql = main;
            }
            definitions.Reverse();
            return "WITH " + string.Join(",", definitions) + " " + statement;
        }

        public override string ToString() => sql.ToString();
    }
}

namespace SqExpress.SqlExport
{
    public sealed class TSqlExporter
    {
        public static readonly TSqlExporter Default = new TSqlExporter();

        public string ToSql(Syntax.Expr expr)
        {
            var writer = new Utils.SqlWriter();
            expr.Write(writer);
            return writer.ToStatement();
        }
    }
}
