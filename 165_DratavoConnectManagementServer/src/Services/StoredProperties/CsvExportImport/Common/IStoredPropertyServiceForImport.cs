/*
 * Declares the stored-property operations that a CSV import uses. It validates and
 * duplicate-checks incoming views, reads every existing property of a given type, and collects
 * dependencies. It also deletes properties in bulk and adds new device-type or device-group
 * properties.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common
{
    public interface IStoredPropertyServiceForImport
    {
        void ValidateStoredPropertyView(StoredPropertyView storedPropertyView);
        /// <summary>
        /// Returns true when a duplicate exists; the caller passes property ids in
        /// propertyIdsToIgnore to leave them out of the check.
        /// </summary>
        bool HasDuplicates(StoredPropertyView storedPropertyView, int userId, string[] propertyIdsToIgnore);
        Task<EntityDependencyView> GetAllDependenciesAsync(
           ApplicationDbContext context,
           bool isDeviceGroupStoredProperty,
           bool isDelete,
           bool includeExpressionBasedProperties = false,
           int[] managedPropertyIds = null);
        Task DeleteAllStoredPropertiesAsync(
         ApplicationDbContext context,
         bool isDeviceGroupStoredProperty,
         bool includeExpressionBasedProperties = false,
         int[] managedPropertyIds = null);
        /// <summary>
        /// Both add methods take the same list of views and user id and differ only in the property
        /// kind they add.
        /// </summary>
        Task AddDeviceTypeStoredPropertyAsync(ApplicationDbContext context, List<StoredPropertyView> viewItems, int userId);
        Task AddDeviceGroupStoredPropertyAsync(ApplicationDbContext context, List<StoredPropertyView> viewItems, int userId);
        Task<IList<StoredPropertyView>> GetAllAsync(ApplicationDbContext context, StoredPropertyTypeEnum storedPropertyType);
    }
}
