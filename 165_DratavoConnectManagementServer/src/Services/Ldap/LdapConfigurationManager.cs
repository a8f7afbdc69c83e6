/*
 * Stores, reads, changes, activates and deletes LDAP connection configurations through an Entity
 * Framework context, and tests whether a configuration can reach its directory. Passwords are
 * decrypted in place on every read and passed through LdapMapper.MapSecret with the encryption
 * service just before a save. Add and Update map the view and run the LdapConnectionValidation
 * checks. ValidateConnection then does a live lookup through the directory service before anything
 * is saved, so a configuration that cannot connect throws and is not stored. RemoveAsync uses the
 * security service, so Init must supply it before that call, and each successful change is
 * reported to the audit logging service.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Directories;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.WebEntities.Directories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LdapException = System.DirectoryServices.Protocols.LdapException;
using DirectoryException = System.DirectoryServices.Protocols.DirectoryException;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

public class LdapConfigurationManager : ILdapConfigurationManager
{
    private readonly IAuditLoggingService auditLoggingService;
    private readonly IEncryptionService encryptionService;
    private readonly IDirectoryService directoryService;
    /// <summary>
    /// Not readonly and not set by the constructor; it stays null until Init supplies it, and
    /// RemoveAsync dereferences it.
    /// </summary>
    private ISecurityService securityService;

    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// ldap response status codes
    /// see https://ldap.com/ldap-result-code-reference-core-ldapv3-result-codes
    /// </summary>
    private const int InvalidCredentialsErrorCode = 49;

    public LdapConfigurationManager(
        IAuditLoggingService auditLoggingService,
        IEncryptionService encryptionService,
        IDirectoryService directoryService)
    {
        this.auditLoggingService = auditLoggingService;
        this.encryptionService = encryptionService;
        this.directoryService = directoryService;
    }

    /// <summary>
    /// Supplies the security service apart from construction; RemoveAsync depends on it, so Init
    /// must run before any delete.
    /// </summary>
    public void Init(ISecurityService securityService)
    {
        this.securityService = securityService;
    }

    /// <summary>
    /// True only when a row with this id exists and is flagged active; an unknown id gives false
    /// rather than an exception.
    /// </summary>
    public async Task<bool> IsActiveAsync(ApplicationDbContext context, int id)
    {
        return await context.LdapConnectionConfigurations.AnyAsync(x => x.Id == id && x.IsActive);
    }

    public async Task<LdapConnectionConfiguration> ActivateAsync(ApplicationDbContext context, int id)
    {
        var newActiveEntity = await context.LdapConnectionConfigurations
            .FirstOrDefaultAsync(x => x.Id == id)
            .ConfigureAwait(false);

        if (newActiveEntity == null)
        {
            throw new EntityNotFoundException(WebEntities.ErrorCode.LdapConnectionNotFound, id.ToString());
        }

        // Clears the flag on every active row in this context before setting the new one, so the
        // single save below leaves the chosen entity as the only active configuration. If the
        // requested entity was already active, it is the same tracked instance, which is cleared
        // here and set again just below.
        await DeactivateActiveConnectionInternalAsync(context);

        // Snapshot of the entity before IsActive is set, passed to the audit log as the previous
        // value.
        var oldValueAuditLog = (LdapConnectionConfiguration)newActiveEntity.Clone();
        newActiveEntity.IsActive = true;

        await context.SaveChangesAsync().ConfigureAwait(false);
        auditLoggingService.LdapConnectionUpdated(id, newActiveEntity, oldValueAuditLog);

        // Reloads through GetAsync (untracked, attributes included, password decrypted) instead of
        // returning the tracked entity.
        return await GetAsync(context, id);
    }

    public async Task DeactivateAsync(ApplicationDbContext context)
    {
        // Only flags the loaded rows, so the save that follows is what persists the change; with
        // no active configuration, nothing is written.
        await DeactivateActiveConnectionInternalAsync(context);
        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task<List<LdapConnectionConfiguration>> GetAllAsync(ApplicationDbContext context)
    {
        // The query is untracked, so decrypting passwords in place below is not picked up by a
        // later SaveChanges on this context.
        var entities = await ConnectionsWithAttributesQueryable(context).ToListAsync();
        foreach (var entity in entities)
        {
            entity.UserPassword = encryptionService.Decrypt(entity.UserPassword);
        }

        return entities;
    }

    /// <summary>
    /// A null id selects the active configuration instead of a specific row; the result is null
    /// when nothing matches.
    /// </summary>
    public async Task<LdapConnectionConfiguration> GetAsync(ApplicationDbContext context, int? id = null)
    {
        return await GetInternalAsync(context, id, asNoTracking: true);
    }

    public async Task<LdapConnectionConfiguration> AddAsync(ApplicationDbContext context, LdapUpdateDirectoryView ldapConnection)
    {
        LdapConnectionValidation.ValidateCertificate(ldapConnection);

        if (ldapConnection.UserPassword != null)
        {
            // Trims surrounding whitespace from the supplied secret; a null password view or a
            // null secret is left unchanged.
            ldapConnection.UserPassword.Secret = ldapConnection.UserPassword.Secret?.Trim();
        }

        var entity = LdapMapper.Map(ldapConnection);
        entity.DirectoryReferenceId = Guid.NewGuid();
        // New configurations start inactive and only become active through ActivateAsync.
        entity.IsActive = false;
        entity.LastModified = DateTime.UtcNow;

        await LdapConnectionValidation.ValidateAsync(context, entity);
        LdapConnectionValidation.ValidateCredentials(entity);
        LdapConnectionValidation.ValidateSchema(ldapConnection.Schema);

        // Attributes are mapped with connection id 0 because the row has no key yet; they are
        // attached through the navigation list and saved together with the entity.
        entity.LdapConfigurationAttributes = LdapMapper.Map(ldapConnection.Schema, 0);

        // Check connection availability only after all check done
        ValidateConnection(entity);

        // The password is passed through MapSecret only after the live test, which binds with the
        // plain value; reads decrypt it again.
        entity.UserPassword = LdapMapper.MapSecret(entity.UserPassword, encryptionService);
        var entry = context.LdapConnectionConfigurations.Add(entity);
        await context.SaveChangesAsync().ConfigureAwait(false);
        auditLoggingService.LdapConnectionCreated(entry.Entity.Id, entry.Entity);

        return await GetAsync(context, entry.Entity.Id);
    }

    public async Task<LdapConnectionConfiguration> UpdateAsync(
        ApplicationDbContext context,
        int id,
        LdapUpdateDirectoryView ldapConnection)
    {
        // Loaded tracked and with attributes, so the in-place mapping and attribute list edits
        // below are written by SaveChangesAsync; the password arrives decrypted.
        var targetEntity = await GetInternalAsync(context, id, false);

        if (targetEntity == null)
        {
            throw new EntityNotFoundException(WebEntities.ErrorCode.LdapConnectionNotFound, id.ToString());
        }

        var oldValueAuditLog = (LdapConnectionConfiguration)targetEntity.Clone();

        // Maps the view onto the tracked entity in place, before validation runs on the merged
        // values.
        LdapMapper.Map(ldapConnection, targetEntity);

        await LdapConnectionValidation.ValidateAsync(context, targetEntity);
        LdapConnectionValidation.ValidateCredentials(targetEntity);
        LdapConnectionValidation.ValidateSchema(ldapConnection.Schema);

        // Replaces the attribute rows only when the new schema maps to a different set.
        await UpdateAttributesAsync(context, targetEntity, ldapConnection.Schema).ConfigureAwait(false);

        // The live test uses the merged values and the plain password; a failure throws before
        // anything is saved.
        ValidateConnection(targetEntity);
        targetEntity.UserPassword = LdapMapper.MapSecret(targetEntity.UserPassword, encryptionService);
        await context.SaveChangesAsync().ConfigureAwait(false);
        auditLoggingService.LdapConnectionUpdated(id, targetEntity, oldValueAuditLog);

        return await GetAsync(context, id);
    }

    public async Task RemoveAsync(ApplicationDbContext context, int id)
    {
        // Loaded tracked so that context.Remove can delete this instance.
        var existingEntity = await context.LdapConnectionConfigurations
            .FirstOrDefaultAsync(x => x.Id == id)
            .ConfigureAwait(false);

        if (existingEntity == null)
        {
            throw new EntityNotFoundException(WebEntities.ErrorCode.LdapConnectionNotFound, id.ToString());
        }

        // Validate doesn't have any user or group associated with the given connection
        if ((await securityService.GetAllUsers(context, true, null, null, null, "Id", null, id, IDPSource.Ldap.ToString())).Any())
        {
            // Any user tied to this connection with the Ldap source blocks the delete; the same
            // check follows for groups.
            throw new InvalidArgumentException(WebEntities.ErrorCode.LdapConnectionFailedToDeleteUserExists, "Remove all users related to the LDAP connection");
        }

        // Only the TotalCount of the group result is checked: a count above zero refuses the
        // delete.
        if ((await securityService.GetGroupsAsync(context, null, null, "Id", false, 0, 1, id, IDPSource.Ldap.ToString())).TotalCount > 0)
        {
            throw new InvalidArgumentException(WebEntities.ErrorCode.LdapConnectionFailedToDeleteGroupExists, "Remove all groups related to the LDAP connection");
        }

        context.Remove(existingEntity);
        await context.SaveChangesAsync().ConfigureAwait(false);

        auditLoggingService.LdapConnectionDeleted(id, existingEntity);
    }

    /// <summary>
    /// Builds a new dictionary on each call, holding one entry: the Active Directory default
    /// schema.
    /// </summary>
    public Dictionary<DirectoriesProviderType, LdapSchemaDefaultView> GetDefaultSchemas()
    {
        return new Dictionary<DirectoriesProviderType, LdapSchemaDefaultView>
        {
            { DirectoriesProviderType.ActiveDirectory, LdapDefaultSchemas.ActiveDirectory },
        };
    }

    /// <summary>
    /// Errors while loading the configuration become an inaccessible health state carrying the
    /// message, not an exception. A missing configuration comes back as null and is reported by
    /// TestInternalAsync with ConfigurationExists false.
    /// </summary>
    public async Task<DirectoryConnectionHealthState> TestAsync(ApplicationDbContext dbContext, int? id = null)
    {
        LdapConnectionConfiguration configuration;
        try
        {
            configuration = await GetAsync(dbContext, id);
        }
        catch (Exception ex)
        {
            return new DirectoryConnectionHealthState
            {
                Accessible = false,
                Error = ex.Message
            };
        }

    return TestInternalAsync(configuration);
}

    /// <summary>
    /// Runs a connection availability test using the given LDAP configuration.
    /// </summary>
    private DirectoryConnectionHealthState TestInternalAsync(LdapConnectionConfiguration connection)
    {
        var healthState = new DirectoryConnectionHealthState();

        try
        {
            if (connection != null)
            {
                healthState.ConfigurationExists = true;
                healthState.Name = connection.Name;
                // Example: with Server null and Port 636 the address reads "?:636".
                healthState.Address = $"{connection.Server ?? "?"}:{connection.Port}";

                if (!string.IsNullOrEmpty(connection.RootCertificatePem))
                {
                    // Parsing happens inside the try, so a malformed PEM ends as Accessible false
                    // with the parser's message.
                    var rootCertificate = System.Security.Cryptography.X509Certificates.X509Certificate2.CreateFromPem(connection.RootCertificatePem);
                    healthState.RootCertificate = new Common.HealthCheck.CertificateData(
                        rootCertificate.Thumbprint,
                        Common.ComponentType.Broker,
                        rootCertificate.NotAfter,
                        Common.Certificate.CertificateType.root,
                        Common.Certificate.Protocol.Http,
                        Common.ComponentType.Ldap,
                        connection.Port,
                        false);
                }

                // The lookup of a random GUID as a SID is only a probe: if the call returns at
                // all, the connection works, whatever it finds. The context is disposed at the end
                // of this if block.
                using var context = directoryService.CreateContext(connection);
                var testSid = Guid.NewGuid().ToString();
                context.GetGroupBySid(testSid);
                healthState.Accessible = true;
            }
            else
            {
                healthState.ConfigurationExists = false;
                healthState.Accessible = false;
            }
        }
        catch (Exception e)
        {
            // Only an LdapException with result code 49 marks InvalidCredentials; other directory
            // errors just end inaccessible.
            if (e is DirectoryException)
            {
                if (e is LdapException ldapException && ldapException.ErrorCode == InvalidCredentialsErrorCode)
                {
                    healthState.InvalidCredentials = true;
                }
            }
            else if (e is UnavailableServiceException unavailableException)
            {
                // An unavailable-service error is mapped to the agent or broker flag by its error
                // code; any other code sets neither flag.
                if (unavailableException.ErrorCode == WebEntities.ErrorCode.UnAvailableServiceCloudLinkAgent)
                {
                    healthState.CloudLinkAgentUnavailable = true;
                }
                else if (unavailableException.ErrorCode == WebEntities.ErrorCode.UnAvailableServiceCloudLinkBroker)
                {
                    healthState.CloudLinkBrokerUnavailable = true;
                }
            }
            else if (e is FailedServiceCallException failedException)
            {
                // For a failed service call, only the broker code is mapped to a flag.
                if (failedException.ErrorCode == WebEntities.ErrorCode.UnAvailableServiceCloudLinkBroker)
                {
                    healthState.CloudLinkBrokerUnavailable = true;
                }
            }

            // Every caught exception, whatever its type, ends with Accessible false and its
            // message kept.
            healthState.Accessible = false;
            healthState.Error = e.Message;
        }

        return healthState;
    }

    /// <summary>
    /// Turns the health state into exceptions in a fixed order: invalid credentials, agent
    /// unavailable, broker unavailable, then a generic connect failure; a reachable result returns
    /// silently.
    /// </summary>
    private void ValidateConnection(LdapConnectionConfiguration connection)
    {
        // Perform a connection availability check to ensure all required fields are valid.
        var result = TestInternalAsync(connection);

        // Checked before Accessible because a credential failure is also inaccessible and would
        // otherwise get the generic connect error.
        if (result.InvalidCredentials)
        {
            throw new InvalidArgumentException(WebEntities.ErrorCode.LdapConnectionInvalidCredentials, "Invalid credentials");
        }

        if (!result.Accessible)
        {
            if (result.CloudLinkAgentUnavailable)
            {
                throw new InvalidArgumentException(WebEntities.ErrorCode.UnAvailableServiceCloudLinkAgent, result.Error);
            }

            if (result.CloudLinkBrokerUnavailable)
            {
                throw new InvalidArgumentException(WebEntities.ErrorCode.UnAvailableServiceCloudLinkBroker, result.Error);
            }

            throw new InvalidArgumentException(WebEntities.ErrorCode.LdapConnectionFailedToConnect, "Failed to connect: " + result.Error);
        }
    }

    /// <summary>
    /// The new schema is compared with the tracked attribute list; on any difference the whole list
    /// is cleared and refilled, and the save in UpdateAsync writes the result.
    /// </summary>
    private async Task UpdateAttributesAsync(
        ApplicationDbContext context,
        LdapConnectionConfiguration ldapConnection,
        LdapSchemaView updatedSchema)
    {
        // Query existing attributes
        var existingAttributes = ldapConnection.LdapConfigurationAttributes;
        // Mapped with the real connection id so the comparison and the new rows refer to this
        // configuration.
        var targetConfigurationAttributes = LdapMapper.Map(updatedSchema, ldapConnection.Id);

        if (LdapMapper.AreEqual(existingAttributes, targetConfigurationAttributes))
        {
            return;
        }

        // Remove existing attributes
        ldapConnection.LdapConfigurationAttributes.RemoveRange(0, ldapConnection.LdapConfigurationAttributes.Count);

        // Add new attributes to the connection
        ldapConnection.LdapConfigurationAttributes.AddRange(targetConfigurationAttributes);
    }

    /// <summary>
    /// Attributes are always eager-loaded; tracking is turned off by default and kept only when the
    /// caller asks for it, as UpdateAsync does.
    /// </summary>
    private IQueryable<LdapConnectionConfiguration> ConnectionsWithAttributesQueryable(
        ApplicationDbContext context,
        bool asNoTracking = true)
    {
        if (!asNoTracking)
        {
            return context.LdapConnectionConfigurations.Include(x => x.LdapConfigurationAttributes);
        }

        return context.LdapConnectionConfigurations.AsNoTracking().Include(x => x.LdapConfigurationAttributes);
    }

    /// <summary>
    /// Changes only the in-memory flags; callers must call SaveChangesAsync for them to persist, as
    /// ActivateAsync and DeactivateAsync do.
    /// </summary>
    private async Task DeactivateActiveConnectionInternalAsync(ApplicationDbContext context)
    {
        var entities = await context.LdapConnectionConfigurations
                            .Where(x => x.IsActive == true)
                           .ToListAsync()
                           .ConfigureAwait(false);

        foreach (var entity in entities)
        {
            entity.IsActive = false;
        }
    }

    private async Task<LdapConnectionConfiguration?> GetInternalAsync(ApplicationDbContext context, int? id, bool asNoTracking)
    {
        // With an id, the row is matched by key; with no id, it is the first active configuration.
        var entity = id.HasValue
            ? await ConnectionsWithAttributesQueryable(context, asNoTracking).FirstOrDefaultAsync(x => x.Id == id)
            : await ConnectionsWithAttributesQueryable(context, asNoTracking).FirstOrDefaultAsync(x => x.IsActive);

        if (entity == null)
        {
            return null;
        }

        // Decrypts in place; on UpdateAsync's tracked load this plain value is passed through
        // MapSecret again before saving.
        entity.UserPassword = encryptionService.Decrypt(entity.UserPassword);
        return entity;
    }
}
