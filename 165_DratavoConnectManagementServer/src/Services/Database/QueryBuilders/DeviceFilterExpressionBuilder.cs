using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;

/// <summary>
/// Specialized expression builder for device-related filters that maps filter node names
/// into concrete device data columns (including custom attributes).
/// </summary>
/// <remarks>
/// This visitor augments conditions counting and records custom attribute references
/// used by the filter so callers can optimize queries when custom attributes are present.
/// </remarks>
/// <param name="tables">Device query tables.</param>
public class DeviceFilterExpressionBuilder(DeviceDataQueryBuilder.PrimaryTables tables) : FilterExpressionBuilder
{
    /// <summary>
    /// Public and writable, so it can be replaced after construction and later lookups use the new
    /// tables.
    /// </summary>
    public DeviceDataQueryBuilder.PrimaryTables tables = tables;

    /// <summary>
    /// Resolve the identifier to a device column and track conditions and custom attributes.
    /// </summary>
    /// <param name="node">The identifier node to resolve.</param>
    /// <returns>The resolved device column.</returns>
    /// <remarks>
    /// Increments the internal condition count and records custom attribute names.
    /// </remarks>
    public override SqExpress.Syntax.IExpr CaseIdentifier(FilterExIdentifier node)
    {
        // Every identifier reference counts, so a filter naming the same column twice adds two,
        // and a between node adds at least one for its left side.
        conditionsCount++;

        // The full prefixed name is recorded, and the set keeps each attribute once however often
        // it is referenced.
        if (node.Name.StartsWith("storedProperty#"))
        {
            customAttributeSet.Add(node.Name);
        }

        // Name resolution is delegated entirely; this method only adds counting and attribute
        // tracking.
        return DeviceDataQueryBuilder.GetOriginalColumnName(tables, node.Name);
    }
}
