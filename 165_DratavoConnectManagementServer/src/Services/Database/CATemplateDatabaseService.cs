/*
 * Stores and reads certificate authority templates through an EF Core context passed into each
 * call, keeping TemplateJson encrypted in the database while handing callers plaintext. Writes
 * encrypt the JSON, save, then detach the entity and put the plaintext back, so the context never
 * tracks an entity whose JSON differs from the stored row. Reads use no-tracking queries and
 * decrypt in place. Update and delete first check that the target rows exist and throw
 * EntityNotFoundException if they do not, and delete also refuses when a certificate template
 * still links to any of the ids. Besides the static logger, the injected encryption service is the
 * only instance state.
 */
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Linq.Expressions;
using System.Reflection;
namespace Dratavo.Connect.ManagementServer.Services.Database;
/// <summary>
/// Certificate authority template database service
/// </summary>
public class CATemplateDatabaseService : ICATemplateDatabaseService
{
    /// <summary>
    /// GetCurrentMethod here is the static initializer, so DeclaringType is this class and log
    /// entries carry its context.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    private IEncryptionService encryptionService;
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="encryptionService">Encryption Service</param>
    public CATemplateDatabaseService(IEncryptionService encryptionService)
    {
        this.encryptionService = encryptionService;
    }

    /// <summary>
    /// Create CA Template
    /// </summary>
    /// <param name="dbContext">Database Context</param>
    /// <param name="caTemplate">Certificate Authority Template</param>
    public async Task<CertificateAuthorityTemplate> CreateCATemplateAsync(ApplicationDbContext dbContext, CertificateAuthorityTemplate caTemplate)
    {
        Log.Debug("Certificate authority template added for {CaTemplateAuthorityType} and name {CaTemplateName}", caTemplate.AuthorityType, caTemplate.Name);
        // Kept so the returned entity can carry readable JSON after the encrypted value has been
        // saved.
        var unencryptedJson = caTemplate.TemplateJson;
        caTemplate.TemplateJson = encryptionService.Encrypt(caTemplate.TemplateJson);
        var created = dbContext.CertificateAuthorityTemplates.Add(caTemplate).Entity;
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        // Detaching must come before restoring the plaintext; otherwise the tracked entity would
        // be marked modified and a later SaveChanges on the same context would write unencrypted
        // JSON.
        dbContext.Entry(created).State = EntityState.Detached;
        created.TemplateJson = unencryptedJson;
        return created;
    }

    /// <summary>
    /// Update CA Template
    /// </summary>
    /// <param name="dbContext">Database Context</param>
    /// <param name="caTemplate">Certificate Template</param>
    public async Task<(CertificateAuthorityTemplate, CertificateAuthorityTemplate)> UpdateCATemplateAsync(ApplicationDbContext dbContext, CertificateAuthorityTemplate caTemplate, int caTemplateId)
    {
        Log.Debug("Certificate authority template updated for {CaTemplateAuthorityType} with id {CaTemplateId}", caTemplate.AuthorityType, caTemplate.Id);
        // A tracked query, so the property edits below are picked up by SaveChangesAsync. The row
        // is found by the caTemplateId argument; caTemplate.Id is used only in the log message
        // above.
        var existingCATemplate = await dbContext.CertificateAuthorityTemplates.FirstOrDefaultAsync(x => x.Id == caTemplateId).ConfigureAwait(false);
        if (existingCATemplate == null)
        {
            Log.Error("CA Template Id {CaTemplateId} does not exist in db and cannot be updated", caTemplateId);
            throw new EntityNotFoundException(ErrorCode.CATemplateNotFound, caTemplateId);
        }
        // The authority type of a stored template is immutable, and a mismatch is reported through
        // EntityNotFoundException with the AuthorityTypeUpdateNotAllowed code.
        if (existingCATemplate.AuthorityType != caTemplate.AuthorityType)
        {
            Log.Error("CA Template Id {CaTemplateId} cannot be updated as authority type should not be modified", caTemplateId);
            throw new EntityNotFoundException(ErrorCode.AuthorityTypeUpdateNotAllowed, caTemplateId);
        }

        var unencryptedJson = caTemplate.TemplateJson;
        try
        {
            // The clone is taken before any field is changed, so it holds the previous state, and
            // its JSON is decrypted so both returned items are plaintext.
            var oldCATemplate = existingCATemplate.Clone();
            oldCATemplate.TemplateJson = encryptionService.Decrypt(oldCATemplate.TemplateJson);
            // Only name, JSON, agent and last-modified fields are copied; the authority type and
            // every other stored column keep their database values.
            existingCATemplate.Name = caTemplate.Name;
            existingCATemplate.TemplateJson = encryptionService.Encrypt(unencryptedJson);
            existingCATemplate.LastModifiedBy = caTemplate.LastModifiedBy;
            existingCATemplate.LastModifiedDate = caTemplate.LastModifiedDate;
            existingCATemplate.CloudLinkAgentId = caTemplate.CloudLinkAgentId;
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
            return (existingCATemplate, oldCATemplate);
        }
        finally
        {
            // Runs after success and after a failed save alike, so the entity always ends detached
            // with plaintext JSON, and the first tuple item the caller receives is readable.
            dbContext.Entry(existingCATemplate).State = EntityState.Detached;
            existingCATemplate.TemplateJson = unencryptedJson;
        }
    }

    /// <summary>
    /// Delete CA Template
    /// </summary>
    /// <param name="dbContext">Database Context</param>
    /// <param name="caTemplateIds">CA Template Ids</param>
    public async Task<List<CertificateAuthorityTemplate>> DeleteCATemplatesAsync(ApplicationDbContext dbContext, IEnumerable<int> caTemplateIds)
    {
        Log.Information("Certificate authority template with ids {Join} to be deleted", String.Join(",", caTemplateIds));
        var existingCATemplates = await dbContext.CertificateAuthorityTemplates.Where(x => caTemplateIds.Contains(x.Id)).ToListAsync();
        // Comparing against distinct ids keeps duplicates from failing the check: ids 3,3,5 with
        // rows 3 and 5 gives 2 == 2, while ids 3,7 with only row 3 gives 1 != 2 and reports 7.
        if (existingCATemplates.Count != caTemplateIds.Distinct().Count())
        {
            var notExistingIds = caTemplateIds.Except(existingCATemplates.Select(x => x.Id)).Distinct().ToList();
            string notFoundTemplateIds = string.Join(", ", notExistingIds);
            Log.Error("CA Template Ids {CertIdsString} does not exist in db and cannot be deleted", notFoundTemplateIds);
            throw new EntityNotFoundException(ErrorCode.CATemplateNotFound, notFoundTemplateIds);
        }
        // One linked certificate template blocks the whole batch, and only the first one found is
        // logged.
        var existingCertificateTemplate = await dbContext.CertificateTemplates.FirstOrDefaultAsync(x => caTemplateIds.Contains(x.CaTemplateId));
        if (existingCertificateTemplate is not null)
        {
            Log.Error("CA Template Id {CaTemplateId} cannot be delete as it has linked certificate template {Id}", existingCertificateTemplate.CaTemplateId, existingCertificateTemplate.Id);
            throw new InvalidArgumentException(ErrorCode.CertificateTemplateLinkedWithThisCATemplate, nameof(caTemplateIds));
        }
        // Deletes with the same id predicate; the rows loaded above are returned as the deleted
        // templates, still holding encrypted JSON.
        await dbContext.DeleteWhereAsync<CertificateAuthorityTemplate>(caTemplate => caTemplateIds.Contains(caTemplate.Id));
        return existingCATemplates;
    }

    /// <summary>
    /// Get CA Template
    /// </summary>
    /// <param name="dbContext">Database Context</param>
    /// <param name="sortProperty">Sort Property</param>
    /// <param name="sortAsc">Sort in Ascending or Descending</param>
    /// <param name="skip">Page index</param>
    /// <param name="take">Page Size</param>
    public PaginatedItems<CertificateAuthorityTemplate> GetCertificateAuthorityTemplates(ApplicationDbContext dbContext, string sortProperty, bool sortAsc, int skip, int take)
    {
        // No tracking, so decrypting Items in place below cannot mark entities modified or reach
        // the database.
        var caTemplates = dbContext.CertificateAuthorityTemplates
            .AsNoTracking()
            .Include(x => x.CloudLinkAgent);
        var paginatedResults = new PaginatedItems<CertificateAuthorityTemplate>();
        // create orderby predicate if needed
        if (!sortProperty.IsNullOrEmpty() && sortProperty.ToLower().Equals("numberoftemplates"))
        {
            Expression<Func<CertificateAuthorityTemplate, int>> sortCondition = (t) => t.CertificateTemplates.Count;
            paginatedResults = caTemplates.Paginate(skip, take, null, sortCondition, null, sortAsc);
        }
        else
        {
            paginatedResults = caTemplates.Paginate(skip, take, null, sortProperty, sortAsc);
        }
        // Only the rows of the requested page are decrypted.
        foreach (var caTemplate in paginatedResults.Items)
        {
            caTemplate.TemplateJson = encryptionService.Decrypt(caTemplate.TemplateJson);
        }
        return paginatedResults;
    }

    /// <summary>
    /// Get CA Template By Id
    /// </summary>
    /// <param name="dbContext">Database Context</param>
    /// <param name="caTemplateId">CA Template Id</param>
    public async Task<CertificateAuthorityTemplate> GetCATemplateByIdAsync(ApplicationDbContext dbContext, int caTemplateId, bool shouldThrow = true)
    {
        Log.Debug("Certificate authority template with id {CaTemplateId} to be fetched", caTemplateId);
        var caTemplate = await dbContext.CertificateAuthorityTemplates
            .AsNoTracking()
            .Include(x => x.CloudLinkAgent)
            .FirstOrDefaultAsync(x => x.Id == caTemplateId).ConfigureAwait(false);
        // With shouldThrow false, a missing id returns null instead of throwing.
        if (caTemplate is null && shouldThrow)
        {
            Log.Error("CA Template Id {CaTemplateId} does not exist in db and cannot be fetched", caTemplateId);
            throw new EntityNotFoundException(ErrorCode.CATemplateNotFound, caTemplateId);
        }

        if (caTemplate is not null)
        {
            caTemplate.TemplateJson = encryptionService.Decrypt(caTemplate.TemplateJson);
        }
        return caTemplate;
    }
}
