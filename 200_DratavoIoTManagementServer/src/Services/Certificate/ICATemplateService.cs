using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities.Certificates;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    /// <summary>
    /// Provides methods for managing Certificate Authority (CA) templates.
    /// These methods enable creation, update, deletion, and retrieval of CA templates, as well as testing connections to CAs.
    /// </summary>
    public interface ICATemplateService
    {
        /// <summary>
        /// Asynchronously creates a new Certificate Authority template using the provided <paramref name="caTemplateView"/>.
        /// </summary>
        /// <param name="dbContext">The database context used to save the CA template.</param>
        /// <param name="caTemplateView">The view model containing the details of the CA template to create.</param>
        /// <param name="userId">The ID of the user requesting the creation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task CreateCATemplateAsync(ApplicationDbContext dbContext, CATemplateView caTemplateView, int userId);

        /// <summary>
        /// Updates an existing Certificate Authority template with the provided details.
        /// </summary>
        /// <param name="dbContext">The database context used to save changes.</param>
        /// <param name="caTemplateView">The view model containing the updated CA template details.</param>
        /// <param name="caTemplateId">The unique identifier of the CA template to update.</param>
        /// <param name="userId">The ID of the user requesting the update.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task UpdateCATemplateAsync(ApplicationDbContext dbContext, CATemplateView caTemplateView, int caTemplateId, int userId);

        /// <summary>
        /// Deletes the specified Certificate Authority templates.
        /// </summary>
        /// <param name="dbContext">The database context used to delete the CA templates.</param>
        /// <param name="caTemplateIds">A collection of IDs for the CA templates to delete.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task DeleteCATemplatesAsync(ApplicationDbContext dbContext, IEnumerable<int> caTemplateIds);

        /// <summary>
        /// Retrieves a paginated list of Certificate Authority templates.
        /// </summary>
        /// <param name="dbContext">The database context used to query CA templates.</param>
        /// <param name="sortProperty">The property by which to sort the results.</param>
        /// <param name="sortAsc">If true, sorts the results in ascending order; otherwise, descending.</param>
        /// <param name="skip">The number of records to skip for pagination.</param>
        /// <param name="take">The number of records to return.</param>
        /// <returns>A paginated list of Certificate Authority template views.</returns>
        PaginatedItems<CATemplateView> GetCertificateAuthorityTemplates(ApplicationDbContext dbContext, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Asynchronously retrieves a Certificate Authority template by its ID.
        /// </summary>
        /// <param name="dbContext">The database context used to query the CA template.</param>
        /// <param name="caTemplateId">The unique identifier of the CA template.</param>
        /// <returns>The CA template view for the specified ID.</returns>
        Task<CATemplateView?> GetCATemplateByIdAsync(ApplicationDbContext dbContext, int caTemplateId);

        /// <summary>
        /// Tests the connection using the provided CA template details.
        /// </summary>
        /// <param name="context">The database context used for testing.</param>
        /// <param name="caTemplateView">The CA template details to be tested.</param>
        /// <param name="userId">The ID of the user requesting the test.</param>
        /// <returns>True if the connection is successful; otherwise, false.</returns>
        Task<bool> TestConnectionAsync(ApplicationDbContext context, CATemplateView caTemplateView, int userId);

        /// <summary>
        /// Tests the connection to the Certificate Authority using the specified CA template ID.
        /// </summary>
        /// <param name="dbContext">The database context used to retrieve the CA template.</param>
        /// <param name="caTemplateId">The unique identifier of the CA template to use for testing the connection.</param>
        /// <returns>True if the connection is successful; otherwise, false.</returns>
        Task<bool> TestConnectionById(ApplicationDbContext dbContext, int caTemplateId);
    }
}
