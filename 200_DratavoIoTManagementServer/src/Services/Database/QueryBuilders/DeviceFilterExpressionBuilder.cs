/*
 * Resolves device filter identifiers to columns of the given device tables, while counting
 * identifiers and recording which ones are stored properties.
 */
using Dratavo.IoT.ManagementServer.WebEntities;
using SqExpress.Syntax;
using static SqExpress.SqQueryBuilder;

namespace Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders
{
    /// <summary>
    /// Expression builder for devices
    /// </summary>
    public class DeviceFilterExpressionBuilder : FilterExpressionBuilder
    {
        /// <summary>
        /// Tables used in query.
        /// </summary>
        public DeviceDataQueryBuilder.PrimaryTables tables;
        
        public DeviceFilterExpressionBuilder(DeviceDataQueryBuilder.PrimaryTables tables) : base() 
        {
            this.tables = tables;
        }

        public override IExpr CaseIdentifier(FilterExIdentifier node)
        {
            conditionsCount++;
            // Names prefixed storedProperty# are collected so that, after visiting, callers can
            // ask whether the filter uses custom attributes and which ones.
            if (node.Name.StartsWith("storedProperty#"))
            {
                customAttributeSet.Add(node.Name);
            }

            return DeviceDataQueryBuilder.GetOriginalColumnName(tables, node.Name);
        }       
    }
}
