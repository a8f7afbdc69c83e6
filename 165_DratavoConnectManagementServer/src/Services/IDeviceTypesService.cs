/*
 * Declares device type queries: profiles, derived types, properties, semantic type lookups, macros
 * and table stats. It also declares activation, deactivation and installation of DTD packages.
 * CompareDtdAsync reads an upload from the HttpRequest under a nullable session id, and
 * InstallDtdAsync and CancelInstallDtd each take a session id string. Only
 * GetNonAbstractDeviceTypeInfos, GetDeviceTypeMacros and ActivateDeactivateDeviceTypes take an
 * ApplicationDbContext.
 */
namespace Dratavo.Connect.ManagementServer.Services;

using Database;
using Microsoft.AspNetCore.Http;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.DeviceTypeDefinition;
using Utilities.Pagination;
using WebEntities;
using WebEntities.DeviceViews;

public interface IDeviceTypesService
{
    ProfileRepresentationView GetDeviceProfile(int deviceTypeId);

    IEnumerable<int> GetDerivedNonAbstractDeviceTypeIds(int deviceTypeId);

    /// <summary>
    /// isAbstract is nullable, giving three filter states: true, false or null.
    /// </summary>
    PaginatedItems<DeviceTypeView> GetDeviceTypes(bool? isAbstract, string query, string sortProperty, bool sortAsc, int skip, int take);

    /// <summary>
    /// Both filters are read-only collections.
    /// </summary>
    IEnumerable<int> GetDeviceTypeIdsByPropertySemanticType(
        IReadOnlyCollection<SemanticType> semanticTypes,
        IReadOnlyCollection<int> deviceTypeRootFilter);

    PaginatedItems<DeviceTypeInfoView> GetNonAbstractDeviceTypeInfos(
        ApplicationDbContext context, string? query, string sortProperty, bool sortAsc, int skip, int take);

    /// <summary>
    /// Batch overload that returns properties keyed by device type id. The overload below handles a
    /// single type.
    /// </summary>
    Dictionary<int, IEnumerable<ProfilePropertyView>> GetDeviceTypeProperties(IEnumerable<int> deviceTypeIds);

    IEnumerable<ProfilePropertyView> GetDeviceTypeProperties(int deviceTypeId);

    /// <summary>
    /// deviceTypeId is nullable.
    /// </summary>
    Dictionary<int, IEnumerable<ProfilePropertyView>> GetDeviceTypePropertiesBySemanticType(SemanticType semanticType, int? deviceTypeId);

    /// <summary>
    /// Has the same parameters as HasAnySemanticProperty below; the two are separate members.
    /// </summary>
    bool HasSemanticProperties(List<SemanticType> semanticTypes, int deviceTypeId);

    IEnumerable<string> GetDeviceTypeMacros(ApplicationDbContext context, IEnumerable<int> deviceTypeIds);

    /// <summary>
    /// One method covers both directions, selected by deactivatingDeviceTypes, and forValidate is a
    /// separate flag. It returns a ValueTask of DeviceTypeView.
    /// </summary>
    ValueTask<IEnumerable<DeviceTypeView>> ActivateDeactivateDeviceTypes(ApplicationDbContext context,
        List<int> deviceTypeIds, bool deactivatingDeviceTypes, bool forValidate);

    Task<List<TypesUpdateDiffView>> CompareDtdAsync(HttpRequest requestContent, string? sessionId);

    /// <summary>
    /// dtdPackageDescriptor is optional and defaults to null.
    /// </summary>
    Task InstallDtdAsync(string sessionId, bool uploadToDb, DtdPackageDescriptor? dtdPackageDescriptor = null);

    void CancelInstallDtd(string sessionId);

    Task CheckAndDownloadNewDtdFromDtdDbAsync();

    /// <summary>
    /// Returns a ValueTask and takes no context.
    /// </summary>
    ValueTask<DBTableStats> GetTableStats();

    bool HasAnySemanticProperty(List<SemanticType> semanticTypes, int deviceTypeId);
}
