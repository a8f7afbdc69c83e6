using Microsoft.AspNetCore.Http;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services.Certificate;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.StoredProperties;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Configuration
{
    /// <summary>
    /// Init must receive the certificate template service before the other members are used.
    /// </summary>
    public interface IStoredPropertyService
    {
        /// <summary>
        /// Supplies the certificate template service after construction instead of through the
        /// constructor.
        /// </summary>
        void Init(ICertificateTemplateService certificateTemplateService);

        /// <summary>
        /// Adds a new stored property.
        /// </summary>
        /// <param name="context">application db context</param>
        /// <param name="storedPropertyView">To receive added entry</param>
        /// <param name="userId">Id of the user performing the action</param>
        Task AddStoredPropertyAsync(ApplicationDbContext context, StoredPropertyView storedPropertyView, int userId);

        /// <summary>
        /// Update stored property
        /// </summary>
        /// <param name="context">application db context</param>
        /// <param name="storedPropertyView">To receive updated entry</param>
        /// <param name="id">Id of the stored property to be updated</param>
        /// <param name="userId">Id of the user performing the action</param>
        Task UpdateStoredPropertyAsync(ApplicationDbContext context, StoredPropertyView storedPropertyView, int id, int userId);

        /// <summary>
        /// Delete stored property by ids.
        /// Ignore if the record with the specified Key does not exist.
        /// </summary>
        /// <param name="context">application db context</param>
        /// <param name="ids">ids to delete</param>
        Task DeleteStoredPropertyByIdsAsync(ApplicationDbContext context, List<int> ids);

        /// <summary>
        /// Gets all stored properties to access entries for all device types by default.
        /// </summary>
        /// <param name="context">application db context</param>
        /// <param name="deviceTypeIdList"> list of device type id to filter with.</param>
        /// <param name="sortProperty">Property name to sort by</param>
        /// <param name="query">query string</param>
        /// <param name="sortAsc">flag. Sort in ascending order</param>
        /// <param name="skip">Skip N records</param>
        /// <param name="take">Take M records</param>
        /// <param name="returnInherited">Return properties that are inherited from parent groups</param>
        /// <param name="returnIntersection">Return properties that are defined for all selected device types</param>
        Task<PaginatedItems<StoredPropertyView>> GetAllStoredPropertiesAsync(ApplicationDbContext context, List<int> deviceTypeIdList, string sortProperty, string? query, bool sortAsc, int skip, int take, bool returnInherited, bool returnIntersection);


        /// <summary>
        /// Gets all actions that are used in action configurations to dynamically set the selected devices' stored property value.
        /// </summary>
        /// <param name="context">Application db context</param>
        /// <param name="ids">List of stored property ids</param>
        /// <param name="isDelete">Flag to indicate if the method is called from delete stored property</param>
        /// <param name="take">Limit to the first M records</param>
        Task<EntityDependencyView> GetAllDependenciesAsync(ApplicationDbContext context, List<int> ids, bool isDelete, int? take);

        /// <summary>
        /// Bulk imports values for stored properties and updates stored property based on the uploaded CSV file data
        /// </summary>
        /// <param name="streamReader">StreamReader of CSV file</param>
        /// <param name="userId">Id of the user performing the action</param>
        Task<BulkImportStoredPropertiesResponse> BulkImportValuesAsync(StreamReader streamReader, int userId);

        /// <summary>
        /// Validate extension of the importing file
        /// </summary>
        /// <param name="file">Importing file</param>
        /// <param name="csvErrorDescription">out error indicate the csv error</param>
        bool ValidateFile(IFormFile file, out CsvErrorDescription csvErrorDescription);

        /// <summary>
        /// Set default property values for the specified properties
        /// </summary>
        /// <param name="deviceDeviceTypeMap">Key Device Id, Value : Device Type</param>
        void SetDefaultPropertyValues(Dictionary<int, int> deviceDeviceTypeMap);
    }
}
