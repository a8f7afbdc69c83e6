using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Defines the contract for services that manage the creation, retrieval, deletion and update of certificate templates in the database.
    /// </summary>
    public interface ICertificateTemplateDatabaseService
    {
        /// <summary>
        /// Creates new certificate template in database.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="certTemplate">The certificate template to create.</param>
        Task<CertificateTemplate> CreateCertificateTemplateAsync(ApplicationDbContext context, CertificateTemplate certTemplate);

        /// <summary>
        /// Gets certificate templates for provided range
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="sortProperty">The property by which to sort.</param>
        /// <param name="sortAsc">True, if sort should be ascending.</param>
        /// <param name="skip">Number of items to skip.</param>
        /// <param name="take">Number of items to take.</param>
        /// <returns>List of certificate templates</returns>
        PaginatedItems<CertificateTemplate> GetPaginatedCertificateTemplates(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Gets certificate templates for provided certTemplateIds
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="certTemplateIds">IEnumerable of certificate template Ids.</param>
        Task<IEnumerable<CertificateTemplate>> GetCertificateTemplateByIdsAsync(ApplicationDbContext context, IList<int> certTemplateIds);

        /// <summary>
        /// Gets certificate templates for provided certCategories.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="certCategories">Enumerable of certtificate categories</param>
        /// <returns>IEnumerable of certificate templates matching with the provided categories.</returns>
        Task<IEnumerable<CertificateTemplate>> GetCertificateTemplateByCategoriesAsync(ApplicationDbContext context, IEnumerable<CertificateCategory> certCategories);
        /// <summary>
        /// Gets the certificate template and updates the Lastused property
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="certTemplateId">Id of the certificate template to get</param>
        Task<CertificateTemplate> GetTemplateWithUpdateLastUsedForCertificateGenerationAsync(ApplicationDbContext context, int certTemplateId);

        /// <summary>
        /// Save or edit certificate template.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="certTemplate">Instance of certificate template to update.</param>
        /// <param name="certTemplateId">Id of the template to update</param>
        Task<(CertificateTemplate oldTemplate, CertificateTemplate newTemplate)> UpdateCertificateTemplateAsync(ApplicationDbContext context, CertificateTemplate certTemplate, int certTemplateId);

        /// <summary>
        /// Delete given certificate templates from the DB.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="certTemplateIds">Enumerable of certificate template Ids</param>
        Task<List<CertificateTemplate>> DeleteCertificateTemplatesAsync(ApplicationDbContext context, IEnumerable<int> certTemplateIds);

        /// <summary>
        /// Gets certificate templates used for automatic certificate renewal.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        Task<IList<CertificateTemplate>> GetCertificateTemplatesForAutoRenewalAsync(ApplicationDbContext context);

        /// <summary>
        /// Gets certificate templates that use the provided custom attributes.
        /// </summary>
        /// <param name="context">Instance of the ApplicationDbContext.</param>
        /// <param name="customAttributes">List of custom attribute names.</param>
        Task<IList<CertificateTemplate>> GetCertificateTemplatesUsingCustomAttributesAsync(ApplicationDbContext context, List<string> customAttributes);
    }
}
