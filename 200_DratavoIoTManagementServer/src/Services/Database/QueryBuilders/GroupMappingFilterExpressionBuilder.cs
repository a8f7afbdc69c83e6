/*
 * Turns identifiers in a group-mapping search filter into SQL column expressions through
 * GroupMappingDataQueryBuilder.GetColumnName, using the tables passed to the constructor.
 */
using SqExpress;
using SqExpress.Syntax;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders
{
    public class GroupMappingFilterExpressionBuilder : FilterExpressionBuilder
    {
        public GroupMappingDataQueryBuilder.PrimaryTables tables;
        public GroupMappingFilterExpressionBuilder(GroupMappingDataQueryBuilder.PrimaryTables tables)
        {
            this.tables = tables;
        }

        public override IExpr CaseIdentifier(FilterExIdentifier node)
        {
            // Every identifier adds to the inherited condition tally, and names starting with
            // storedProperty# are also recorded in the inherited customAttributeSet.
            conditionsCount++;
            if (node.Name.StartsWith("storedProperty#"))
            {
                customAttributeSet.Add(node.Name);
            }

            var columnName = GroupMappingDataQueryBuilder.GetColumnName(tables, node.Name);
            return columnName;

        }
    }
}
