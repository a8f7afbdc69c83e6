/*
 * Maps rows of the TblPropertyBasedGroupMapings table to and from an immutable model through the
 * SqExpress query library. A row can be read in three ways: by each column's own name, by a
 * prefixed alias, or by position from an offset. Each way is paired with a column list
 * (GetColumns, or GetColumnsWithPrefix with the same prefix) that a query must select for the read
 * to line up. IsNull and IsNullWithPrefix let a caller detect a row whose columns are all null,
 * such as the unmatched side of an outer join. The setter mappings and the two nested singleton
 * adapters expose the same logic to SqExpress insert, update and select helpers through its model
 * interfaces.
 */
using System.Collections.Generic;
using SqExpress;
using SqExpress.QueryBuilders.RecordSetter;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select.SelectItems;
using Dratavo.IoT.ManagementServer.DataStructures.SqTables;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqModels;

/// <summary>
/// Immutable model of one mapping row: all properties are get-only, and every change goes through a
/// With method that builds a new instance.
/// </summary>
public class SqPropertyBasedGroupMappingEfDto
{
    /// <summary>
    /// Stores each argument as it is, with no validation or trimming, so null strings and any
    /// integer values pass straight through to the properties.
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
    /// Row key. The insert mapping leaves it out, and the update key mapping uses it alone to pick
    /// the row to change.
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

    /// <summary>
    /// Kept as DateTimeOffset, so the offset read from the column is part of the model value and is
    /// written back unchanged.
    /// </summary>
    public System.DateTimeOffset CreationDate { get; }

    public int MappingProperty { get; }

    /// <summary>
    /// Held as raw column text; nothing in this class splits or parses it into separate ids.
    /// </summary>
    public string SourceGroupIdsString { get; }

    public string Model { get; }

    public string Manufacturer { get; }

    public string AutoNameTemplate { get; }

    /// <summary>
    /// Reads each column by its plain column name, so the record must come from a query that
    /// selected the columns from GetColumns without aliases; a missing column makes that column's
    /// Read fail.
    /// </summary>
    public static SqPropertyBasedGroupMappingEfDto Read(ISqDataRecordReader record, TblPropertyBasedGroupMapings table)
        => new
        (
            id: table.Id.Read(record),
            ipAddressFrom: table.IpAddressFrom.Read(record),
            ipAddressTo: table.IpAddressTo.Read(record),
            ipAddressMask: table.IpAddressMask.Read(record),
            targetGroupId: table.TargetGroupId.Read(record),
            isEnabled: table.IsEnabled.Read(record),
            name: table.Name.Read(record),
            fqdnMatch: table.FqdnMatch.Read(record),
            createdByUserId: table.CreatedByUserId.Read(record),
            creationDate: table.CreationDate.Read(record),
            mappingProperty: table.MappingProperty.Read(record),
            sourceGroupIdsString: table.SourceGroupIdsString.Read(record),
            model: table.Model.Read(record),
            manufacturer: table.Manufacturer.Read(record),
            autoNameTemplate: table.AutoNameTemplate.Read(record)
        );

    /// <summary>
    /// Looks up each value under prefix plus column name, the same alias GetColumnsWithPrefix
    /// builds. For example, prefix "m_" and a column named Id gives "m_Id". Reading with a prefix
    /// different from the one used to select the columns misses every alias.
    /// </summary>
    public static SqPropertyBasedGroupMappingEfDto ReadWithPrefix(ISqDataRecordReader record, TblPropertyBasedGroupMapings table, string prefix)
        => new
        (
            id: table.Id.Read(record, prefix + table.Id.ColumnName.Name),
            ipAddressFrom: table.IpAddressFrom.Read(record, prefix + table.IpAddressFrom.ColumnName.Name),
            ipAddressTo: table.IpAddressTo.Read(record, prefix + table.IpAddressTo.ColumnName.Name),
            ipAddressMask: table.IpAddressMask.Read(record, prefix + table.IpAddressMask.ColumnName.Name),
            targetGroupId: table.TargetGroupId.Read(record, prefix + table.TargetGroupId.ColumnName.Name),
            isEnabled: table.IsEnabled.Read(record, prefix + table.IsEnabled.ColumnName.Name),
            name: table.Name.Read(record, prefix + table.Name.ColumnName.Name),
            fqdnMatch: table.FqdnMatch.Read(record, prefix + table.FqdnMatch.ColumnName.Name),
            createdByUserId: table.CreatedByUserId.Read(record, prefix + table.CreatedByUserId.ColumnName.Name),
            creationDate: table.CreationDate.Read(record, prefix + table.CreationDate.ColumnName.Name),
            mappingProperty: table.MappingProperty.Read(record, prefix + table.MappingProperty.ColumnName.Name),
            sourceGroupIdsString: table.SourceGroupIdsString.Read(record, prefix + table.SourceGroupIdsString.ColumnName.Name),
            model: table.Model.Read(record, prefix + table.Model.ColumnName.Name),
            manufacturer: table.Manufacturer.Read(record, prefix + table.Manufacturer.ColumnName.Name),
            autoNameTemplate: table.AutoNameTemplate.Read(record, prefix + table.AutoNameTemplate.ColumnName.Name)
        );

    /// <summary>
    /// Reads by position, taking offset plus a fixed index from 0 to 14 that follows the order of
    /// GetColumns. With offset 3, Id is read at ordinal 3 and AutoNameTemplate at ordinal 17.
    /// Reordering either this list or GetColumns without the other shifts every value onto the
    /// wrong column.
    /// </summary>
    public static SqPropertyBasedGroupMappingEfDto ReadOrdinal(ISqDataRecordReader record, TblPropertyBasedGroupMapings table, int offset)
        => new
        (
            id: table.Id.Read(record, offset + 0),
            ipAddressFrom: table.IpAddressFrom.Read(record, offset + 1),
            ipAddressTo: table.IpAddressTo.Read(record, offset + 2),
            ipAddressMask: table.IpAddressMask.Read(record, offset + 3),
            targetGroupId: table.TargetGroupId.Read(record, offset + 4),
            isEnabled: table.IsEnabled.Read(record, offset + 5),
            name: table.Name.Read(record, offset + 6),
            fqdnMatch: table.FqdnMatch.Read(record, offset + 7),
            createdByUserId: table.CreatedByUserId.Read(record, offset + 8),
            creationDate: table.CreationDate.Read(record, offset + 9),
            mappingProperty: table.MappingProperty.Read(record, offset + 10),
            sourceGroupIdsString: table.SourceGroupIdsString.Read(record, offset + 11),
            model: table.Model.Read(record, offset + 12),
            manufacturer: table.Manufacturer.Read(record, offset + 13),
            autoNameTemplate: table.AutoNameTemplate.Read(record, offset + 14)
        );

    /// <summary>
    /// Returns a copy that differs only in Id; the current instance is unchanged. Every With method
    /// below follows this pattern, passing all the other current property values to the
    /// constructor.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithId(int id)
        => new
        (
            id: id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    /// <summary>
    /// Copy with a new start address text; nothing checks it against IpAddressTo or IpAddressMask.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithIpAddressFrom(string ipAddressFrom)
        => new
        (
            id: Id,
            ipAddressFrom: ipAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    public SqPropertyBasedGroupMappingEfDto WithIpAddressTo(string ipAddressTo)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: ipAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    /// <summary>
    /// Copy with a new mask text, taken without any format check.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithIpAddressMask(string ipAddressMask)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: ipAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    /// <summary>
    /// Copy pointing at another target group id; nothing here checks that the group exists.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithTargetGroupId(int targetGroupId)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: targetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    /// <summary>
    /// Copy with the enabled flag replaced; this is the usual way to turn a mapping on or off
    /// without touching its other values.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithIsEnabled(bool isEnabled)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: isEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    public SqPropertyBasedGroupMappingEfDto WithName(string name)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    /// <summary>
    /// Copy with a new match text for the FQDN column, stored verbatim.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithFqdnMatch(string fqdnMatch)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: fqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    /// <summary>
    /// Copy with a new creator id. GetUpdateMapping writes this column too, so the new value
    /// reaches the row on update.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithCreatedByUserId(int createdByUserId)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: createdByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    /// <summary>
    /// Copy with a new creation date, which an update would also write back.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithCreationDate(System.DateTimeOffset creationDate)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: creationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    /// <summary>
    /// Copy with a new integer for the mapping property column; its meaning is not interpreted
    /// here.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithMappingProperty(int mappingProperty)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: mappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    /// <summary>
    /// Copy with a new raw source-group string, passed through without parsing.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithSourceGroupIdsString(string sourceGroupIdsString)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: sourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    public SqPropertyBasedGroupMappingEfDto WithModel(string model)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: model,
            manufacturer: Manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    public SqPropertyBasedGroupMappingEfDto WithManufacturer(string manufacturer)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: manufacturer,
            autoNameTemplate: AutoNameTemplate
        );

    /// <summary>
    /// Copy with a new auto-name template; the text is stored and never expanded by this class.
    /// </summary>
    public SqPropertyBasedGroupMappingEfDto WithAutoNameTemplate(string autoNameTemplate)
        => new
        (
            id: Id,
            ipAddressFrom: IpAddressFrom,
            ipAddressTo: IpAddressTo,
            ipAddressMask: IpAddressMask,
            targetGroupId: TargetGroupId,
            isEnabled: IsEnabled,
            name: Name,
            fqdnMatch: FqdnMatch,
            createdByUserId: CreatedByUserId,
            creationDate: CreationDate,
            mappingProperty: MappingProperty,
            sourceGroupIdsString: SourceGroupIdsString,
            model: Model,
            manufacturer: Manufacturer,
            autoNameTemplate: autoNameTemplate
        );

    /// <summary>
    /// Lists all 15 columns in the fixed order that ReadOrdinal depends on. The array also serves
    /// IsNull and, through the reader adapter, the SqExpress reader interface.
    /// </summary>
    public static TableColumn[] GetColumns(TblPropertyBasedGroupMapings table)
        =>
        [
            table.Id,
            table.IpAddressFrom,
            table.IpAddressTo,
            table.IpAddressMask,
            table.TargetGroupId,
            table.IsEnabled,
            table.Name,
            table.FqdnMatch,
            table.CreatedByUserId,
            table.CreationDate,
            table.MappingProperty,
            table.SourceGroupIdsString,
            table.Model,
            table.Manufacturer,
            table.AutoNameTemplate
        ];

    /// <summary>
    /// Same 15 columns in the same order, each aliased as prefix plus its column name. This lets
    /// two copies of the table appear in one select without name clashes, provided each copy uses
    /// its own prefix.
    /// </summary>
    public static ExprAliasedColumn[] GetColumnsWithPrefix(TblPropertyBasedGroupMapings table, string prefix)
        =>
        [
            table.Id.As(prefix + table.Id.ColumnName.Name),
            table.IpAddressFrom.As(prefix + table.IpAddressFrom.ColumnName.Name),
            table.IpAddressTo.As(prefix + table.IpAddressTo.ColumnName.Name),
            table.IpAddressMask.As(prefix + table.IpAddressMask.ColumnName.Name),
            table.TargetGroupId.As(prefix + table.TargetGroupId.ColumnName.Name),
            table.IsEnabled.As(prefix + table.IsEnabled.ColumnName.Name),
            table.Name.As(prefix + table.Name.ColumnName.Name),
            table.FqdnMatch.As(prefix + table.FqdnMatch.ColumnName.Name),
            table.CreatedByUserId.As(prefix + table.CreatedByUserId.ColumnName.Name),
            table.CreationDate.As(prefix + table.CreationDate.ColumnName.Name),
            table.MappingProperty.As(prefix + table.MappingProperty.ColumnName.Name),
            table.SourceGroupIdsString.As(prefix + table.SourceGroupIdsString.ColumnName.Name),
            table.Model.As(prefix + table.Model.ColumnName.Name),
            table.Manufacturer.As(prefix + table.Manufacturer.ColumnName.Name),
            table.AutoNameTemplate.As(prefix + table.AutoNameTemplate.ColumnName.Name)
        ];

    /// <summary>
    /// Returns false at the first column that holds a value and true only when all 15 are DBNull.
    /// It looks columns up by plain name, so it suits records shaped by GetColumns, not by the
    /// prefixed list.
    /// </summary>
    public static bool IsNull(ISqDataRecordReader record, TblPropertyBasedGroupMapings table)
    {
        foreach (var columnExpression in GetColumns(table))
        {
            if (!record.IsDBNull(columnExpression.ColumnName.Name))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same all-null test, but each column is looked up by its alias, prefix plus column name. It
    /// needs the same prefix that was passed to GetColumnsWithPrefix.
    /// </summary>
    public static bool IsNullWithPrefix(ISqDataRecordReader record, TblPropertyBasedGroupMapings table, string prefix)
    {
        foreach (var columnExpression in GetColumnsWithPrefix(table, prefix))
        {
            if (!record.IsDBNull(columnExpression.Alias.Name))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Maps every column except Id to the matching model property, so statements built from this
    /// mapping never write Id from the model. The other 14 columns are always written, null strings
    /// included.
    /// </summary>
    public static IRecordSetterNext GetMapping(IDataMapSetter<TblPropertyBasedGroupMapings, SqPropertyBasedGroupMappingEfDto> s)
        => s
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

    /// <summary>
    /// Supplies only Id, which SqExpress update helpers use as the key that matches model instances
    /// to existing rows.
    /// </summary>
    public static IRecordSetterNext GetUpdateKeyMapping(IDataMapSetter<TblPropertyBasedGroupMapings, SqPropertyBasedGroupMappingEfDto> s)
        => s
            .Set(s.Target.Id, s.Source.Id);

    /// <summary>
    /// Updates the same 14 columns as GetMapping. That includes CreatedByUserId and CreationDate,
    /// so an update overwrites them with whatever the model holds.
    /// </summary>
    public static IRecordSetterNext GetUpdateMapping(IDataMapSetter<TblPropertyBasedGroupMapings, SqPropertyBasedGroupMappingEfDto> s)
        => s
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

    /// <summary>
    /// Hands out the shared reader adapter, which forwards to GetColumns, Read and ReadOrdinal.
    /// </summary>
    public static ISqModelReader<SqPropertyBasedGroupMappingEfDto, TblPropertyBasedGroupMapings> GetReader()
        => SqPropertyBasedGroupMappingEfDtoReader.Instance;

    /// <summary>
    /// Hands out the shared updater adapter, which serves both the plain and the key-based updater
    /// interfaces.
    /// </summary>
    public static ISqModelUpdaterKey<SqPropertyBasedGroupMappingEfDto, TblPropertyBasedGroupMapings> GetUpdater()
        => SqPropertyBasedGroupMappingEfDtoUpdater.Instance;

    /// <summary>
    /// Adapter that implements the SqExpress reader interface by forwarding each explicit member to
    /// the static methods of the outer class. Because it holds no state, one instance serves all
    /// callers.
    /// </summary>
    private class SqPropertyBasedGroupMappingEfDtoReader : ISqModelReader<SqPropertyBasedGroupMappingEfDto, TblPropertyBasedGroupMapings>
    {
        /// <summary>
        /// Single shared instance, created once when the property's initializer runs.
        /// </summary>
        public static SqPropertyBasedGroupMappingEfDtoReader Instance { get; } = new();

        /// <summary>
        /// The TableColumn array from GetColumns is returned as a read-only list of the base column
        /// type. The order still matches the ordinals that ReadOrdinal expects.
        /// </summary>
        IReadOnlyList<ExprColumn> ISqModelReader<SqPropertyBasedGroupMappingEfDto, TblPropertyBasedGroupMapings>.GetColumns(TblPropertyBasedGroupMapings table)
            => GetColumns(table);

        /// <summary>
        /// Name-based read; the record must carry the plain column names.
        /// </summary>
        SqPropertyBasedGroupMappingEfDto ISqModelReader<SqPropertyBasedGroupMappingEfDto, TblPropertyBasedGroupMapings>.Read(ISqDataRecordReader record, TblPropertyBasedGroupMapings table)
            => Read(record, table);

        /// <summary>
        /// Position-based read; the offset is where the first of the 15 columns sits in the record.
        /// </summary>
        SqPropertyBasedGroupMappingEfDto ISqModelReader<SqPropertyBasedGroupMappingEfDto, TblPropertyBasedGroupMapings>.ReadOrdinal(ISqDataRecordReader record, TblPropertyBasedGroupMapings table, int offset)
            => ReadOrdinal(record, table, offset);
    }

    /// <summary>
    /// Adapter that implements both updater interfaces with explicit members, each forwarding to
    /// the outer static mapping methods. Holding no state, one instance is enough.
    /// </summary>
    private class SqPropertyBasedGroupMappingEfDtoUpdater :
        ISqModelUpdaterKey<SqPropertyBasedGroupMappingEfDto, TblPropertyBasedGroupMapings>,
        ISqModelUpdater<SqPropertyBasedGroupMappingEfDto, TblPropertyBasedGroupMapings>
    {
        /// <summary>
        /// Single shared instance, returned by GetUpdater under the key-based interface type.
        /// </summary>
        public static SqPropertyBasedGroupMappingEfDtoUpdater Instance { get; } = new();

        /// <summary>
        /// Plain mapping without Id, as used for inserts.
        /// </summary>
        IRecordSetterNext ISqModelUpdater<SqPropertyBasedGroupMappingEfDto, TblPropertyBasedGroupMapings>.GetMapping(IDataMapSetter<TblPropertyBasedGroupMapings, SqPropertyBasedGroupMappingEfDto> dataMapSetter)
            => GetMapping(dataMapSetter);

        /// <summary>
        /// Key part of an update: Id alone.
        /// </summary>
        IRecordSetterNext ISqModelUpdaterKey<SqPropertyBasedGroupMappingEfDto, TblPropertyBasedGroupMapings>.GetUpdateKeyMapping(IDataMapSetter<TblPropertyBasedGroupMapings, SqPropertyBasedGroupMappingEfDto> dataMapSetter)
            => GetUpdateKeyMapping(dataMapSetter);

        /// <summary>
        /// Value part of an update: the 14 non-key columns, written in the same order as
        /// GetMapping.
        /// </summary>
        IRecordSetterNext ISqModelUpdaterKey<SqPropertyBasedGroupMappingEfDto, TblPropertyBasedGroupMapings>.GetUpdateMapping(IDataMapSetter<TblPropertyBasedGroupMapings, SqPropertyBasedGroupMappingEfDto> dataMapSetter)
            => GetUpdateMapping(dataMapSetter);
    }
}
