/*
 * Handles create, read, update and delete for certificate templates, plus lookups that map devices
 * and device types to templates and certificate categories. Reads come as a sorted skip/take page,
 * by id list, by category, by custom attribute names and by device or device type ids. The
 * dependency check takes the same kind of id list as deletion, so callers can list dependent rules
 * before deleting.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Certificates;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    public interface ICertificateTemplateService
    {
        Task CreateCertificateTemplateAsync(ApplicationDbContext context, CertificateTemplateView certTemplateView, int userId);

        PaginatedItems<CertificateTemplateView> GetCertificateTemplates(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);

        Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplateByIdsAsync(ApplicationDbContext context,
            IList<int> certTemplateIds);

        Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplateByCategoriesAsync(
            ApplicationDbContext context, IEnumerable<CertificateCategory> certTemplateIds);

        Task UpdateCertificateTemplateAsync(ApplicationDbContext context, CertificateTemplateView certTemplateView, int certTemplateId, int userId);

        Task DeleteCertificateTemplatesAsync(ApplicationDbContext context, IEnumerable<int> certTemplateIds, int userId);

        Task<EntityDependencyView> GetDependentRulesConfigurations(ApplicationDbContext context, IEnumerable<int> certTemplateIds);

        /// <summary>
        /// Returns a total record count alongside the items; take is nullable, so a caller may omit
        /// a limit.
        /// </summary>
        Task<(int totalRecords, IList<CertificateTemplate>items)> GetCertificateTemplatesUsingCustomAttributesAsync(ApplicationDbContext context,
            List<string> customAttributes, int? take);

        Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplatesForDevicesAsync(ApplicationDbContext context, int[] deviceIds);

        /// <summary>
        /// Unlike the per-device variant below it, this lookup takes no database context.
        /// </summary>
        IEnumerable<CertificateCategory> GetCertificateCategoriesForDeviceTypes(IEnumerable<int> deviceTypeIds);

        IEnumerable<CertificateCategory> GetCertificateCategoriesForDevices(ApplicationDbContext context,
            IEnumerable<int> deviceIds);

        Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplatesForDeviceTypesAsync(ApplicationDbContext context, int[] deviceTypeIds);
    }
}
