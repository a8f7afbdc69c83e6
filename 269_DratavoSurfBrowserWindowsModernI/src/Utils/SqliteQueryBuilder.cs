using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utils
{
    /// <summary>
    /// Class to build SQLite queries.
    /// </summary>
    public class SqliteQueryBuilder
    {
        /// <summary>
        /// Each method appends its fragment plus one trailing space, in call order, with no grammar
        /// checks. Build does not reset the builder, so reusing it keeps appending.
        /// </summary>
        private readonly StringBuilder _query = new StringBuilder();
        private const string SETWITHSPACE = "SET ";

        #region Insert
        
        /// <summary>
        /// Generates the "INSERT INTO" clause of a SQLite query.
        /// </summary>
        /// <param name="table">The table to insert into.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if table is null or whitespace.</exception>
        public SqliteQueryBuilder InsertInto(string table)
        {
            // Identifiers are inserted exactly as given, with no quoting.
            CommonUtils.ValidateParam(table, nameof(table));
            _query.Append("INSERT INTO " + table + " ");
            return this;
        }

        /// <summary>
        /// Generates the "INSERT OR REPLACE INTO" clause of a SQLite query.
        /// </summary>
        /// <param name="table">The table to insert into or replace.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if table is null or whitespace.</exception>
        public SqliteQueryBuilder InsertOrReplaceInto(string table)
        {
            CommonUtils.ValidateParam(table, nameof(table));
            _query.Append("INSERT OR REPLACE INTO " + table + " ");
            return this;
        }
        #endregion

        #region Update / Delete

        /// <summary>
        /// Generates the "UPDATE" clause of a SQLite query.
        /// </summary>
        /// <param name="table">The table to update.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if table is null or whitespace.</exception>
        public SqliteQueryBuilder Update(string table)
        {
            CommonUtils.ValidateParam(table, nameof(table));
            _query.Append("UPDATE " + table + " ");
            return this;
        }

        /// <summary>
        /// Generates the "DELETE FROM" clause of a SQLite query.
        /// </summary>
        /// <param name="table">The table to delete from.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if table is null or whitespace.</exception>
        public SqliteQueryBuilder DeleteFrom(string table)
        {
            CommonUtils.ValidateParam(table, nameof(table));
            _query.Append("DELETE FROM " + table + " ");
            return this;
        }
        #endregion

        #region Select

        /// <summary>
        /// Generates the "SELECT" clause of a SQLite query.
        /// </summary>
        /// <param name="columns">The columns to select.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if columns is null or empty.</exception>
        public SqliteQueryBuilder Select(params string[] columns)
        {
            CommonUtils.ValidateParam(columns, nameof(columns));
            _query.Append("SELECT " + columns.ToCommaSeparatedString() + " ");
            return this;
        }

        /// <summary>
        /// Generates the "SELECT COUNT(*)" clause of a SQLite query.
        /// </summary>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder SelectCount()
        {
            _query.Append("SELECT COUNT(*) ");
            return this;
        }

        /// <summary>
        /// Generates the "SELECT *" clause of a SQLite query.
        /// </summary>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder SelectAll()
        {
            _query.Append("SELECT * ");
            return this;
        }
        #endregion

        #region Columns / Values

        /// <summary>
        /// Generates the column list clause of a SQLite query.
        /// </summary>
        /// <param name="columns">The columns to include.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if columns is null or empty.</exception>
        public SqliteQueryBuilder Columns(params string[] columns)
        {
            CommonUtils.ValidateParam(columns, nameof(columns));
            _query.Append("(" + columns.ToCommaSeparatedString() + ") ");
            return this;
        }

        /// <summary>
        /// Generates the "VALUES" clause of a SQLite query.
        /// </summary>
        /// <param name="values">The parameter placeholders to use as values.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if values is null or empty.</exception>
        public SqliteQueryBuilder Values(params string[] values)
        {
            CommonUtils.ValidateParam(values, nameof(values));
            _query.Append("VALUES (" + values.ToCommaSeparatedString() + ") ");
            return this;
        }
        #endregion

        #region From

        /// <summary>
        /// Generates the "FROM" clause of a SQLite query.
        /// </summary>
        /// <param name="table">The table to select from.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if table is null or whitespace.</exception>
        public SqliteQueryBuilder From(string table)
        {
            CommonUtils.ValidateParam(table, nameof(table));
            _query.Append("FROM " + table + " ");
            return this;
        }
        #endregion

        #region Where Clause

        /// <summary>
        /// Generates the "WHERE" clause of a SQLite query.
        /// </summary>
        /// <param name="condition">Optional WHERE condition (e.g., "age &gt; @age").</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder Where(string condition = null)
        {
            // With no condition only the keyword is written, and the next comparison supplies the
            // condition. For example, Where().EqualTo("a", "@a") gives "WHERE a = @a ".
            AppendCondition("WHERE", condition);
            return this;
        }
        /// <summary>
        /// Appends an "AND" clause to the query.
        /// </summary>
        /// <param name="condition">The condition to append (e.g. age &gt; @age).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder And(string condition = null)
        {
            AppendCondition("AND", condition);
            return this;
        }

        /// <summary>
        /// Appends an "OR" clause to the query.
        /// </summary>
        /// <param name="condition">The condition to append (e.g. age &gt; @age).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder Or(string condition = null)
        {
            AppendCondition("OR", condition);
            return this;
        }
        #endregion

        #region GroupBy / OrderBy / Limit / Offset

        /// <summary>
        /// Generates the "GROUP BY" clause of a SQLite query.
        /// </summary>
        /// <param name="columns">A comma-separated list of columns to group by.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if columns is null or whitespace.</exception>
        public SqliteQueryBuilder GroupBy(string columns)
        {
            CommonUtils.ValidateParam(columns, nameof(columns));
            _query.Append("GROUP BY " + columns + " ");
            return this;
        }

        /// <summary>
        /// Generates the "ORDER BY" clause of a SQLite query.
        /// </summary>
        /// <param name="columns">A comma-separated list of columns to order by.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if columns is null or whitespace.</exception>
        public SqliteQueryBuilder OrderBy(string columns)
        {
            CommonUtils.ValidateParam(columns, nameof(columns));
            _query.Append("ORDER BY " + columns + " ");
            return this;
        }

        /// <summary>
        /// Generates the "ORDER BY DESC" clause of a SQLite query.
        /// </summary>
        /// <param name="columns">A comma-separated list of columns to order by descending.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if columns is null or whitespace.</exception>
        public SqliteQueryBuilder OrderByDescending(string columns)
        {
            CommonUtils.ValidateParam(columns, nameof(columns));
            // "desc" applies only to the last column of a list. "a, b" gives "ORDER BY a, b desc",
            // which sorts a ascending.
            _query.Append("ORDER BY " + columns + " desc ");
            return this;
        }

        /// <summary>
        /// Generates the "LIMIT" clause of a SQLite query.
        /// </summary>
        /// <param name="limitPlaceHolder">The query paramterized for limit</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder Limit(string limitPlaceHolder)
        {
            // The placeholder is appended unchecked; null or empty leaves a bare "LIMIT".
            _query.Append("LIMIT " + limitPlaceHolder + " ");
            return this;
        }

        /// <summary>
        /// Generates the "OFFSET" clause of a SQLite query.
        /// </summary>
        /// <param name="offsetPlaceHolder">The query parameterized for offset</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder Offset(string offsetPlaceHolder)
        {
            _query.Append("OFFSET " + offsetPlaceHolder + " ");
            return this;
        }

        #endregion

        #region Comparison (LessThan, EqualTo, etc..)

        /// <summary>
        /// Appends a "column &lt; @value" clause to the query.
        /// </summary>
        /// <param name="column">The column name.</param>
        /// <param name="placeHolder">The condition to append (e.g. age &gt; @age).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder LessThan(string column, string placeHolder)
        {
            AppendRelationalClause(column, placeHolder, "<");
            return this;
        }
        /// <summary>
        /// Appends a "column &lt;= @value" clause to the query.
        /// </summary>
        /// <param name="column">The column name.</param>
        /// <param name="placeHolder">The condition to append (e.g. age &gt; @age).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder LessThanOrEqualTo(string column, string placeHolder)
        {
            AppendRelationalClause(column, placeHolder, "<=");
            return this;
        }

        /// <summary>
        /// Appends a "column &gt; @value" clause to the query.
        /// </summary>
        /// <param name="column">The column name.</param>
        /// <param name="placeHolder">The condition to append (e.g. age &gt; @age).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder GreaterThan(string column, string placeHolder)
        {
            AppendRelationalClause(column, placeHolder, ">");
            return this;
        }

        /// <summary>
        /// Appends a "column &gt;= @value" clause to the query.
        /// </summary>
        /// <param name="column">The column name.</param>
        /// <param name="placeHolder">The condition to append (e.g. age &gt; @age).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder GreaterThanOrEqualTo(string column, string placeHolder)
        {
            AppendRelationalClause(column, placeHolder, ">=");
            return this;
        }

        /// <summary>
        /// Appends a "column = @value" clause to the query.
        /// </summary>
        /// <param name="column">The column name.</param>
        /// <param name="placeHolder">The condition to append (e.g. age &gt; @age).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder EqualTo(string column, string placeHolder)
        {
            AppendRelationalClause(column, placeHolder, "=");
            return this;
        }

        /// <summary>
        /// Appends a "column &lt;&gt; @value" clause to the query.
        /// </summary>
        /// <param name="column">The column name.</param>
        /// <param name="placeHolder">The condition to append (e.g. age &gt; @age).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder NotEqualTo(string column, string placeHolder)
        {
            AppendRelationalClause(column, placeHolder, "<>");
            return this;
        }

        /// <summary>
        /// Appends a LIKE clause with pattern input to the query.
        /// </summary>
        /// <param name="column">The column name.</param>
        /// <param name="pattern">The pattern match to append (e.g. %foo%).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder Like(string column, string pattern)
        {
            // The pattern is inserted verbatim, so it must be a placeholder or an already quoted
            // literal.
            AppendRelationalClause(column, pattern, "LIKE");
            return this;
        }
        #endregion

        #region Set / SetAnother
        /// <summary>
        /// Appends a "SET" clause to the query.
        /// </summary>
        /// <param name="setClause">The SET clause (e.g. x1 = @x1).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder Set(string setClause)
        {
            CommonUtils.ValidateParam(setClause, nameof(setClause));
            _query.Append(SETWITHSPACE + setClause + " ");
            return this;
        }
        /// <summary>
        /// Appends a "SET" clause to the query.
        /// </summary>
        /// <param name="setClauses">The SET clauses (e.g. x1 = @x1, x2 = @x2, x3 = @x3).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder Set(params string[] setClauses)
        {
            // For example, Set("a = @a", "b = @b") gives "SET a = @a, b = @b ".
            CommonUtils.ValidateParam(setClauses, nameof(setClauses));
            _query.Append(SETWITHSPACE);
            _query.Append(string.Join(", ", setClauses));
            _query.Append(" ");
            return this;
        }
        /// <summary>
        /// Appends another "SET" clause to the query.
        /// </summary>
        /// <param name="setClause">The SET clause (e.g. x1 = @x1).</param>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder SetAnother(string setClause)
        {
            // This relies on the previous fragment ending in one space, which it removes before
            // continuing the list. After Set("a = @a"), SetAnother("b = @b") gives "SET a = @a, b
            // = @b ". On an empty builder, Remove gets index -1 and throws.
            CommonUtils.ValidateParam(setClause, nameof(setClause));

            // Remove the trailing space
            _query.Remove(_query.Length - 1, 1);

            // Append the new SET clause with a comma separator
            _query.Append(", " + setClause + " ");
            return this;
        }

        

        /// <summary>
        /// Appends an IN clause to the query with a list of parameterized placeholders.
        /// </summary>
        /// <param name="column">The column to match against.</param>
        /// <param name="urlList">The entries to place in the IN list as given.</param>
        /// <returns>The query builder instance.</returns>
        /// <exception cref="System.ArgumentException">Thrown if urlList is null or empty.</exception>
        public SqliteQueryBuilder In(string column, string[] urlList)
        {
            CommonUtils.ValidateParam(urlList, nameof(urlList));
            // Entries are joined verbatim with null as empty and no quoting, so callers supply
            // placeholders or literals. For example, ("@u0", "@u1") gives "url IN (@u0,@u1)".
            // Unlike the other fragments, no trailing space is added.
            string stringList = string.Join(",", urlList.Select(url => url ?? string.Empty));

            _query.Append(column + " IN (" + stringList + ")");
            return this;
        }
        /// <summary>
        /// Returns the built query string.
        /// </summary>
        /// <returns>The SQLite query string.</returns>
        public string Build()
        {
            // Trim drops the trailing space left by the last fragment.
            return _query.ToString().Trim();
        }

        /// <summary>
        /// Appends an open parenthesis to the query for nested conditions.
        /// </summary>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder OpenBracket()
        {
            // No space follows "(", so OpenBracket then EqualTo("a", "@a") then CloseBracket gives
            // "(a = @a) ".
            _query.Append("(");
            return this;
        }

        /// <summary>
        /// Appends a close parenthesis to the query.
        /// </summary>
        /// <returns>The query builder instance.</returns>
        public SqliteQueryBuilder CloseBracket()
        {
            _query.Append(") ");
            return this;
        }
        #endregion
        
        #region JS Query Builder Helpers
        /// <summary>
        /// Adds a condition like WHERE {column} = {value}.
        /// </summary>
        public SqliteQueryBuilder WhereEquals(string column, object value)
        {
            if (value == null)
            {
                // A null value becomes "WHERE col IS NULL", because "= NULL" never matches a row
                // in SQL.
                Where();
                AppendRelationalClause(column, "NULL", "IS");
                return this;
            }
            // The value is inlined as a literal, not bound as a parameter; ToSqlLiteral doubles
            // any single quotes.
            return Where().EqualTo(column, ToSqlLiteral(value));
        }

        /// <summary>
        /// Adds a condition like {column} = {param}.
        /// </summary>
        public SqliteQueryBuilder Equals(string column, string placeHolder)
        {
            // This overload takes two strings, so it sits alongside object.Equals(object) rather
            // than replacing it.
            return EqualTo(column, placeHolder);
        }

        /// <summary>
        /// Adds a SET clause like SET {column} = {param}, {column} = {param}.
        /// </summary>
        public SqliteQueryBuilder SetColumns(params (string Column, string ParameterPlaceholder)[] assignments)
        {
            // Select is lazy, so this validation runs while string.Join enumerates below, after
            // "SET " has already been appended.
            var assignmentStrings = assignments.Select(a =>
            {
                CommonUtils.ValidateParam(a.Column, nameof(a.Column));
                CommonUtils.ValidateParam(a.ParameterPlaceholder, nameof(a.ParameterPlaceholder));
                return $"{a.Column} = {a.ParameterPlaceholder}";
            });

            _query.Append(SETWITHSPACE);
            _query.Append(string.Join(", ", assignmentStrings));
            _query.Append(" ");
            return this;
        }
        #endregion
        #region Private Helpers

        private void AppendCondition(string prefix, string condition = null)
        {
            CommonUtils.ValidateParam(prefix, nameof(prefix));
            // For example, ("AND", "b = @b") gives "AND b = @b ".
            _query.Append(condition == null ? prefix + " " : $"{prefix} {condition} ");
        }

        /// <summary>
        /// Bools become 1 or 0. Numbers use invariant culture, so 1.5 is written "1.5" whatever the
        /// machine locale.
        /// </summary>
        private static string ToSqlLiteral(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "1" : "0";
                case sbyte _: case byte _: case short _: case ushort _: case int _:
                case uint _: case long _: case ulong _: case float _: case double _: case decimal _:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                default:
                    // Everything else is written as invariant text in single quotes with inner
                    // quotes doubled. For example, O'Brien becomes 'O''Brien'.
                    return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
            }
        }

        private void AppendRelationalClause(string column, string placeHolderOrPattern, string operation)
        {
            CommonUtils.ValidateParam(column, nameof(column));
            CommonUtils.ValidateParam(placeHolderOrPattern, nameof(placeHolderOrPattern));

            // For example, ("age", "@age", ">") gives "age > @age ".
            _query.Append($"{column} {operation} {placeHolderOrPattern} ");
        }
        #endregion
    }
}
