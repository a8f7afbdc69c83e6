/*
 * Holds one row of the property-based group mapping table as an immutable object and supplies the
 * SqExpress glue for reading and writing it. Rows come in through Read (by plain column name),
 * ReadWithPrefix (by prefixed alias) or ReadOrdinal (by position), and each passes the same
 * fifteen values to the single constructor in the same order. The select list for a query comes
 * from GetColumns or GetColumnsWithPrefix, and the query must select with the list that matches
 * the Read method later used on its rows. Writes go the other way through the setter mappings,
 * which the nested updater exposes along with a separate mapping for Id. Values change only by
 * With methods that build a copy.
 */
using System.Collections.Generic;
using SqExpress;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select.SelectItems;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqModels;

/// <summary>
/// Instances carry nothing but values and copying; all database-facing work is in static methods
/// that take the table descriptor as a parameter, so the same code works with whichever table
/// object the caller passes in.
/// </summary>
public class SqPropertyBasedGroupMappingEfDto
{
    /// <summary>
    /// Parameter order is the column order that ReadOrdinal, GetColumns, GetColumnsWithPrefix and
    /// every With method rely on; adding or moving a column means changing all of them together, or
    /// positional reads and copies will shift values into the wrong properties.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto(int id, string ipAddressFrom, string ipAddressTo, string ipAddressMask,
        int targetGroupId, bool isEnabled, string name, string fqdnMatch, int createdByUserId,
        System.DateTimeOffset creationDate, int mappingProperty, string sourceGroupIdsString, string model,
        string manufacturer, string autoNameTemplate)
    {
        Id = id;
        IpAddressFrom = ipAddressFrom;
        IpAddressTo = ipAddressTo;
        IpAddressMask = ipAddressMask;
        TargetGroupId = targetGroupId;
        IsEnabled = isEnabled;
        Name = name;
        FqdnMatch = fqdnMatch;
        CreatedByUserId = createdByUserId;
        CreationDate = creationDate;
        MappingProperty = mappingProperty;
        SourceGroupIdsString = sourceGroupIdsString;
        Model = model;
        Manufacturer = manufacturer;
        AutoNameTemplate = autoNameTemplate;
    }

    /// <summary>
    /// Reads each value through its column descriptor with no alias, the same plain names that
    /// IsNull checks, so it fits a result set selected with GetColumns(table).
    /// </summary>
    public static SqPropertyBasedGroupMappingEfDto Read(ISqDataRecordReader record,
        SqTables.TblPropertyBasedGroupMapings table)
    {
        return new SqPropertyBasedGroupMappingEfDto(table.Id.Read(record), table.IpAddressFrom.Read(record),
            table.IpAddressTo.Read(record), table.IpAddressMask.Read(record), table.TargetGroupId.Read(record),
            table.IsEnabled.Read(record), table.Name.Read(record), table.FqdnMatch.Read(record),
            table.CreatedByUserId.Read(record), table.CreationDate.Read(record), table.MappingProperty.Read(record),
            table.SourceGroupIdsString.Read(record), table.Model.Read(record), table.Manufacturer.Read(record),
            table.AutoNameTemplate.Read(record));
    }

    /// <summary>
    /// Counterpart of GetColumnsWithPrefix: each value is read from the name prefix plus column
    /// name, so both calls must get the same prefix. With prefix "m_", a column named Name is read
    /// from "m_Name". This lets columns with clashing names from different tables share one result
    /// set.
    /// </summary>
    public static SqPropertyBasedGroupMappingEfDto ReadWithPrefix(ISqDataRecordReader record,
        SqTables.TblPropertyBasedGroupMapings table, string prefix)
    {
        return new SqPropertyBasedGroupMappingEfDto(table.Id.Read(record, prefix + table.Id.ColumnName.Name),
            table.IpAddressFrom.Read(record, prefix + table.IpAddressFrom.ColumnName.Name),
            table.IpAddressTo.Read(record, prefix + table.IpAddressTo.ColumnName.Name),
            table.IpAddressMask.Read(record, prefix + table.IpAddressMask.ColumnName.Name),
            table.TargetGroupId.Read(record, prefix + table.TargetGroupId.ColumnName.Name),
            table.IsEnabled.Read(record, prefix + table.IsEnabled.ColumnName.Name),
            table.Name.Read(record, prefix + table.Name.ColumnName.Name),
            table.FqdnMatch.Read(record, prefix + table.FqdnMatch.ColumnName.Name),
            table.CreatedByUserId.Read(record, prefix + table.CreatedByUserId.ColumnName.Name),
            table.CreationDate.Read(record, prefix + table.CreationDate.ColumnName.Name),
            table.MappingProperty.Read(record, prefix + table.MappingProperty.ColumnName.Name),
            table.SourceGroupIdsString.Read(record, prefix + table.SourceGroupIdsString.ColumnName.Name),
            table.Model.Read(record, prefix + table.Model.ColumnName.Name),
            table.Manufacturer.Read(record, prefix + table.Manufacturer.ColumnName.Name),
            table.AutoNameTemplate.Read(record, prefix + table.AutoNameTemplate.ColumnName.Name));
    }

    /// <summary>
    /// Reads by position, so the select list must hold these fifteen columns next to each other in
    /// GetColumns order, starting at offset. With offset 3, Id comes from ordinal 3, IsEnabled from
    /// 8 and AutoNameTemplate from 17; any other column placed inside that range shifts every later
    /// value.
    /// </summary>
    public static SqPropertyBasedGroupMappingEfDto ReadOrdinal(ISqDataRecordReader record,
        SqTables.TblPropertyBasedGroupMapings table, int offset)
    {
        return new SqPropertyBasedGroupMappingEfDto(table.Id.Read(record, offset), table.IpAddressFrom.Read(record, offset + 1), table.IpAddressTo.Read(record, offset + 2),
            table.IpAddressMask.Read(record, offset + 3), table.TargetGroupId.Read(record, offset + 4),
            table.IsEnabled.Read(record, offset + 5), table.Name.Read(record, offset + 6),
            table.FqdnMatch.Read(record, offset + 7), table.CreatedByUserId.Read(record, offset + 8), table.CreationDate.Read(record, offset + 9),
            table.MappingProperty.Read(record, offset + 10), table.SourceGroupIdsString.Read(record, offset + 11),
            table.Model.Read(record, offset + 12), table.Manufacturer.Read(record, offset + 13), table.AutoNameTemplate.Read(record, offset + 14));
    }

    /// <summary>
    /// Every property is get-only and is set only by the constructor, so an instance keeps its
    /// values for its whole life.
    /// </summary>
    public int Id { get; }
    public string IpAddressFrom { get; }
    public string IpAddressTo { get; }
    public string IpAddressMask { get; }
    public int TargetGroupId { get; }
    public bool IsEnabled { get; }
    public string Name { get; }
    public string FqdnMatch { get; }
    public int CreatedByUserId { get; }
    public System.DateTimeOffset CreationDate { get; }
    public int MappingProperty { get; }
    public string SourceGroupIdsString { get; }
    public string Model { get; }
    public string Manufacturer { get; }
    public string AutoNameTemplate { get; }

    /// <summary>
    /// Each With method returns a new instance that differs from this one only in the named value
    /// and leaves the original as it was, so instances can be shared freely.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithId(int id)
    {
        return new SqPropertyBasedGroupMappingEfDto(id, IpAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, Name, FqdnMatch, CreatedByUserId, CreationDate, MappingProperty, SourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithIpAddressFrom(string ipAddressFrom)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, ipAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, Name, FqdnMatch, CreatedByUserId, CreationDate, MappingProperty, SourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithIpAddressTo(string ipAddressTo)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, ipAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, Name, FqdnMatch, CreatedByUserId, CreationDate, MappingProperty, SourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithIpAddressMask(string ipAddressMask)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, ipAddressMask, TargetGroupId,
            IsEnabled, Name, FqdnMatch, CreatedByUserId, CreationDate, MappingProperty, SourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithTargetGroupId(int targetGroupId)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, IpAddressMask, targetGroupId,
            IsEnabled, Name, FqdnMatch, CreatedByUserId, CreationDate, MappingProperty, SourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithIsEnabled(bool isEnabled)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            isEnabled, Name, FqdnMatch, CreatedByUserId, CreationDate, MappingProperty, SourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithName(string name)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, name, FqdnMatch, CreatedByUserId, CreationDate, MappingProperty, SourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithFqdnMatch(string fqdnMatch)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, Name, fqdnMatch, CreatedByUserId, CreationDate, MappingProperty, SourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithCreatedByUserId(int createdByUserId)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, Name, FqdnMatch, createdByUserId, CreationDate, MappingProperty, SourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithCreationDate(System.DateTimeOffset creationDate)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, Name, FqdnMatch, CreatedByUserId, creationDate, MappingProperty, SourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithMappingProperty(int mappingProperty)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, Name, FqdnMatch, CreatedByUserId, CreationDate, mappingProperty, SourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithSourceGroupIdsString(string sourceGroupIdsString)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, Name, FqdnMatch, CreatedByUserId, CreationDate, MappingProperty, sourceGroupIdsString, Model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithModel(string model)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, Name, FqdnMatch, CreatedByUserId, CreationDate, MappingProperty, SourceGroupIdsString, model,
            Manufacturer, AutoNameTemplate);
    }

    public SqPropertyBasedGroupMappingEfDto WithManufacturer(string manufacturer)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, Name, FqdnMatch, CreatedByUserId, CreationDate, MappingProperty, SourceGroupIdsString, Model,
            manufacturer, AutoNameTemplate);
    }

    /// <summary>
    /// Like the other With methods, this passes every other property back in constructor order; a
    /// misplaced argument would swap two values of the same type without any error.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithAutoNameTemplate(string autoNameTemplate)
    {
        return new SqPropertyBasedGroupMappingEfDto(Id, IpAddressFrom, IpAddressTo, IpAddressMask, TargetGroupId,
            IsEnabled, Name, FqdnMatch, CreatedByUserId, CreationDate, MappingProperty, SourceGroupIdsString, Model,
            Manufacturer, autoNameTemplate);
    }

    /// <summary>
    /// Lists the fifteen columns in constructor order; the positions that ReadOrdinal assumes
    /// follow this order, and the nested reader hands this list to SqExpress.
    /// </summary>
    public static TableColumn[] GetColumns(SqTables.TblPropertyBasedGroupMapings table)
    {
        // The array's element order is the contract with ReadOrdinal, so it must change only
        // together with the constructor.
        return new TableColumn[]
        {
            table.Id, table.IpAddressFrom, table.IpAddressTo, table.IpAddressMask, table.TargetGroupId,
            table.IsEnabled, table.Name, table.FqdnMatch, table.CreatedByUserId, table.CreationDate,
            table.MappingProperty, table.SourceGroupIdsString, table.Model, table.Manufacturer,
            table.AutoNameTemplate
        };
    }

    /// <summary>
    /// Builds the aliased select list that ReadWithPrefix and IsNullWithPrefix expect, aliasing
    /// each column as prefix plus its own name; the order matches GetColumns, so ordinal reading
    /// also lines up with it.
    /// </summary>
    public static ExprAliasedColumn[] GetColumnsWithPrefix(SqTables.TblPropertyBasedGroupMapings table, string prefix)
    {
        return new ExprAliasedColumn[]
        {
            table.Id.As(prefix + table.Id.ColumnName.Name), table.IpAddressFrom.As(prefix + table.IpAddressFrom.ColumnName.Name),
            table.IpAddressTo.As(prefix + table.IpAddressTo.ColumnName.Name),
            table.IpAddressMask.As(prefix + table.IpAddressMask.ColumnName.Name),
            table.TargetGroupId.As(prefix + table.TargetGroupId.ColumnName.Name),
            table.IsEnabled.As(prefix + table.IsEnabled.ColumnName.Name),
            table.Name.As(prefix + table.Name.ColumnName.Name), table.FqdnMatch.As(prefix + table.FqdnMatch.ColumnName.Name),
            table.CreatedByUserId.As(prefix + table.CreatedByUserId.ColumnName.Name),
            table.CreationDate.As(prefix + table.CreationDate.ColumnName.Name),
            table.MappingProperty.As(prefix + table.MappingProperty.ColumnName.Name),
            table.SourceGroupIdsString.As(prefix + table.SourceGroupIdsString.ColumnName.Name),
            table.Model.As(prefix + table.Model.ColumnName.Name),
            table.Manufacturer.As(prefix + table.Manufacturer.ColumnName.Name),
            table.AutoNameTemplate.As(prefix + table.AutoNameTemplate.ColumnName.Name)
        };
    }

    /// <summary>
    /// Returns true only when every one of the fifteen columns is DBNull, which tells a caller that
    /// the row holds no data for this table at all, as opposed to a mapping where some fields are
    /// merely empty.
    /// </summary>
    public static bool IsNull(ISqDataRecordReader record, SqTables.TblPropertyBasedGroupMapings table)
    {
        // A fresh column array is built on each call, and the check uses plain column names, the
        // same ones Read uses.
        var columns = GetColumns(table);
        foreach (var column in columns)
        {
            // One non-null column is enough to treat the row as present, so the scan stops at the
            // first such column.
            if (!record.IsDBNull(column.ColumnName.Name))
            {
                return false;
            }
        }

        // Reached only after all fifteen columns have been found to be DBNull.
        return true;
    }

    /// <summary>
    /// Same test as IsNull, but over the aliased names from GetColumnsWithPrefix, so it must be
    /// given the prefix that was used in the select.
    /// </summary>
    public static bool IsNullWithPrefix(ISqDataRecordReader record, SqTables.TblPropertyBasedGroupMapings table,
        string prefix)
    {
        var columns = GetColumnsWithPrefix(table, prefix);
        foreach (var column in columns)
        {
            // Alias.Name is prefix plus column name, the same string that ReadWithPrefix reads
            // from.
            if (!record.IsDBNull(column.Alias.Name))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Sets every column except Id from the source object, so a statement built from this mapping
    /// does not write the Id column.
    /// </summary>
    public static SqExpress.QueryBuilders.RecordSetter.IRecordSetterNext GetMapping(
        SqExpress.QueryBuilders.RecordSetter.IDataMapSetter<Dratavo.Connect.ManagementServer.DataStructures.SqTables.TblPropertyBasedGroupMapings, SqPropertyBasedGroupMappingEfDto> s)
    {
        return s
            .Set(s.Target.IpAddressFrom, s.Source.IpAddressFrom)
            .Set(s.Target.IpAddressTo, s.Source.IpAddressTo)
            .Set(s.Target.IpAddressMask, s.Source.IpAddressMask)
            .Set(s.Target.TargetGroupId, s.Source.TargetGroupId)
            .Set(s.Target.IsEnabled, s.Source.IsEnabled)
            .Set(s.Target.Name, s.Source.Name)
            .Set(s.Target.FqdnMatch, s.Source.FqdnMatch)
            .Set(s.Target.CreatedByUserId, s.Source.CreatedByUserId)
            .Set(s.Target.CreationDate, s.Source.CreationDate)
            .Set(s.Target.MappingProperty, s.Source.MappingProperty)
            .Set(s.Target.SourceGroupIdsString, s.Source.SourceGroupIdsString)
            .Set(s.Target.Model, s.Source.Model)
            .Set(s.Target.Manufacturer, s.Source.Manufacturer)
            .Set(s.Target.AutoNameTemplate, s.Source.AutoNameTemplate);
    }

    /// <summary>
    /// Maps Id alone; the updater returns it as its key mapping, next to GetUpdateMapping, which
    /// holds the other fourteen columns to write.
    /// </summary>
    public static SqExpress.QueryBuilders.RecordSetter.IRecordSetterNext GetUpdateKeyMapping(
        SqExpress.QueryBuilders.RecordSetter.IDataMapSetter<Dratavo.Connect.ManagementServer.DataStructures.SqTables.TblPropertyBasedGroupMapings, SqPropertyBasedGroupMappingEfDto> s)
    {
        return s
            .Set(s.Target.Id, s.Source.Id);
    }

    /// <summary>
    /// Same fourteen columns in the same order as GetMapping; Id stays out of both, so a column
    /// added to one list normally needs adding to the other too.
    /// </summary>
    public static SqExpress.QueryBuilders.RecordSetter.IRecordSetterNext GetUpdateMapping(
        SqExpress.QueryBuilders.RecordSetter.IDataMapSetter<Dratavo.Connect.ManagementServer.DataStructures.SqTables.TblPropertyBasedGroupMapings, SqPropertyBasedGroupMappingEfDto> s)
    {
        return s
            .Set(s.Target.IpAddressFrom, s.Source.IpAddressFrom)
            .Set(s.Target.IpAddressTo, s.Source.IpAddressTo)
            .Set(s.Target.IpAddressMask, s.Source.IpAddressMask)
            .Set(s.Target.TargetGroupId, s.Source.TargetGroupId)
            .Set(s.Target.IsEnabled, s.Source.IsEnabled)
            .Set(s.Target.Name, s.Source.Name)
            .Set(s.Target.FqdnMatch, s.Source.FqdnMatch)
            .Set(s.Target.CreatedByUserId, s.Source.CreatedByUserId)
            .Set(s.Target.CreationDate, s.Source.CreationDate)
            .Set(s.Target.MappingProperty, s.Source.MappingProperty)
            .Set(s.Target.SourceGroupIdsString, s.Source.SourceGroupIdsString)
            .Set(s.Target.Model, s.Source.Model)
            .Set(s.Target.Manufacturer, s.Source.Manufacturer)
            .Set(s.Target.AutoNameTemplate, s.Source.AutoNameTemplate);
    }

    /// <summary>
    /// Returns a shared stateless reader, so generic SqExpress reading code can take this model
    /// without a new adapter being allocated for each call.
    /// </summary>
    public static ISqModelReader<SqPropertyBasedGroupMappingEfDto, SqTables.TblPropertyBasedGroupMapings> GetReader()
    {
        return SqPropertyBasedGroupMappingEfDtoReader.Instance;
    }

    /// <summary>
    /// Returns the shared updater, which offers the full mapping, the Id mapping and the non-Id
    /// mapping through one object.
    /// </summary>
    public static ISqModelUpdaterKey<SqPropertyBasedGroupMappingEfDto, SqTables.TblPropertyBasedGroupMapings>
        GetUpdater()
    {
        return SqPropertyBasedGroupMappingEfDtoUpdater.Instance;
    }

    /// <summary>
    /// Implements the reader interface explicitly, so its members are reachable only through the
    /// interface; each one forwards to the static method of the same name, which keeps the column
    /// order in one place.
    /// </summary>
    private class SqPropertyBasedGroupMappingEfDtoReader : ISqModelReader<SqPropertyBasedGroupMappingEfDto,
        SqTables.TblPropertyBasedGroupMapings>
    {
        /// <summary>
        /// The adapter has no fields, so this single instance serves all callers.
        /// </summary>
        public static SqPropertyBasedGroupMappingEfDtoReader Instance { get; } =
            new SqPropertyBasedGroupMappingEfDtoReader();

        /// <summary>
        /// Returns the TableColumn array from GetColumns as the interface's read-only list of
        /// ExprColumn, in the same fifteen-column order.
        /// </summary>
        IReadOnlyList<ExprColumn> ISqModelReader<SqPropertyBasedGroupMappingEfDto,
            SqTables.TblPropertyBasedGroupMapings>.GetColumns(SqTables.TblPropertyBasedGroupMapings table)
        {
            return SqPropertyBasedGroupMappingEfDto.GetColumns(table);
        }

        /// <summary>
        /// Name-based reading, so the result set must carry the plain column names.
        /// </summary>
        SqPropertyBasedGroupMappingEfDto ISqModelReader<
            SqPropertyBasedGroupMappingEfDto, SqTables.TblPropertyBasedGroupMapings>.Read(ISqDataRecordReader record,
            SqTables.TblPropertyBasedGroupMapings table)
        {
            return SqPropertyBasedGroupMappingEfDto.Read(record, table);
        }

        /// <summary>
        /// Keeps ReadOrdinal's offset contract: the caller says where this model's fifteen columns
        /// start in the row.
        /// </summary>
        SqPropertyBasedGroupMappingEfDto ISqModelReader<
            SqPropertyBasedGroupMappingEfDto, SqTables.TblPropertyBasedGroupMapings>.ReadOrdinal(
            ISqDataRecordReader record, SqTables.TblPropertyBasedGroupMapings table, int offset)
        {
            return SqPropertyBasedGroupMappingEfDto.ReadOrdinal(record, table, offset);
        }
    }

    /// <summary>
    /// Exposes the three setter mappings to SqExpress update code through explicit interface
    /// members, each forwarding to the static method of the same name.
    /// </summary>
    private class SqPropertyBasedGroupMappingEfDtoUpdater :
        ISqModelUpdaterKey<SqPropertyBasedGroupMappingEfDto, SqTables.TblPropertyBasedGroupMapings>
    {
        /// <summary>
        /// Holds no state, so one shared instance is enough, as with the reader.
        /// </summary>
        public static SqPropertyBasedGroupMappingEfDtoUpdater Instance { get; } =
            new SqPropertyBasedGroupMappingEfDtoUpdater();

        /// <summary>
        /// GetMapping belongs to the base ISqModelUpdater interface, while the two methods below
        /// belong to ISqModelUpdaterKey.
        /// </summary>
        SqExpress.QueryBuilders.RecordSetter.IRecordSetterNext ISqModelUpdater<
            SqPropertyBasedGroupMappingEfDto,
            SqTables.TblPropertyBasedGroupMapings>.GetMapping(
            SqExpress.QueryBuilders.RecordSetter.IDataMapSetter<
                SqTables.TblPropertyBasedGroupMapings,
                SqPropertyBasedGroupMappingEfDto> dataMapSetter)
        {
            return SqPropertyBasedGroupMappingEfDto.GetMapping(dataMapSetter);
        }

        /// <summary>
        /// Forwards to the mapping that sets Id alone.
        /// </summary>
        SqExpress.QueryBuilders.RecordSetter.IRecordSetterNext ISqModelUpdaterKey<
            SqPropertyBasedGroupMappingEfDto,
            SqTables.TblPropertyBasedGroupMapings>.GetUpdateKeyMapping(
            SqExpress.QueryBuilders.RecordSetter.IDataMapSetter<
                SqTables.TblPropertyBasedGroupMapings,
                SqPropertyBasedGroupMappingEfDto> dataMapSetter)
        {
            return SqPropertyBasedGroupMappingEfDto.GetUpdateKeyMapping(dataMapSetter);
        }

        /// <summary>
        /// Forwards to the mapping of the fourteen columns other than Id.
        /// </summary>
        SqExpress.QueryBuilders.RecordSetter.IRecordSetterNext ISqModelUpdaterKey<
            SqPropertyBasedGroupMappingEfDto,
            SqTables.TblPropertyBasedGroupMapings>.GetUpdateMapping(
            SqExpress.QueryBuilders.RecordSetter.IDataMapSetter<
                SqTables.TblPropertyBasedGroupMapings,
                SqPropertyBasedGroupMappingEfDto> dataMapSetter)
        {
            return SqPropertyBasedGroupMappingEfDto.GetUpdateMapping(dataMapSetter);
        }
    }
}
