/*
 * Maps each filter identifier to a group-mapping column through
 * GroupMappingDataQueryBuilder.GetColumnName, counting it as one condition and recording every
 * stored-property name in the base builder's set.
 */
using Dratavo.Connect.ManagementServer.WebEntities;
using SqExpress.Syntax;

namespace Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;

public class GroupMappingFilterExpressionBuilder(GroupMappingDataQueryBuilder.PrimaryTables tables)
    : FilterExpressionBuilder
{
    public GroupMappingDataQueryBuilder.PrimaryTables tables = tables;

    public override IExpr CaseIdentifier(FilterExIdentifier node)
    {
        conditionsCount++;
        if (node.Name.StartsWith("storedProperty#"))
        {
            customAttributeSet.Add(node.Name);
        }

        return GroupMappingDataQueryBuilder.GetColumnName(tables, node.Name);
    }
}
