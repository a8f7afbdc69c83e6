/*
 * Declares database operations for CertificateAuthorityTemplate entities. It covers create,
 * update, bulk delete, paged listing and lookup by id.
 */
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface ICATemplateDatabaseService
{
    Task<CertificateAuthorityTemplate> CreateCATemplateAsync(ApplicationDbContext dbContext, CertificateAuthorityTemplate caTemplate);
    
    /// <summary>
    /// Returns an unnamed pair of templates, so callers rely on position to tell the two apart.
    /// </summary>
    Task<(CertificateAuthorityTemplate, CertificateAuthorityTemplate)> UpdateCATemplateAsync(ApplicationDbContext dbContext, CertificateAuthorityTemplate caTemplate, int caTemplateId);
    
    /// <summary>
    /// Returns the deleted templates as a list.
    /// </summary>
    Task<List<CertificateAuthorityTemplate>> DeleteCATemplatesAsync(ApplicationDbContext dbContext, IEnumerable<int> caTemplateIds);
    
    PaginatedItems<CertificateAuthorityTemplate> GetCertificateAuthorityTemplates(ApplicationDbContext dbContext, string sortProperty, bool sortAsc, int skip, int take);
    
    /// <summary>
    /// shouldThrow defaults to true; passing false asks for a non-throwing lookup.
    /// </summary>
    Task<CertificateAuthorityTemplate> GetCATemplateByIdAsync(ApplicationDbContext dbContext, int caTemplateId, bool shouldThrow = true);
}
