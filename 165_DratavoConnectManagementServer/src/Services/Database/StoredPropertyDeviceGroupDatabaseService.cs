/*
 * Writes and removes per-device-group values of stored properties, identified to callers by
 * property id and device group id. Upsert builds a derived table that resolves each incoming
 * property id to its device group attribute row, then merges the result into the values table.
 * Delete matches values through the attribute and stored property tables instead. Each method
 * opens and disposes its own database from the given context.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using SqExpress;
using SqExpress.QueryBuilders.RecordSetter;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Database service for managing device group values of stored properties.
/// </summary>
public class StoredPropertyDeviceGroupDatabaseService : IStoredPropertyDeviceGroupDatabaseService
{
    /// <inheritdoc />
    public async ValueTask UpsertDeviceGroupValuesAsync(ApplicationDbContext dbContext, IReadOnlyList<StoredPropertyDeviceGroupValueView> values)
    {
        var tValues = AllTables.GetStoredPropertyDeviceGroupValues();
        var tMerge = new ValuesLiteralSubQuery(values);

        // Rows are matched on the attribute id and device group id pair. A match overwrites the
        // value and stamps Updated with the server's UTC time. A new pair is inserted without
        // setting Updated.
        var sqlExpr = SqQueryBuilder.MergeInto(tValues, tMerge)
            .On(tValues.StoredPropertyDeviceGroupAttributeId == tMerge.StoredPropertyDeviceGroupAttributeId & tValues.DeviceGroupId == tMerge.DeviceGroupId)
            .WhenMatched().ThenUpdate()
                .Set(tValues.Value, tMerge.Value)
                .Set(tValues.Updated, SqQueryBuilder.GetUtcDate())
            .WhenNotMatchedByTarget().ThenInsert()
                .Set(tValues.StoredPropertyDeviceGroupAttributeId, tMerge.StoredPropertyDeviceGroupAttributeId)
                .Set(tValues.DeviceGroupId, tMerge.DeviceGroupId)
                .Set(tValues.Value, tMerge.Value)
            .Done();

        // The statement is fully built before the database is opened, so the connection is held
        // only while the merge runs.
        await using var database = dbContext.CreateSqDatabase();
        await sqlExpr.Exec(database);
    }

    /// <inheritdoc />
    public async ValueTask DeleteDeviceGroupValuesAsync(ApplicationDbContext dbContext, IReadOnlyList<StoredPropertyDeviceGroupView> propertyDeviceGroups)
    {
        // A null or empty list returns early, because an empty OR list would leave no usable WHERE
        // condition.
        if (propertyDeviceGroups == null || propertyDeviceGroups.Count <= 0)
        {
            return;
        }

        var tValues = AllTables.GetStoredPropertyDeviceGroupValues();
        var tPropertyDeviceGroupAttributes = AllTables.GetStoredPropertyDeviceGroupAttributes();
        var tStoredProperties = AllTables.GetStoredProperties();
        
        await using var database = dbContext.CreateSqDatabase();

        // Each pair becomes an AND of device group and property id, and the pairs are ORed. For
        // example, groups 1 and 2 with properties a and b give (group 1 AND a) OR (group 2 AND b).
        await SqQueryBuilder.Delete(tValues)
            .From(tValues)
            .InnerJoin(tPropertyDeviceGroupAttributes, tPropertyDeviceGroupAttributes.Id == tValues.StoredPropertyDeviceGroupAttributeId)
            .InnerJoin(tStoredProperties, tStoredProperties.Id == tPropertyDeviceGroupAttributes.StoredPropertyId)
            .Where(propertyDeviceGroups.Select(pg =>
                    tValues.DeviceGroupId == pg.DeviceGroupId &
                    tStoredProperties.PropertyId == pg.PropertyId
                ).JoinAsOr())
            .Exec(database);
    }
    
    /// <summary>
    /// Represents a values literal subquery for merge operations.
    /// </summary>
    private class ValuesLiteralSubQuery : DerivedTableBase
    {
        /// <summary>
        /// These are the caller's rows. They are only read when the query is generated in
        /// CreateQuery.
        /// </summary>
        private readonly IReadOnlyList<StoredPropertyDeviceGroupValueView> _values;

        public Int32CustomColumn StoredPropertyDeviceGroupAttributeId { get; set; }
        public StringCustomColumn PropertyId { get; set; }
        public Int32CustomColumn DeviceGroupId { get; set; }
        public StringCustomColumn Value { get; set; }

        public ValuesLiteralSubQuery(IReadOnlyList<StoredPropertyDeviceGroupValueView> values, Alias alias = default) : base(alias)
        {
            _values = values;
            // The columns are created here so the merge in UpsertDeviceGroupValuesAsync can refer
            // to them before CreateQuery runs.
            StoredPropertyDeviceGroupAttributeId = CreateInt32Column(nameof(StoredPropertyDeviceGroupAttributeId));
            DeviceGroupId = CreateInt32Column(nameof(DeviceGroupId));
            Value = CreateStringColumn(nameof(Value));
        }

        protected override IExprSubQuery CreateQuery()
        {
            var tAttrs = AllTables.GetStoredPropertyDeviceGroupAttributes();
            var tProps = AllTables.GetStoredProperties();
            // The property id serves only as the join key, so it is a local column and is left out
            // of the select list.
            var colPropId = CustomColumnFactory.String(nameof(PropertyId));
            
            var valueTable = SqQueryBuilder.ValueTable(_values, m => m
                .Set(colPropId, m.Item.PropertyId)
                .Set(DeviceGroupId, m.Item.DeviceGroupId)
                .Set(Value, m.Item.Value));
            
            // Because of the inner joins, an input row whose property id has no stored property or
            // attribute row produces no output and is skipped by the merge. A property with
            // several attribute rows yields one row for each.
            return SqQueryBuilder.Select(
                    tAttrs.Id.As(StoredPropertyDeviceGroupAttributeId), // Id field must be first! (conventional alignment in merge method)
                    valueTable.Column(DeviceGroupId),
                    valueTable.Column(Value))
                .From(tAttrs)
                .InnerJoin(tProps, tProps.Id == tAttrs.StoredPropertyId)
                .InnerJoin(valueTable, valueTable.Column(colPropId) == tProps.PropertyId)
                .Done();
        }
    }
}
