// Stands in for SqExpress (not served): table descriptors, aliases, column metadata and indexes.
using System;
using System.Collections.Generic;
using SqExpress.Syntax.Type;
using SqExpress.Syntax.Value;

namespace SqExpress
{
    /// <summary>Alias of a table in a query: Auto (A0, A1, ... given at export) or Empty (no alias).</summary>
    public sealed class Alias
    {
        private Alias(bool isAuto)
        {
            IsAuto = isAuto;
        }

        public static Alias Auto { get; } = new Alias(true);

        public static Alias Empty { get; } = new Alias(false);

        public bool IsAuto { get; }

        /// <summary>A named alias, written as it is.</summary>
        public string Name { get; private init; }

        public static implicit operator Alias(string name) => name == null ? Auto : new Alias(false) { Name = name };
    }

    /// <summary>A table (or view) of the database: schema, name, alias, columns and indexes.</summary>
    public abstract class TableBase : Syntax.Select.IExprTableSource
    {
        private readonly List<TableColumn> columns = new List<TableColumn>();
        private readonly List<(bool Unique, IndexMetaColumn[] Columns)> indexes = new List<(bool, IndexMetaColumn[])>();

        protected TableBase(string schema, string name, Alias alias)
        {
            Schema = schema;
            TableName = name;
            Alias = alias ?? Alias.Auto;
        }

        public string Schema { get; }

        public string TableName { get; }

        public Alias Alias { get; }

        public IReadOnlyList<TableColumn> Columns => columns;

        public IReadOnlyList<(bool Unique, IndexMetaColumn[] Columns)> Indexes => indexes;

        protected void AddIndex(params IndexMetaColumn[] indexColumns) => indexes.Add((false, indexColumns));

        /// <summary>
        /// Recorded exactly like AddIndex (false means non-unique), so a clustered index can't be
        /// told apart here. SqExpress itself marks such an index as clustered in its index
        /// metadata.
        /// </summary>
        protected void AddClusteredIndex(params IndexMetaColumn[] indexColumns) => indexes.Add((false, indexColumns));

        protected void AddUniqueIndex(params IndexMetaColumn[] indexColumns) => indexes.Add((true, indexColumns));

        private TColumn Add<TColumn>(TColumn column) where TColumn : TableColumn
        {
            columns.Add(column);
            return column;
        }

        protected BooleanTableColumn CreateBooleanColumn(string name, ColumnMeta columnMeta = null) => Add(new BooleanTableColumn(this, name, "bit", false, columnMeta));
        protected NullableBooleanTableColumn CreateNullableBooleanColumn(string name, ColumnMeta columnMeta = null) => Add(new NullableBooleanTableColumn(this, name, "bit", true, columnMeta));
        protected Int16TableColumn CreateInt16Column(string name, ColumnMeta columnMeta = null) => Add(new Int16TableColumn(this, name, "smallint", false, columnMeta));
        protected Int32TableColumn CreateInt32Column(string name, ColumnMeta columnMeta = null) => Add(new Int32TableColumn(this, name, "int", false, columnMeta));
        protected NullableInt32TableColumn CreateNullableInt32Column(string name, ColumnMeta columnMeta = null) => Add(new NullableInt32TableColumn(this, name, "int", true, columnMeta));
        protected Int64TableColumn CreateInt64Column(string name, ColumnMeta columnMeta = null) => Add(new Int64TableColumn(this, name, "bigint", false, columnMeta));
        protected NullableInt64TableColumn CreateNullableInt64Column(string name, ColumnMeta columnMeta = null) => Add(new NullableInt64TableColumn(this, name, "bigint", true, columnMeta));
        protected DoubleTableColumn CreateDoubleColumn(string name, ColumnMeta columnMeta = null) => Add(new DoubleTableColumn(this, name, "float", false, columnMeta));
        protected DecimalTableColumn CreateDecimalColumn(string name, DecimalPrecisionScale precisionScale = null, ColumnMeta columnMeta = null)
            => Add(new DecimalTableColumn(this, name, precisionScale == null ? "decimal" : $"decimal({precisionScale.Precision},{precisionScale.Scale})", false, columnMeta));
        protected GuidTableColumn CreateGuidColumn(string name, ColumnMeta columnMeta = null) => Add(new GuidTableColumn(this, name, "uniqueidentifier", false, columnMeta));
        protected DateTimeTableColumn CreateDateTimeColumn(string name, ColumnMeta columnMeta = null) => Add(new DateTimeTableColumn(this, name, "datetime", false, columnMeta));
        protected NullableDateTimeTableColumn CreateNullableDateTimeColumn(string name, ColumnMeta columnMeta = null) => Add(new NullableDateTimeTableColumn(this, name, "datetime", true, columnMeta));
        protected DateTimeOffsetTableColumn CreateDateTimeOffsetColumn(string name, ColumnMeta columnMeta = null) => Add(new DateTimeOffsetTableColumn(this, name, "datetimeoffset", false, columnMeta));
        protected NullableDateTimeOffsetTableColumn CreateNullableDateTimeOffsetColumn(string name, ColumnMeta columnMeta = null) => Add(new NullableDateTimeOffsetTableColumn(this, name, "datetimeoffset", true, columnMeta));
        protected NullableByteArrayTableColumn CreateNullableByteArrayColumn(string name, int? size = null, ColumnMeta columnMeta = null) => Add(new NullableByteArrayTableColumn(this, name, $"varbinary({size?.ToString() ?? "max"})", true, columnMeta));
        protected NullableStringTableColumn CreateNullableXmlColumn(string name, ColumnMeta columnMeta = null) => Add(new NullableStringTableColumn(this, name, "xml", true, columnMeta));

        protected StringTableColumn CreateStringColumn(string name, int? size = null, bool isUnicode = false, bool isFixed = false, ColumnMeta columnMeta = null)
            => Add(new StringTableColumn(this, name, StringType(size, isUnicode, isFixed), false, columnMeta));

        protected NullableStringTableColumn CreateNullableStringColumn(string name, int? size = null, bool isUnicode = false, bool isFixed = false, ColumnMeta columnMeta = null)
            => Add(new NullableStringTableColumn(this, name, StringType(size, isUnicode, isFixed), true, columnMeta));

        private static string StringType(int? size, bool isUnicode, bool isFixed)
            => (isUnicode ? "n" : "") + (isFixed ? "char" : "varchar") + "(" + (size?.ToString() ?? "max") + ")";
    }

    /// <summary>A column of an index; any table column converts to one.</summary>
    public sealed class IndexMetaColumn
    {
        private IndexMetaColumn(TableColumn column)
        {
            Column = column;
        }

        public TableColumn Column { get; }

        public static implicit operator IndexMetaColumn(TableColumn column) => new IndexMetaColumn(column);
    }

    /// <summary>What a column is besides its type: primary key, identity, default value, foreign key.</summary>
    public class ColumnMeta
    {
        public bool IsPrimaryKey { get; private set; }

        public bool IsIdentity { get; private set; }

        public ExprValue Default { get; private set; }

        /// <summary>The referenced column; read lazily, since a table may reference itself.</summary>
        public Func<TableColumn> ForeignKeyColumn { get; private set; }

        public static Builder PrimaryKey() => new Builder().PrimaryKey();

        public static Builder Identity() => new Builder().Identity();

        public static Builder DefaultValue(ExprValue value) => new Builder().DefaultValue(value);

        public static Builder ForeignKey<TTable>(Func<TTable, TableColumn> column) where TTable : TableBase, new() => new Builder().ForeignKey(column);

        public sealed class Builder
        {
            private readonly ColumnMeta meta = new ColumnMeta();

            public Builder PrimaryKey() { meta.IsPrimaryKey = true; return this; }

            public Builder Identity() { meta.IsIdentity = true; return this; }

            public Builder DefaultValue(ExprValue value) { meta.Default = value; return this; }

            public Builder ForeignKey<TTable>(Func<TTable, TableColumn> column) where TTable : TableBase, new()
            {
                meta.ForeignKeyColumn = () => column(new TTable());
                return this;
            }

            public static implicit operator ColumnMeta(Builder builder) => builder.meta;
        }
    }

    /// <summary>Marks a table column as part of a generated model class.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class SqModelAttribute : Attribute
    {
        public SqModelAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace SqExpress.Syntax.Type
{
    /// <summary>Precision and scale of a decimal column.</summary>
    public sealed class DecimalPrecisionScale
    {
        public DecimalPrecisionScale(int precision, int scale)
        {
            Precision = precision;
            Scale = scale;
        }

        public int Precision { get; }

        public int Scale { get; }
    }
}
