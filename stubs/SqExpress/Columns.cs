// Stands in for SqExpress (not served): typed table columns, reading them from a data record, comparing them with values.
using System;
using System.Globalization;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select.SelectItems;
using SqExpress.Syntax.Value;
using SqExpress.Utils;

namespace SqExpress
{
    /// <summary>One row of a result set, read by column name or position.</summary>
    public interface ISqDataRecordReader
    {
        bool IsDBNull(string name);

        object GetValue(string name);

        object GetValue(int ordinal);
    }

    public abstract class TableColumn : ExprColumn
    {
        internal TableColumn(TableBase table, string name, string sqlType, bool isNullable, ColumnMeta columnMeta)
        {
            Table = table;
            ColumnName = new ExprColumnName(name);
            SqlType = sqlType;
            IsNullable = isNullable;
            ColumnMeta = columnMeta;
        }

        public TableBase Table { get; }

        public string SqlType { get; }

        public bool IsNullable { get; }

        public ColumnMeta ColumnMeta { get; }

        public ExprAliasedColumn As(string alias) => new ExprAliasedColumn(this, new ExprColumnAlias(alias));

        /// <summary>This column read from another source (a derived table or CTE alias) by its name.</summary>
        public ExprColumn WithSource(IExprColumnSource source) => new ExprColumn(source, ColumnName);

        /// <summary>The value of this column in the record as text (null for NULL).</summary>
        public string ReadAsString(ISqDataRecordReader record)
            => record.IsDBNull(ColumnName.Name) ? null : Convert.ToString(record.GetValue(ColumnName.Name), CultureInfo.InvariantCulture);

        internal override void Write(SqlWriter writer) => writer.Column(this);
    }

    /// <summary>A column whose values are of the CLR type T.</summary>
    public abstract class TableColumn<T> : TableColumn
    {
        internal TableColumn(TableBase table, string name, string sqlType, bool isNullable, ColumnMeta columnMeta)
            : base(table, name, sqlType, isNullable, columnMeta)
        {
        }

        public T Read(ISqDataRecordReader record) => Read(record, ColumnName.Name);

        public T Read(ISqDataRecordReader record, string name) => Convert(record.GetValue(name), name);

        public T Read(ISqDataRecordReader record, int ordinal) => Convert(record.GetValue(ordinal), "#" + ordinal);

        public static ExprBooleanEq operator ==(TableColumn<T> column, T value) => new ExprBooleanEq(column, ExprLiteral.Of(value));

        public static ExprBooleanEq operator !=(TableColumn<T> column, T value) => new ExprBooleanNotEq(column, ExprLiteral.Of(value));

        private T Convert(object value, string name)
        {
            if (value is null || value is DBNull)
            {
                if (IsNullable)
                {
                    return default;
                }
                throw new InvalidOperationException($"Column {name} of {Table.TableName} is not nullable but the record holds NULL.");
            }
            if (value is T typed)
            {
                return typed;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(DateTimeOffset) && value is DateTime dateTime)
            {
                return (T)(object)new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc));
            }
            if (type == typeof(Guid))
            {
                return (T)(object)Guid.Parse(value.ToString());
            }
            return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public sealed class BooleanTableColumn : TableColumn<bool> { internal BooleanTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class NullableBooleanTableColumn : TableColumn<bool?> { internal NullableBooleanTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class Int16TableColumn : TableColumn<short> { internal Int16TableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class Int32TableColumn : TableColumn<int> { internal Int32TableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class NullableInt32TableColumn : TableColumn<int?> { internal NullableInt32TableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class Int64TableColumn : TableColumn<long> { internal Int64TableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class NullableInt64TableColumn : TableColumn<long?> { internal NullableInt64TableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class DoubleTableColumn : TableColumn<double> { internal DoubleTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class DecimalTableColumn : TableColumn<decimal> { internal DecimalTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class GuidTableColumn : TableColumn<Guid> { internal GuidTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class DateTimeTableColumn : TableColumn<DateTime> { internal DateTimeTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class NullableDateTimeTableColumn : TableColumn<DateTime?> { internal NullableDateTimeTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class DateTimeOffsetTableColumn : TableColumn<DateTimeOffset> { internal DateTimeOffsetTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class NullableDateTimeOffsetTableColumn : TableColumn<DateTimeOffset?> { internal NullableDateTimeOffsetTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class NullableByteArrayTableColumn : TableColumn<byte[]> { internal NullableByteArrayTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class StringTableColumn : TableColumn<string> { internal StringTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
    public sealed class NullableStringTableColumn : TableColumn<string> { internal NullableStringTableColumn(TableBase t, string n, string s, bool u, ColumnMeta m) : base(t, n, s, u, m) { } }
}
