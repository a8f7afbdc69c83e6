/*
 * Maps each filter identifier to a column of the rules query via
 * RulesDataQueryBuilder.GetColumnName and the tables given at construction, also recording names
 * starting with "storedProperty#" in the custom attribute set.
 */
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.WebEntities;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Value;

namespace Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders
{
    public class RulesFilterExpressionBuilder : FilterExpressionBuilder
    {
        public RulesDataQueryBuilder.PrimaryTables tables;

        public RulesFilterExpressionBuilder(RulesDataQueryBuilder.PrimaryTables tables) : base()
        {
            this.tables = tables;
        }

        public override IExpr CaseIdentifier(FilterExIdentifier node)
        {
            // Counted before the name is mapped, so every identifier adds one condition, stored
            // property or not.
            this.conditionsCount++;

            if (node.Name.StartsWith("storedProperty#"))
            {
                this.customAttributeSet.Add(node.Name);
            }
            return RulesDataQueryBuilder.GetColumnName(this.tables, node.Name);
        }
    }
}
