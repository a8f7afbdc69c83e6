/*
 * Declares the service for expression-based stored properties, initialised from a database
 * context. It upserts and deletes property expressions, reports dependency links between
 * properties in both directions, and returns a remaining count of calculated properties for given
 * device types.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties
{
    public interface IStoredPropertyExpressionService
    {
        ValueTask InitAsync(ApplicationDbContext databaseContext);

        ValueTask UpsertStoredPropertyExpressionAsync(ApplicationDbContext databaseContext, StoredProperty storedProperty, PropertyType propertyType,
            StoredPropertyDeviceTypeExprView exprView, string defaultValue, int userId);

        ValueTask DeleteStoredPropertyExpressionAsync(IReadOnlyList<string> propertyIds);

        /// <summary>
        /// The dependent and dependee queries both default propertyIds to null.
        /// </summary>
        List<PropertyDependencyView> GetDependentProperties(IEnumerable<string> propertyIds = null);

        int GetRemainingNumberOfCalculatedProperties(IReadOnlyList<int> deviceTypeIds);

        List<PropertyDependeeView> GetDependeeProperties(IEnumerable<string> propertyIds = null);
    }
}
