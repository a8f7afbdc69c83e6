using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Service for querying certificate template data in the management server database.
/// </summary>
public interface ICertificateTemplateDatabaseService
{
    /// <summary>
    /// Create the cert template based on CreateCertificateTemplateRequest and CertificateTemplate
    /// </summary>
    /// <param name="context">Entity framework database context</param>
    /// <param name="certTemplate">New cert template data to be saved</param>
    /// <returns>The created template</returns>
    Task<CertificateTemplate> CreateCertificateTemplateAsync(ApplicationDbContext context, CertificateTemplate certTemplate);

    /// <summary>
    /// Gets certificate templates from the database, depending on a number of criteria
    /// </summary>
    /// <param name="context">Entity framework database context</param>
    /// <param name="sortProperty">The column to perform sorting of the returned template items</param>
    /// <param name="sortAsc">Boolean value whether to perform ascending order sorting</param>
    /// <param name="skip">The number of items to skip</param>
    /// <param name="take">The numbers of items to fetch</param>
    /// <returns>The certificate templates in paginated items</returns>
    PaginatedItems<CertificateTemplate> GetPaginatedCertificateTemplates(
        ApplicationDbContext context,
        string sortProperty,
        bool sortAsc,
        int skip,
        int take);

    /// <summary>
    /// Get certificate templates based on certificate template ID
    /// </summary>
    /// <param name="context">Entity framework database context</param>
    /// <param name="certTemplateIds">List of ids</param>
    /// <returns>The certificates</returns>
    Task<IEnumerable<CertificateTemplate>> GetCertificateTemplateByIdsAsync(ApplicationDbContext context, IList<int> certTemplateIds);

    /// <summary>
    /// Get certificates based on respective certificate categories
    /// </summary>
    /// <param name="context">Entity framework database context</param>
    /// <param name="certCategories">The certificate categories</param>
    /// <returns>The certificates</returns>
    Task<IEnumerable<CertificateTemplate>> GetCertificateTemplateByCategoriesAsync(ApplicationDbContext context, IEnumerable<CertificateCategory> certCategories);

    /// <summary>
    /// Get certificate template entity for certificate generation, also update LastUsedForCertificateGeneration
    /// </summary>
    /// <param name="context">Entity framework database context</param>
    /// <param name="certTemplateId">The certificate template id</param>
    /// <returns>The certificate template</returns>
    Task<CertificateTemplate?> GetTemplateWithUpdateLastUsedForCertificateGenerationAsync(
        ApplicationDbContext context, int certTemplateId);

    /// <summary>
    /// Update cert template based on CreateCertificateTemplateRequest and CertificateTemplate
    /// </summary>
    /// <param name="context">Entity framework database context</param>
    /// <param name="certTemplate">New cert template data to be saved</param>
    /// <param name="certTemplateId">Template to update</param>
    /// <returns>The updated template and the old template before the update occurs</returns>
    Task<(CertificateTemplate? template, CertificateTemplate? oldTemplate)> UpdateCertificateTemplateAsync(ApplicationDbContext context, CertificateTemplate certTemplate, int certTemplateId);

    /// <summary>
    /// Deletes certificate templates along with active certificates in the database, depending on a number of criteria
    /// </summary>
    /// <param name="context">Entity framework database context</param>
    /// <param name="certTemplateIds">List of cert template ids to be deleted</param>
    /// <returns>The deleted certificate templates</returns>
    Task<List<CertificateTemplate>> DeleteCertificateTemplatesAsync(
        ApplicationDbContext context,
        IEnumerable<int> certTemplateIds);

    /// <summary>
    /// Get all available certificate templates for auto renewal.
    /// </summary>
    /// <param name="context">Entity framework database context</param>
    /// <returns>The certificate templates for auto renewal</returns>
    Task<IList<CertificateTemplate>> GetCertificateTemplatesForAutoRenewalAsync(ApplicationDbContext context);

    /// <summary>
    /// Get all available certificate templates using linked attributes provided
    /// </summary>
    /// <param name="context">Entity framework database context</param>
    /// <param name="customAttributes">Identifying custom attributes</param>
    /// <returns>List of Certificate Template</returns>
    Task<IList<CertificateTemplate>> GetCertificateTemplatesUsingCustomAttributesAsync(ApplicationDbContext context, List<string> customAttributes);
}
