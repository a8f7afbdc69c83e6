/*
 * Maps rows of the TblRules table to an immutable record and back for the SqExpress query library.
 * Reading has three entry points, by plain column name, by prefixed alias or by ordinal position,
 * and each needs its select list built the matching way: GetColumns for the first and third,
 * GetColumnsWithPrefix for the second. Writing goes through the mapping methods, which pair target
 * columns with source properties. Two private singleton adapters expose these static methods
 * through SqExpress's reader and updater interfaces, reached by GetReader and GetUpdater.
 */
using SqExpress;
using SqExpress.QueryBuilders.RecordSetter;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select.SelectItems;
using Dratavo.IoT.ManagementServer.DataStructures.SqTables;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqModels
{
    public class SqRulesEfDto
    {
        /// <summary>
        /// Assigns the ten arguments straight to get-only properties with no checks, so nulls pass
        /// through unchanged; the Read methods and every With method call it positionally, so
        /// reordering parameters would silently swap same-typed values such as Id and CreatedBy or
        /// Name and Description.
        /// </summary>
        public SqRulesEfDto(int id, string name, string description ,int ruleType ,DateTimeOffset creationDate ,int createdBy ,DateTimeOffset? lastFired ,bool? lastTransitionEval ,string lastEvaluationPassedDeviceIds ,bool isActive)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.RuleType = ruleType;
            this.CreationDate = creationDate;
            this.CreatedBy = createdBy;
            this.LastFired = lastFired;
            this.LastTransitionEval = lastTransitionEval;
            this.LastEvaluationPassedDeviceIds = lastEvaluationPassedDeviceIds;
            this.IsActive = isActive;
        }

        /// <summary>
        /// Reads each column under its own unprefixed name, so the record must come from a select
        /// list using plain names, as GetColumns builds; the argument order must match the
        /// constructor.
        /// </summary>
        public static SqRulesEfDto Read(ISqDataRecordReader record, TblRules table)
        {
            return new SqRulesEfDto(
                table.Id.Read(record),
                table.Name.Read(record),
                table.Description.Read(record),
                table.RuleType.Read(record),
                table.CreationDate.Read(record),
                table.CreatedBy.Read(record),
                table.LastFired.Read(record),
                table.LastTransitionEval.Read(record),
                table.LastEvaluationPassedDeviceIds.Read(record),
                table.IsActive.Read(record)
            );
        }

        /// <summary>
        /// Looks each value up under prefix plus the column name, the same alias
        /// GetColumnsWithPrefix builds, so one record can hold several tables' columns without name
        /// clashes; with prefix "r_" and a column named IsActive, the value is read from
        /// r_IsActive.
        /// </summary>
        public static SqRulesEfDto ReadWithPrefix(ISqDataRecordReader record, TblRules table, string prefix)
        {
            return new SqRulesEfDto(
                table.Id.Read(record, prefix + table.Id.ColumnName.Name),
                table.Name.Read(record, prefix + table.Name.ColumnName.Name),
                table.Description.Read(record, prefix + table.Description.ColumnName.Name),
                table.RuleType.Read(record, prefix + table.RuleType.ColumnName.Name),
                table.CreationDate.Read(record, prefix + table.CreationDate.ColumnName.Name),
                table.CreatedBy.Read(record, prefix + table.CreatedBy.ColumnName.Name),
                table.LastFired.Read(record, prefix + table.LastFired.ColumnName.Name),
                table.LastTransitionEval.Read(record, prefix + table.LastTransitionEval.ColumnName.Name),
                table.LastEvaluationPassedDeviceIds.Read(record, prefix + table.LastEvaluationPassedDeviceIds.ColumnName.Name),
                table.IsActive.Read(record, prefix + table.IsActive.ColumnName.Name)
            );
        }

        /// <summary>
        /// Reads by position instead of name: column i of GetColumns sits at offset + i, so the ten
        /// columns must be selected together and in exactly that order; with offset 4, Id comes
        /// from position 4, CreationDate from 8 and IsActive from 13.
        /// </summary>
        public static SqRulesEfDto ReadOrdinal(ISqDataRecordReader record, TblRules table, int offset)
        {
            return new SqRulesEfDto(
                table.Id.Read(record, offset),
                table.Name.Read(record, offset + 1),
                table.Description.Read(record, offset + 2),
                table.RuleType.Read(record, offset + 3),
                table.CreationDate.Read(record, offset + 4),
                table.CreatedBy.Read(record, offset + 5),
                table.LastFired.Read(record, offset + 6),
                table.LastTransitionEval.Read(record, offset + 7),
                table.LastEvaluationPassedDeviceIds.Read(record, offset + 8),
                table.IsActive.Read(record, offset + 9)
            );
        }

        public int Id { get; }

        public string Name { get; }

        public string Description { get; }

        public int RuleType { get; }

        public DateTimeOffset CreationDate { get; }

        public int CreatedBy { get; }

        public DateTimeOffset? LastFired { get; }

        public bool? LastTransitionEval { get; }

        public string LastEvaluationPassedDeviceIds { get; }

        public bool IsActive { get; }

        /// <summary>
        /// Each With method returns a new instance with one value replaced and the other nine
        /// copied, leaving the original unchanged; calls chain, as in
        /// dto.WithName(n).WithIsActive(false).
        /// </summary>
        public SqRulesEfDto WithId(int id)
        {
            return new(id, this.Name, this.Description, this.RuleType, this.CreationDate, this.CreatedBy, this.LastFired, this.LastTransitionEval, this.LastEvaluationPassedDeviceIds, this.IsActive);
        }

        public SqRulesEfDto WithName(string name)
        {
            return new(this.Id, name, this.Description, this.RuleType, this.CreationDate, this.CreatedBy, this.LastFired, this.LastTransitionEval, this.LastEvaluationPassedDeviceIds, this.IsActive);
        }

        public SqRulesEfDto WithDescription(string description)
        {
            return new(this.Id, this.Name, description, this.RuleType, this.CreationDate, this.CreatedBy, this.LastFired, this.LastTransitionEval, this.LastEvaluationPassedDeviceIds, this.IsActive);
        }

        public SqRulesEfDto WithRuleType(int ruleType)
        {
            return new(this.Id, this.Name, this.Description, ruleType, this.CreationDate, this.CreatedBy, this.LastFired, this.LastTransitionEval, this.LastEvaluationPassedDeviceIds, this.IsActive);
        }

        public SqRulesEfDto WithCreationDate(DateTimeOffset creationDate)
        {
            return new(this.Id, this.Name, this.Description, this.RuleType, creationDate, this.CreatedBy, this.LastFired, this.LastTransitionEval, this.LastEvaluationPassedDeviceIds, this.IsActive);
        }

        public SqRulesEfDto WithCreatedBy(int createdBy)
        {
            return new(this.Id, this.Name, this.Description, this.RuleType, this.CreationDate, createdBy, this.LastFired, this.LastTransitionEval, this.LastEvaluationPassedDeviceIds, this.IsActive);
        }

        public SqRulesEfDto WithLastFired(DateTimeOffset? lastFired)
        {
            return new(this.Id, this.Name, this.Description, this.RuleType, this.CreationDate, this.CreatedBy, lastFired, this.LastTransitionEval, this.LastEvaluationPassedDeviceIds, this.IsActive);
        }

        public SqRulesEfDto WithLastTransitionEval(bool? lastTransitionEval)
        {
            return new(this.Id, this.Name, this.Description, this.RuleType, this.CreationDate, this.CreatedBy, this.LastFired, lastTransitionEval, this.LastEvaluationPassedDeviceIds, this.IsActive);
        }

        public SqRulesEfDto WithLastEvaluationPassedDeviceIds(string lastEvaluationPassedDeviceIds)
        {
            return new(this.Id, this.Name, this.Description, this.RuleType, this.CreationDate, this.CreatedBy, this.LastFired, this.LastTransitionEval, lastEvaluationPassedDeviceIds, this.IsActive);
        }

        public SqRulesEfDto WithIsActive(bool isActive)
        {
            return new(this.Id, this.Name, this.Description, this.RuleType, this.CreationDate, this.CreatedBy, this.LastFired, this.LastTransitionEval, this.LastEvaluationPassedDeviceIds, isActive);
        }

        /// <summary>
        /// Lists the ten columns in the same order as the constructor parameters and ReadOrdinal's
        /// offsets, which the ordinal reader depends on; IsNull walks this same list.
        /// </summary>
        public static TableColumn[] GetColumns(TblRules table)
        {
            return new TableColumn[]
            {
                table.Id,
                table.Name,
                table.Description,
                table.RuleType,
                table.CreationDate,
                table.CreatedBy,
                table.LastFired,
                table.LastTransitionEval,
                table.LastEvaluationPassedDeviceIds,
                table.IsActive,
            };
        }

        /// <summary>
        /// Aliases every column as prefix plus its name, producing exactly the names ReadWithPrefix
        /// and IsNullWithPrefix look up, in GetColumns order.
        /// </summary>
        public static ExprAliasedColumn[] GetColumnsWithPrefix(TblRules table, string prefix)
        {
            return new ExprAliasedColumn[]
            {
                table.Id.As(prefix + table.Id.ColumnName.Name),
                table.Name.As(prefix + table.Name.ColumnName.Name),
                table.Description.As(prefix + table.Description.ColumnName.Name),
                table.RuleType.As(prefix + table.RuleType.ColumnName.Name),
                table.CreationDate.As(prefix + table.CreationDate.ColumnName.Name),
                table.CreatedBy.As(prefix + table.CreatedBy.ColumnName.Name),
                table.LastFired.As(prefix + table.LastFired.ColumnName.Name),
                table.LastTransitionEval.As(prefix + table.LastTransitionEval.ColumnName.Name),
                table.LastEvaluationPassedDeviceIds.As(prefix + table.LastEvaluationPassedDeviceIds.ColumnName.Name),
                table.IsActive.As(prefix + table.IsActive.ColumnName.Name),
            };
        }

        /// <summary>
        /// Returns false at the first column holding a value and true only when all ten are DB
        /// null, which tells an absent row, such as the unmatched side of an outer join, apart from
        /// a row whose nullable columns like LastFired just happen to be null.
        /// </summary>
        public static bool IsNull(ISqDataRecordReader record, TblRules table)
        {
            foreach (TableColumn column in GetColumns(table))
            {
                if (!record.IsDBNull(column.ColumnName.Name))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same all-null test over the aliased names, so it must get the prefix the select list was
        /// built with.
        /// </summary>
        public static bool IsNullWithPrefix(ISqDataRecordReader record, TblRules table, string prefix)
        {
            foreach (ExprAliasedColumn column in GetColumnsWithPrefix(table, prefix))
            {
                if (!record.IsDBNull(column.Alias.Name))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Pairs nine target columns with source properties; Id is not among them, so the Id column
        /// receives no value from the record through this mapping.
        /// </summary>
        public static IRecordSetterNext GetMapping(IDataMapSetter<TblRules, SqRulesEfDto> s)
        {
            return s.Set(s.Target.Name, s.Source.Name)
                    .Set(s.Target.Description, s.Source.Description)
                    .Set(s.Target.RuleType, s.Source.RuleType)
                    .Set(s.Target.CreationDate, s.Source.CreationDate)
                    .Set(s.Target.CreatedBy, s.Source.CreatedBy)
                    .Set(s.Target.LastFired, s.Source.LastFired)
                    .Set(s.Target.LastTransitionEval, s.Source.LastTransitionEval)
                    .Set(s.Target.LastEvaluationPassedDeviceIds, s.Source.LastEvaluationPassedDeviceIds)
                    .Set(s.Target.IsActive, s.Source.IsActive);
        }

        /// <summary>
        /// Maps Id alone, which the updater interface takes as its key mapping, kept apart from the
        /// values GetUpdateMapping sets.
        /// </summary>
        public static IRecordSetterNext GetUpdateKeyMapping(IDataMapSetter<TblRules, SqRulesEfDto> s)
        {
            return s.Set(s.Target.Id, s.Source.Id);
        }

        /// <summary>
        /// Sets the same nine columns as GetMapping in the same order; Id is excluded, so an update
        /// through this mapping never writes a row's Id.
        /// </summary>
        public static IRecordSetterNext GetUpdateMapping(IDataMapSetter<TblRules, SqRulesEfDto> s)
        {
            return s.Set(s.Target.Name, s.Source.Name)
                    .Set(s.Target.Description, s.Source.Description)
                    .Set(s.Target.RuleType, s.Source.RuleType)
                    .Set(s.Target.CreationDate, s.Source.CreationDate)
                    .Set(s.Target.CreatedBy, s.Source.CreatedBy)
                    .Set(s.Target.LastFired, s.Source.LastFired)
                    .Set(s.Target.LastTransitionEval, s.Source.LastTransitionEval)
                    .Set(s.Target.LastEvaluationPassedDeviceIds, s.Source.LastEvaluationPassedDeviceIds)
                    .Set(s.Target.IsActive, s.Source.IsActive);
        }

        /// <summary>
        /// Stateless adapter exposing the static GetColumns, Read and ReadOrdinal through
        /// SqExpress's model reader interface with explicit implementations; it has no prefixed
        /// variant, so the prefix methods are reached only by calling them directly. The
        /// TableColumn array from GetColumns is handed back as a read-only list of ExprColumn.
        /// </summary>
        private class SqRulesEfDtoReader : ISqModelReader<SqRulesEfDto, TblRules>
        {
            public static SqRulesEfDtoReader Instance { get; } = new SqRulesEfDtoReader();

            IReadOnlyList<ExprColumn> ISqModelReader<SqRulesEfDto, TblRules>.GetColumns(TblRules table) => GetColumns(table);

            SqRulesEfDto ISqModelReader<SqRulesEfDto, TblRules>.Read(ISqDataRecordReader record, TblRules table) => Read(record, table);

            SqRulesEfDto ISqModelReader<SqRulesEfDto, TblRules>.ReadOrdinal(ISqDataRecordReader record, TblRules table, int offset) => ReadOrdinal(record, table, offset);
        }

        /// <summary>
        /// Returns the single shared reader instance created by its static property initializer.
        /// </summary>
        public static ISqModelReader<SqRulesEfDto, TblRules> GetReader()
        {
            return SqRulesEfDto.SqRulesEfDtoReader.Instance;
        }

        /// <summary>
        /// Adapter in the reader's style, forwarding GetMapping, GetUpdateKeyMapping and
        /// GetUpdateMapping to the static methods above.
        /// </summary>
        private class SqRulesEfDtoUpdater : ISqModelUpdaterKey<SqRulesEfDto, TblRules>
        {
            public static SqRulesEfDtoUpdater Instance { get; } = new SqRulesEfDtoUpdater();

            IRecordSetterNext ISqModelUpdater<SqRulesEfDto, TblRules>.GetMapping(IDataMapSetter<TblRules, SqRulesEfDto> dataMapSetter) => GetMapping(dataMapSetter);

            IRecordSetterNext ISqModelUpdaterKey<SqRulesEfDto, TblRules>.GetUpdateKeyMapping(IDataMapSetter<TblRules, SqRulesEfDto> dataMapSetter) => GetUpdateKeyMapping(dataMapSetter);

            IRecordSetterNext ISqModelUpdaterKey<SqRulesEfDto, TblRules>.GetUpdateMapping(IDataMapSetter<TblRules, SqRulesEfDto> dataMapSetter) => GetUpdateMapping(dataMapSetter);
        }

        /// <summary>
        /// Returns the single shared updater instance; callers get the same object each time.
        /// </summary>
        public static ISqModelUpdaterKey<SqRulesEfDto, TblRules> GetUpdater()
        {
            return SqRulesEfDto.SqRulesEfDtoUpdater.Instance;
        }

        public string RuleJson { get; }

        public string TransitionStateJson { get; }
    }
}
