/*
 * Declares the contract for stored properties. It covers creating and updating them with the
 * acting user's id, deleting them, and listing them with filters and paging. It also covers
 * dependency lookup, CSV validation, bulk import of values and definitions at device-type and
 * group level, and export as asynchronous streams of rows.
 */
using Microsoft.AspNetCore.Http;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

namespace Dratavo.Connect.ManagementServer.Services.Configuration;

public interface IStoredPropertyService
{
    /// <summary>
    /// Init supplies the certificate template service apart from any constructor, so
    /// implementations that use it need Init called before those calls.
    /// </summary>
    void Init(ICertificateTemplateService certificateTemplateService);

    Task AddStoredPropertyAsync(ApplicationDbContext context, StoredPropertyView storedPropertyView, int userId);

    Task UpdateStoredPropertyAsync(ApplicationDbContext context, StoredPropertyView storedPropertyView, int id, int userId);

    Task DeleteStoredPropertyByIdsAsync(ApplicationDbContext context, List<int> ids);

    Task<PaginatedItems<StoredPropertyView>> GetAllStoredPropertiesAsync(ApplicationDbContext context, List<int> deviceTypeIdList, string sortProperty, string query, StoredPropertyTypeEnum type, bool sortAsc, int skip, int take, bool returnInherited, bool returnIntersection);
    
    Task<EntityDependencyView> GetAllDependenciesAsync(ApplicationDbContext context, List<int> ids, bool isDelete, int? take);
    
    /// <summary>
    /// Unlike the other bulk imports, this one takes no ApplicationDbContext.
    /// </summary>
    Task<BulkImportStoredPropertiesResponse<FailedImportTypeLevelPropertyValuesRow>> BulkImportDeviceTypeLevelValuesAsync(StreamReader streamReader, int userId, CancellationToken cancellationToken);
    
    Task<BulkImportStoredPropertiesResponse<FailedImportGroupLevelPropertyValuesRow>> BulkImportDeviceGroupLevelValuesAsync(ApplicationDbContext dbContext, StreamReader streamReader, int userId, CancellationToken cancellationToken);
    
    /// <summary>
    /// Returns the verdict as a bool and the details through an out CsvErrorDescription, which the
    /// language requires to be assigned on every path.
    /// </summary>
    bool ValidateCsvFileGeneric(IFormFile file, out CsvErrorDescription csvErrorDescription);
    
    void SetDefaultPropertyValues(Dictionary<int, int> deviceDeviceTypeMap);
    
    /// <summary>
    /// Each yielded row is a read-only list of strings; callers consume it with await foreach, and
    /// the context must stay usable until enumeration ends.
    /// </summary>
    IAsyncEnumerable<IReadOnlyList<string>> GetStoredPropertyTypeExportData(ApplicationDbContext context, string sortProperty, string query, bool sortAsc);

    IAsyncEnumerable<IReadOnlyList<string>> GetStoredPropertyGroupExportData(ApplicationDbContext context, string sortProperty, string query, bool sortAsc);
    
    /// <summary>
    /// Definition imports take a deleteAll flag that the value imports lack, and each reports
    /// failed rows in its own row type.
    /// </summary>
    Task<BulkImportStoredPropertiesResponse<FailedImportPropertyDefinitionsTypeLevelRow>> BulkImportDefinitionsDeviceTypeAsync(ApplicationDbContext dbContext, StreamReader streamReader, int userId, bool deleteAll, CancellationToken cancellationToken);
    
    Task<BulkImportStoredPropertiesResponse<FailedImportPropertyDefinitionsGroupLevelRow>> BulkImportDefinitionsDeviceGroupAsync(ApplicationDbContext dbContext, StreamReader streamReader, int userId, bool deleteAll, CancellationToken cancellationToken);
}
