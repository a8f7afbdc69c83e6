/*
 * Contract for certificate authority templates: create, update, delete, list and fetch one, plus
 * connection tests. Create and update take the acting user id, while delete works on a set of ids.
 * Listing is synchronous and pages by sort property, direction, skip and take.
 */
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    public interface ICATemplateService
    {
        Task CreateCATemplateAsync(ApplicationDbContext dbContext, CATemplateView caTemplateView, int userId);

        Task UpdateCATemplateAsync(ApplicationDbContext dbContext, CATemplateView caTemplateView, int caTemplateId, int userId);

        Task DeleteCATemplatesAsync(ApplicationDbContext dbContext, IEnumerable<int> caTemplateIds);

        PaginatedItems<CATemplateView> GetCertificateAuthorityTemplates(ApplicationDbContext dbContext, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Declared nullable, so callers must handle a null template.
        /// </summary>
        Task<CATemplateView?> GetCATemplateByIdAsync(ApplicationDbContext dbContext, int caTemplateId);

        /// <summary>
        /// Connection tests come in two forms: one from an unsaved view with the user id, one from
        /// a stored template found by id.
        /// </summary>
        Task<bool> TestConnectionAsync(ApplicationDbContext context, CATemplateView caTemplateView, int userId);

        Task<bool> TestConnectionById(ApplicationDbContext dbContext, int caTemplateId);
    }
}
