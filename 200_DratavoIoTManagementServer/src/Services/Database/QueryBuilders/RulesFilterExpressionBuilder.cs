using Dratavo.IoT.ManagementServer.WebEntities;
using SqExpress.Syntax;

namespace Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders
{
    /// <summary>
    /// Builds sql string from filter expression.
    /// </summary>
    /// <remarks>
    /// Sql expression will contain numeric custom attributes with NULL defaults from group level casted to 'nvarchar':
    /// to skip overhead of casting all values, all included custom attributes with nvarchar type and NULL default will 
    /// be collected into <see cref="FilterExpressionBuilder.customAttributeSet"/>.
    /// Numeric NULL values will be casted later with <see cref="RulesDataQueryBuilder.CustomAttributesValuesQuery"/> query.
    /// </remarks>
    public class RulesFilterExpressionBuilder : FilterExpressionBuilder
    {
        /// <summary>
        /// Column lookups for identifiers resolve against these tables; the instance is tied to one
        /// query's table set.
        /// </summary>
        public RulesDataQueryBuilder.PrimaryTables tables;

        public RulesFilterExpressionBuilder(RulesDataQueryBuilder.PrimaryTables tables)
        {
            this.tables = tables;
        }

        /// <summary>
        /// Each identifier counts as one condition. Stored property identifiers are also collected
        /// so their NULL defaults can be cast in a later query instead of casting every value here.
        /// </summary>
        public override IExpr CaseIdentifier(FilterExIdentifier node)
        {
            conditionsCount++;

            if (node.Name.StartsWith("storedProperty#"))
            {
                customAttributeSet.Add(node.Name);
            }

            // Non-stored identifiers are only counted and mapped to a column; they are not added
            // to the set.
            return RulesDataQueryBuilder.GetColumnName(tables, node.Name);
        }
    }
}
