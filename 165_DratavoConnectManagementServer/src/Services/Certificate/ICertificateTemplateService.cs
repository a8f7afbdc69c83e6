/*
 * Contract for certificate templates: create, list, fetch by ids or categories, update, delete,
 * and look up by devices, device types or custom attributes. Writes take the acting user id, and
 * listing pages by sort property, direction, skip and take. GetDependentRulesConfigurations
 * returns an EntityDependencyView for a set of template ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    public interface ICertificateTemplateService
    {
        Task CreateCertificateTemplateAsync(ApplicationDbContext context, CertificateTemplateView certTemplateView, int userId);

        PaginatedItems<CertificateTemplateView> GetCertificateTemplates(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);

        Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplateByIdsAsync(ApplicationDbContext context, IList<int> certTemplateIds);

        Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplateByCategoriesAsync(ApplicationDbContext context, IEnumerable<CertificateCategory> certTemplateIds);

        Task UpdateCertificateTemplateAsync(ApplicationDbContext context, CertificateTemplateView certTemplateView, int certTemplateId, int userId);

        Task DeleteCertificateTemplatesAsync(ApplicationDbContext context, IEnumerable<int> certTemplateIds, int userId);

        Task<EntityDependencyView> GetDependentRulesConfigurations(ApplicationDbContext context, IEnumerable<int> certTemplateIds);

        /// <summary>
        /// Returns the total match count together with the matched templates; take is nullable.
        /// </summary>
        Task<(int totalCount, IList<CertificateTemplate> allMatchedCertTemplates)> GetCertificateTemplatesUsingCustomAttributesAsync(ApplicationDbContext context, List<string> customAttributes, int? take);

        Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplatesForDevicesAsync(ApplicationDbContext context, int[] deviceIds);

        /// <summary>
        /// Categories come either from device type ids, with no database context, or from device
        /// ids, with one.
        /// </summary>
        IEnumerable<CertificateCategory> GetCertificateCategoriesForDeviceTypes(IEnumerable<int> deviceTypeIds);

        IEnumerable<CertificateCategory> GetCertificateCategoriesForDevices(ApplicationDbContext context, IEnumerable<int> deviceIds);

        Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplatesForDeviceTypesAsync(ApplicationDbContext context, int[] deviceTypeIds);
    }
}
