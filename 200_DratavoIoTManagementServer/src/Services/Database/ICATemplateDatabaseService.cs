using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Specifies the contract for a service that manages the creation, retrieval, update and deletion of certificate authority templates in the database.
    /// </summary>
    public interface ICATemplateDatabaseService
    {
        /// <summary>
        /// Creates a new Certificate Authority template in the database.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="caTemplate">The Certificate Authority Template to create.</param>
        Task<CertificateAuthorityTemplate> CreateCATemplateAsync(ApplicationDbContext dbContext,
            CertificateAuthorityTemplate caTemplate);

        /// <summary>
        /// Updates an existing Certificate Authority Template in the database.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="caTemplate">The updated Certificate Authority Template.</param>
        /// <param name="caTemplateId">Id of the Certificate Authority Template to update.</param>
        Task<(CertificateAuthorityTemplate oldTemplate, CertificateAuthorityTemplate newTemplate)> UpdateCATemplateAsync(ApplicationDbContext dbContext,
            CertificateAuthorityTemplate caTemplate, int caTemplateId);

        /// <summary>
        /// Deletes given Certificate Authority Templates.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="caTemplateIds">Enumerable of Certificate Authority Template Ids to be deleted.</param>
        Task<List<CertificateAuthorityTemplate>> DeleteCATemplatesAsync(ApplicationDbContext dbContext, IEnumerable<int> caTemplateIds);

        /// <summary>
        /// Fetches specific number of Certificate Authority Templates.
        /// </summary>
        /// <param name="dbContext">The database context</param>
        /// <param name="sortProperty">The property by which to sort.</param>
        /// <param name="sortAsc">True, if sort should be ascending.</param>
        /// <param name="skip">Number of items to skip.</param>
        /// <param name="take">Number of items to take.</param>
        PaginatedItems<CertificateAuthorityTemplate> GetCertificateAuthorityTemplates(ApplicationDbContext dbContext, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Retrieves Certificate Authority Template by Id.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="caTemplateId">Id of the Certificate Authority Template to fetch.</param>
        /// <param name="shouldThrow">Determines if exception should be thrown if certificate authority template is not found.</param>
        Task<CertificateAuthorityTemplate> GetCATemplateByIdAsync(ApplicationDbContext dbContext, int caTemplateId, bool shouldThrow = true);
    }
}
