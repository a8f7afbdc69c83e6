/*
 * Declares device type queries and maintenance: profiles, derived types, properties filtered by
 * semantic type, macros, activation, and device type definition installs. Most lookups take only
 * ids. Macros, activation and the non-abstract info listing take an ApplicationDbContext.
 */
using Microsoft.AspNetCore.Http;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.DeviceTypeDefinition;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IDeviceTypesService
{
    ProfileRepresentationView GetDeviceProfile(int deviceTypeId);

    IEnumerable<int> GetDerivedNonAbstractDeviceTypeIds(int deviceTypeId);

    /// <summary>
    /// isAbstract is a nullable bool, so callers may pass null as well as true or false.
    /// </summary>
    PaginatedItems<DeviceTypeView> GetDeviceTypes(bool? isAbstract, string query, string sortProperty, bool sortAsc, int skip, int take);

    IEnumerable<int> GetDeviceTypeIdsByPropertySemanticType(IReadOnlyCollection<SemanticType> semanticTypes, IReadOnlyCollection<int> deviceTypeRootFilter);

    PaginatedItems<DeviceTypeInfoView> GetNonAbstractDeviceTypeInfos(ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take);

    Dictionary<int, IEnumerable<ProfilePropertyView>> GetDeviceTypeProperties(IEnumerable<int> deviceTypeIds);

    IEnumerable<ProfilePropertyView> GetDeviceTypeProperties(int deviceTypeId);

    Dictionary<int, IEnumerable<ProfilePropertyView>> GetDeviceTypePropertiesBySemanticType(SemanticType semanticType, int? deviceTypeId);

    bool HasSemanticProperties(List<SemanticType> semanticTypes, int deviceTypeId);

    IEnumerable<string> GetDeviceTypeMacros(ApplicationDbContext context, IEnumerable<int> deviceTypeIds);

    /// <summary>
    /// Takes both a deactivated flag and a forValidate flag, and returns the device type views
    /// asynchronously.
    /// </summary>
    ValueTask<IEnumerable<DeviceTypeView>> ActivateDeactivateDeviceTypes(ApplicationDbContext context, List<int> deviceTypeIds, bool deactivated, bool forValidate);

    /// <summary>
    /// CompareDtdAsync reads the upload from the HttpRequest and returns the type differences. It
    /// is keyed by the same sessionId that InstallDtdAsync and CancelInstallDtd take.
    /// </summary>
    Task<List<TypesUpdateDiffView>> CompareDtdAsync(HttpRequest requestContent, string sessionId);

    /// <summary>
    /// dtdPackageDescriptor defaults to null, so it may be left out.
    /// </summary>
    Task InstallDtdAsync(string sessionId, bool uploadToDb, DtdPackageDescriptor dtdPackageDescriptor = null);

    void CancelInstallDtd(string sessionId);

    Task CheckAndDownloadNewDtdFromDtdDbAsync();

    ValueTask<DBTableStats> GetTableStats();

    bool HasAnySemanticProperty(List<SemanticType> semanticTypes, int deviceTypeId);
}
