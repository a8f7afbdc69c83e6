/*
 * Validates, stores, reads, deletes and connection-tests certificate authority templates of three
 * kinds: generic SCEP, ADCS and EJBCA. Each kind keeps its own settings as a JSON string inside
 * one database record. Create and update both go through ValidateViewAndCreateCATemplateAsync. It
 * checks the common fields and cloud-link support, then hands off to a per-type validator that
 * turns the view into a database model, serializes it and wraps it with
 * CreateCertificateAuthorityTemplateObject. On update the stored JSON is read back, so secrets
 * left blank or marked as present can fall back to their saved values. Reads go the other way
 * through CreateCaTemplateViewFromDbObject, and each create, update and delete is reported to the
 * audit logging service after the database call returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

/// <summary>
/// Dependencies arrive through the primary constructor and are copied into get-only properties. The
/// class holds no other instance state, so every call works only on the ApplicationDbContext and
/// view passed to it.
/// </summary>
public class CATemplateService(
    ICATemplateDatabaseService caTemplateDatabaseService,
    ICertificateManagementService certificateManagementService,
    IAuditLoggingService auditLoggingService,
    IEncryptionService encryptionService,
    ICloudLinkDatabaseService cloudLinkDatabaseService) : ICATemplateService
{
    /// <summary>
    /// Inclusive upper bound for SCEP RetryAttempts, checked by both the generic SCEP validator and
    /// the ADCS SCEP branch. A value of 60 passes, while 61 or any negative value is rejected with
    /// InvalidRetryAttempts.
    /// </summary>
    private const int MaxRetryAttempts = 60;
    /// <summary>
    /// Inclusive upper bound for RetryDelayInSeconds in the same two validators. Delays from 0 to
    /// 1200 seconds are accepted, and 1201 fails with InvalidRetryDelay.
    /// </summary>
    private const int MaxRetryDelay = 1200;
    /// <summary>
    /// A static Serilog logger whose source context is this class, found by reflection from the
    /// static initializer. It is shared by the static CreateCaTemplateViewFromDbObject and by the
    /// instance methods.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private ICATemplateDatabaseService CATemplateDatabaseService { get; } = caTemplateDatabaseService;
    private ICertificateManagementService CertificateManagementService { get; } = certificateManagementService;
    private IAuditLoggingService AuditLoggingService { get; } = auditLoggingService;
    private IEncryptionService EncryptionService { get; } = encryptionService;

    /// <summary>
    /// Used only by ValidateCloudLinkSupportAsync to look up a cloud-link agent id when the
    /// authority type supports cloud links.
    /// </summary>
    private ICloudLinkDatabaseService CloudLinkDatabaseService { get; } = cloudLinkDatabaseService;

    /// <summary>
    /// Validation runs before anything is written, so an invalid view throws and nothing is stored.
    /// The audit entry uses the Id of the record the database service returns, not the Id sent in
    /// the view.
    /// </summary>
    public async Task CreateCATemplateAsync(ApplicationDbContext dbContext, CATemplateView caTemplateView, int userId)
    {
        var certificateAuthorityTemplate = await ValidateViewAndCreateCATemplateAsync(dbContext, caTemplateView, userId);
        Log.Information("Creating CA template for authorityType: {AuthorityType} , name : {Name}", caTemplateView.AuthorityType, caTemplateView.Name);
        var createdTemplate = await CATemplateDatabaseService.CreateCATemplateAsync(dbContext, certificateAuthorityTemplate).ConfigureAwait(false);
        AuditLoggingService.CATemplateCreated(createdTemplate.Id, caTemplate: createdTemplate);
    }

    public async Task UpdateCATemplateAsync(ApplicationDbContext dbContext, CATemplateView caTemplateView, int caTemplateId, int userId)
    {
        // The existing record is loaded first. A missing id then fails with
        // EntityNotFoundException before any validation, and the validators can reuse saved
        // secrets from the record's TemplateJson.
        var existingCertificateAuthorityTemplate = await CATemplateDatabaseService.GetCATemplateByIdAsync(dbContext, caTemplateId, true).ConfigureAwait(false);
        if (existingCertificateAuthorityTemplate == null)
        {
            Log.Error("CA Template Id {CaTemplateId} does not exist in db and cannot be updated", caTemplateId);
            throw new EntityNotFoundException(ErrorCode.CATemplateNotFound, caTemplateId);
        }

        // Passing the existing record puts the validators in update mode. Blank or present-marked
        // secrets fall back to stored ones, and the new object leaves CreatedBy and CreationDate
        // unset.
        var updatedCertificateAuthorityTemplate = await ValidateViewAndCreateCATemplateAsync(dbContext, caTemplateView, userId, existingCertificateAuthorityTemplate);

        Log.Information("Updating CA template for id: {CaTemplateId}", caTemplateId);
        // The database service returns a pair: the first item is the template before the change
        // and the second is the template after it. Both go to the audit log as old and new values.
        var result = await CATemplateDatabaseService.UpdateCATemplateAsync(dbContext, updatedCertificateAuthorityTemplate, caTemplateId).ConfigureAwait(false);
        var oldTemplate = result.Item1;
        var updatedTemplate = result.Item2;
        AuditLoggingService.CATemplateUpdated(caTemplateId, newValue: updatedTemplate, oldValue: oldTemplate);
    }

    /// <summary>
    /// Tests the template exactly as stored, without running view validation again. A missing id
    /// throws EntityNotFoundException rather than returning false.
    /// </summary>
    public async Task<bool> TestConnectionById(ApplicationDbContext dbContext, int caTemplateId)
    {
        var existingCaTemplate = await CATemplateDatabaseService.GetCATemplateByIdAsync(dbContext, caTemplateId, true).ConfigureAwait(false);
        if (existingCaTemplate == null)
        {
            Log.Error("CA Template Id {CaTemplateId} does not exist in db and connection cannot be tested", caTemplateId);
            throw new EntityNotFoundException(ErrorCode.CATemplateNotFound, caTemplateId);
        }

        // The null check on the injected service makes the method return false, not throw, when no
        // certificate management service is present. Exceptions raised by the connection test
        // itself are not caught here and reach the caller.
        if (CertificateManagementService != null && await CertificateManagementService.TestConnectionAsync(existingCaTemplate, CancellationToken.None))
        {
            Log.Information("Success to connect to CA server with CA template:{Name}", existingCaTemplate.Name);
            return true;
        }

        Log.Error("Fail to connect to CA server with CA template:{Name}", existingCaTemplate.Name);
        return false;
    }

    public async Task DeleteCATemplatesAsync(ApplicationDbContext dbContext, IEnumerable<int> caTemplateIds)
    {
        // The ids are joined into one comma-separated string for the log before the database call.
        // An empty sequence logs an empty list and still calls the database service.
        Log.Information("Deleting CA template for ids: {Join}", string.Join(",", caTemplateIds));
        var deletedCATemplates = await CATemplateDatabaseService.DeleteCATemplatesAsync(dbContext, caTemplateIds).ConfigureAwait(false);
        // The audit log receives the templates the database service reports as deleted, copied
        // into a list.
        AuditLoggingService.CATemplatesDeleted(deletedCATemplates.ToList());
    }

    public PaginatedItems<CATemplateView> GetCertificateAuthorityTemplates(ApplicationDbContext dbContext,
        string sortProperty, bool sortAsc, int skip, int take)
    {
        // Sorting and paging are left to the database service. This method only maps each record
        // of the returned page to a view and copies TotalCount unchanged.
        var templates = CATemplateDatabaseService.GetCertificateAuthorityTemplates(dbContext, sortProperty, sortAsc,
            skip,
            take);

        // Every record passes through CreateCaTemplateViewFromDbObject. One record with unreadable
        // JSON or an unknown authority type throws and fails the whole page, not just that item.
        var templateViews = templates.Items.Select(CreateCaTemplateViewFromDbObject).ToList();

        var paginatedTemplateViews = new PaginatedItems<CATemplateView>()
        {
            Items = templateViews,
            TotalCount = templates.TotalCount
        };

        return paginatedTemplateViews;
    }

    /// <summary>
    /// A missing id throws EntityNotFoundException. Otherwise the stored JSON is turned into the
    /// type-specific view by the same mapping used for paged reads.
    /// </summary>
    public async Task<CATemplateView> GetCATemplateByIdAsync(ApplicationDbContext dbContext, int caTemplateId)
    {
        Log.Information("Fetching CA template for id: {CaTemplateId}", caTemplateId);
        var template =
            await CATemplateDatabaseService.GetCATemplateByIdAsync(dbContext, caTemplateId, true).ConfigureAwait(false);
        if (template == null)
        {
            Log.Error("CA Template Id {CaTemplateId} does not exist in db and cannot be fetched", caTemplateId);
            throw new EntityNotFoundException(ErrorCode.CATemplateNotFound, caTemplateId);
        }

        return CreateCaTemplateViewFromDbObject(template);
    }

    /// <summary>
    /// Tests an unsaved view. It builds a throwaway CertificateAuthorityTemplate from the view and
    /// hands it to the certificate management service, without saving anything and without the
    /// field checks that create and update apply. userId only fills the modification and creation
    /// fields of that throwaway object.
    /// </summary>
    public async Task<bool> TestConnectionAsync(ApplicationDbContext context, CATemplateView caTemplateView, int userId)
    {
        Log.Information("Test Connection CA: {AuthorityType} , name : {Name}", caTemplateView.AuthorityType,
            caTemplateView.Name);
        // Cloud-link support is still checked here. A cloud-link agent id on a type without
        // cloud-link support throws InvalidArgumentException instead of producing a false result.
        await ValidateCloudLinkSupportAsync(context, caTemplateView);
        CertificateAuthorityTemplate certificateAuthorityTemplate = null;
        // The view is serialized once, and each case deserializes that text as its own view type
        // to reach the type-specific fields. The same variable is then reused to hold the
        // database-model JSON passed to the record.
        var certificateAuthorityTemplateView = JsonSerializer.Serialize(caTemplateView);

        switch (caTemplateView.AuthorityType)
        {
            case CAType.Generic_SCEP:
                {
                    //need to deserialize the object in appropriate views
                    //from the view, We need to transform it to Database models because webview are used for translating 
                    var scepHttpTemplateView =
                        JsonSerializer.Deserialize<GenericSCEPTemplateView>(certificateAuthorityTemplateView);
                    // CreateGenericScepTemplateFromView copies the view's static challenge secret
                    // directly, because a view under test has no stored key to fall back to.
                    certificateAuthorityTemplateView =
                        JsonSerializer.Serialize(CreateGenericScepTemplateFromView(scepHttpTemplateView));
                    // isUpdate is false here, so the throwaway object also gets CreatedBy and
                    // CreationDate.
                    certificateAuthorityTemplate = CreateCertificateAuthorityTemplateObject(caTemplateView, userId, false,
                        certificateAuthorityTemplateView);
                    break;
                }

            case CAType.ADCS:
                {
                    // No stored enrollment password exists on this path, so the enrollment
                    // certificate is opened with whatever password the view carries. The helper
                    // returns null when the view has no PKI part or the certificate cannot be
                    // read.
                    var adcsPkiTemplateView = JsonSerializer.Deserialize<AdcsTemplateView>(certificateAuthorityTemplateView);
                    var adcsPkiTemplate = CreateAdcsPkiTemplateFromView(adcsPkiTemplateView, null);
                    // The SCEP part is built whenever AdcsScepTemplateView is present, whatever
                    // UseScep says, and then ChallengeUrl must be an absolute URI, or this case throws.
                    var adcsHttpsTemplate = new AdcsTemplate
                    {
                        AdcsPkiTemplate = adcsPkiTemplate,
                        AdcsScepTemplate = adcsPkiTemplateView.AdcsScepTemplateView == null ? null : new AdcsScepTemplate
                        {
                            ServiceUrl = adcsPkiTemplateView.AdcsScepTemplateView.ServiceUrl,
                            UseScepClient = adcsPkiTemplateView.AdcsScepTemplateView.UseScepClient,
                            UseStaticChallenge = adcsPkiTemplateView.AdcsScepTemplateView.UseStaticChallenge,
                            StaticChallengeKey = adcsPkiTemplateView.AdcsScepTemplateView.StaticChallengeKey?.Secret,
                            Thumbprint = adcsPkiTemplateView.AdcsScepTemplateView.Thumbprint,
                            RetryAttempts = adcsPkiTemplateView.AdcsScepTemplateView.RetryAttempts,
                            RetryDelayInSeconds = adcsPkiTemplateView.AdcsScepTemplateView.RetryDelayInSeconds,
                            ChallengeUrl = new Uri(adcsPkiTemplateView.AdcsScepTemplateView.ChallengeUrl),
                        }
                    };
                    // Passing null as the old password means a blank or present-marked password in
                    // the view resolves to null here. A non-blank secret is used as sent.
                    adcsHttpsTemplate = UpdateAdcsTemplateWithDataFromView(adcsHttpsTemplate, adcsPkiTemplateView, null);
                    certificateAuthorityTemplateView = JsonSerializer.Serialize(adcsHttpsTemplate);
                    certificateAuthorityTemplate = CreateCertificateAuthorityTemplateObject(caTemplateView, userId, false,
                        certificateAuthorityTemplateView);
                    break;
                }

            case CAType.EJBCA:
                {
                    //need to deserialize the object in appropriate views
                    //from the view, We need to transform it to Database models because webview are used for translating 
                    var ejbcaTemplateView = JsonSerializer.Deserialize<EjbcaTemplateView>(certificateAuthorityTemplateView);
                    // The test model is built by CreateEjbcaTemplateFromView. It reads the
                    // certificates to take their thumbprints and keeps the view's password strings
                    // as they are.
                    certificateAuthorityTemplateView = JsonSerializer.Serialize(CreateEjbcaTemplateFromView(ejbcaTemplateView));
                    certificateAuthorityTemplate = CreateCertificateAuthorityTemplateObject(caTemplateView, userId, false,
                        certificateAuthorityTemplateView);

                    break;
                }
        }

        // A false result or a missing service gives false. Exceptions from the service call are
        // not caught and reach the caller.
        if (CertificateManagementService != null && await CertificateManagementService.TestConnectionAsync(certificateAuthorityTemplate, CancellationToken.None))
        {
            Log.Information("Success to connect to CA server with CA template:{Name}", caTemplateView.Name);
            return true;
        }

        Log.Error("Fail to connect to CA server with CA template:{Name}", caTemplateView.Name);
        return false;
    }

    /// <summary>
    /// Shared entry for create and update. Null view, blank name and unsupported authority type are
    /// rejected first, then cloud-link support is checked, then the per-type validator runs, so the
    /// simple checks throw before any JSON or certificate work. userId defaults to 1 when omitted,
    /// and existingCertificateAuthorityTemplate is null on create.
    /// </summary>
    private async Task<CertificateAuthorityTemplate> ValidateViewAndCreateCATemplateAsync(ApplicationDbContext context, CATemplateView caTemplateView, int userId = 1, CertificateAuthorityTemplate existingCertificateAuthorityTemplate = null)
    {
        CertificateAuthorityTemplate caTemplate = null;
        //common validations
        if (caTemplateView == null)
        {
            Log.Error("CA template view is null");
            throw new InvalidArgumentException(ErrorCode.CATemplateViewNull, nameof(caTemplateView));
        }

        if (string.IsNullOrWhiteSpace(caTemplateView.Name))
        {
            Log.Error("Certificate authority template name is null");
            throw new InvalidArgumentException(ErrorCode.CATemplateNameNull, nameof(caTemplateView.Name));
        }

        // Only these three types pass, and any other AuthorityType value throws
        // CAAuthorityTypeInvalid. Because of that, the switch below always assigns caTemplate
        // before it is returned.
        if (caTemplateView.AuthorityType != CAType.Generic_SCEP && caTemplateView.AuthorityType != CAType.ADCS && caTemplateView.AuthorityType != CAType.EJBCA)
        {
            Log.Error("Certificate authority type is invalid");
            throw new InvalidArgumentException(ErrorCode.CAAuthorityTypeInvalid, nameof(caTemplateView.AuthorityType));
        }

        await ValidateCloudLinkSupportAsync(context, caTemplateView);

        //validate template views and create corresponding template objects
        switch (caTemplateView.AuthorityType)
        {
            case CAType.Generic_SCEP:
                {
                    caTemplate = ValidateGenericSCEPTemplate(caTemplateView, userId, existingCertificateAuthorityTemplate);
                    break;
                }

            case CAType.ADCS:
                {
                    caTemplate = ValidateAdcsTemplate(caTemplateView, userId, existingCertificateAuthorityTemplate);
                    break;
                }

            case CAType.EJBCA:
                {
                    caTemplate = ValidateEjbcaTemplate(caTemplateView, userId, existingCertificateAuthorityTemplate);
                    break;
                }
        }

        return caTemplate;
    }

    /// <summary>
    /// Does nothing when the view has no cloud-link agent id. With an id, a type without cloud-link
    /// support throws CATemplateNotSupportCloudLink. A supported type looks the agent up by id, and
    /// the returned agent is not used here.
    /// </summary>
    private async Task ValidateCloudLinkSupportAsync(ApplicationDbContext context, CATemplateView caTemplateView)
    {
        if (caTemplateView.CloudLinkAgentId.HasValue)
        {
            if (CertificateAuthorityTemplate.HasCloudLinkSupport(caTemplateView.AuthorityType))
            {
                await CloudLinkDatabaseService.GetCloudLinkAgentByIdAsync(context, caTemplateView.CloudLinkAgentId.Value);
            }
            else
            {
                throw new InvalidArgumentException(ErrorCode.CATemplateNotSupportCloudLink, nameof(caTemplateView.CloudLinkAgentId));
            }
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure throws. The order is: service URL present
    /// and absolute, key present when static challenge is on, thumbprint present, retry attempts 0
    /// to 60, retry delay 0 to 1200. The checked values are then copied into a GenericSCEPTemplate,
    /// serialized, and wrapped in a record.
    /// </summary>
    private CertificateAuthorityTemplate ValidateGenericSCEPTemplate(CATemplateView caTemplateView, int userId, CertificateAuthorityTemplate existingCertificateAuthorityTemplate)
    {
        var genericScepHttpTemplateView = JsonSerializer.Serialize(caTemplateView);
        // The incoming view is serialized and read back as GenericSCEPTemplateView to reach the
        // SCEP-specific members.
        var scepHttpTemplateView = JsonSerializer.Deserialize<GenericSCEPTemplateView>(genericScepHttpTemplateView);
        Log.Debug("Received CA Template with Generic SCEP for {Name}", caTemplateView.Name);
        if (string.IsNullOrWhiteSpace(scepHttpTemplateView.ServiceUrl))
        {
            Log.Error("{AuthorityType} template json service url is missing", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.ServiceUrlNull, nameof(scepHttpTemplateView.ServiceUrl));
        }

        // UriKind.Absolute rejects relative text such as a bare path. Only text with a scheme and
        // host passes.
        if (!Uri.TryCreate(scepHttpTemplateView.ServiceUrl, UriKind.Absolute, out _))
        {
            Log.Error("{AuthorityType} template json service url is invalid", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.InvalidServiceUrl, nameof(scepHttpTemplateView.ServiceUrl));
        }

        // The stored key is read only on update and only when the stored JSON is not blank. A JSON
        // document that deserializes to null yields a null key.
        var oldStaticChallengeKey = string.IsNullOrWhiteSpace(existingCertificateAuthorityTemplate?.TemplateJson) ? null : JsonSerializer.Deserialize<GenericSCEPTemplate>(existingCertificateAuthorityTemplate.TemplateJson)?.StaticChallengeKey;
        // The key is resolved in three ways. A present-marked secret keeps the stored key, a blank
        // secret means no key, and any other secret replaces it. Example: on update with a stored
        // key and SecretPresent true, the stored key is kept even though Secret is empty; on
        // create the same input gives null, since nothing is stored.
        var staticChallengeKey = scepHttpTemplateView.StaticChallengeKey != null && scepHttpTemplateView.StaticChallengeKey.SecretPresent ? oldStaticChallengeKey : string.IsNullOrWhiteSpace(scepHttpTemplateView.StaticChallengeKey?.Secret) ? null : scepHttpTemplateView.StaticChallengeKey.Secret;
        // The key is required only when static challenge is enabled. With it disabled, a missing
        // key is accepted.
        if (scepHttpTemplateView.UseStaticChallenge && string.IsNullOrWhiteSpace(staticChallengeKey))
        {
            Log.Error("{AuthorityType} template json static challenge key is missing and static challenge is enabled", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.StaticChallengeKeyNull, nameof(scepHttpTemplateView.StaticChallengeKey));
        }

        if (string.IsNullOrWhiteSpace(scepHttpTemplateView.Thumbprint))
        {
            Log.Error("{AuthorityType} template json thumbprint is missing", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.ThumbprintNull, nameof(scepHttpTemplateView.Thumbprint));
        }

        // Both bounds are inclusive, so 0 and 60 are valid attempt counts.
        if (scepHttpTemplateView.RetryAttempts < 0 || scepHttpTemplateView.RetryAttempts > MaxRetryAttempts)
        {
            Log.Error("{AuthorityType} template json invalid retry attempts", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.InvalidRetryAttempts, nameof(scepHttpTemplateView.RetryAttempts));
        }

        if (scepHttpTemplateView.RetryDelayInSeconds < 0 || scepHttpTemplateView.RetryDelayInSeconds > MaxRetryDelay)
        {
            Log.Error("{AuthorityType} template json invalid retry delay in seconds", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.InvalidRetryDelay,
                nameof(scepHttpTemplateView.RetryDelayInSeconds));
        }

        // The helper fills this new object from the view and the resolved key and reads the
        // optional trust store certificate. It returns null when anything in that copy throws,
        // such as base64 or certificate decoding.
        var genericScepTemplate = new GenericSCEPTemplate();
        //extra step for certificate and password conversion
        genericScepTemplate = UpdateGenericScepTemplateWithDataFromView(genericScepTemplate, scepHttpTemplateView, staticChallengeKey);
        if (genericScepTemplate == null)
        {
            Log.Error("{AuthorityType}  certificate template is invalid", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.InvalidCATemplate, nameof(genericScepTemplate));
        }

        genericScepHttpTemplateView = JsonSerializer.Serialize(genericScepTemplate);
        // existingCertificateAuthorityTemplate being non-null is the update flag, so creation
        // fields are set only when creating.
        CertificateAuthorityTemplate certificateAuthorityTemplate = CreateCertificateAuthorityTemplateObject(caTemplateView, userId, existingCertificateAuthorityTemplate != null, genericScepHttpTemplateView);
        return certificateAuthorityTemplate;
    }

    /// <summary>
    /// Handles two exclusive shapes. With UseScep, only the SCEP part is checked and built;
    /// otherwise the PKI part (HTTPS or DCOM) is checked and built from the enrollment certificate.
    /// Username, password, UseScep and the optional trust store certificate are added afterwards by
    /// UpdateAdcsTemplateWithDataFromView, then the whole object is serialized into TemplateJson.
    /// </summary>
    private CertificateAuthorityTemplate ValidateAdcsTemplate(CATemplateView caTemplateView, int userId, CertificateAuthorityTemplate existingCertificateAuthorityTemplate)
    {
        var adcsPkiTemplateViewString = JsonSerializer.Serialize(caTemplateView);
        var adcsPkiTemplateView = JsonSerializer.Deserialize<AdcsTemplateView>(adcsPkiTemplateViewString);
        string oldPassword = null;
        string oldEnrollmentCertPassword = null;
        string oldScepStaticChallengeKey = null;
        // On update the stored JSON supplies fallbacks for three secrets; on create each stays
        // null. Its members are read directly, so the stored TemplateJson must hold ADCS JSON.
        if (existingCertificateAuthorityTemplate != null)
        {
            var adcsTemplate = JsonSerializer.Deserialize<AdcsTemplate>(existingCertificateAuthorityTemplate.TemplateJson);
            oldPassword = adcsTemplate.Password;
            oldEnrollmentCertPassword = adcsTemplate.AdcsPkiTemplate?.EnrollmentCertificatePassword;
            oldScepStaticChallengeKey = adcsTemplate.AdcsScepTemplate?.StaticChallengeKey;
        }

        var adcsHttpsTemplate = new AdcsTemplate();
        // True when the SCEP path uses a static challenge, or when the PKI part asks for Kerberos;
        // in either case username and password become optional. Example: UseScep false with
        // Kerberos gives true. UseScep true with UseStaticChallenge false gives false unless the
        // PKI part also says Kerberos.
        var isDefaultAdcsProtocolUsed = (adcsPkiTemplateView.UseScep && (adcsPkiTemplateView.AdcsScepTemplateView?.UseStaticChallenge ?? false)) || adcsPkiTemplateView.AdcsPkiTemplateView?.AdcsAuthenticationType == AdcsAuthenticationType.Kerberos;

        if (string.IsNullOrWhiteSpace(adcsPkiTemplateView.Username) && !isDefaultAdcsProtocolUsed)
        {
            Log.Error("{AuthorityType} template json username is missing", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.UsernameNull, nameof(adcsPkiTemplateView.Username));
        }

        // The check counts a stored password, so on update a blank password field passes
        // validation.
        if (string.IsNullOrWhiteSpace(adcsPkiTemplateView.Password?.Secret) && string.IsNullOrWhiteSpace(oldPassword) && !isDefaultAdcsProtocolUsed)
        {
            Log.Error("{AuthorityType} template json password is missing", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.PasswordNull, nameof(adcsPkiTemplateView.Password));
        }

        // The password follows the same rule as the SCEP key: present-marked keeps the stored
        // value, blank gives null, and any other text replaces it. Example: on update with a
        // stored password, SecretPresent true keeps it, a new non-blank secret replaces it, and a
        // blank secret without the flag gives null.
        var password = adcsPkiTemplateView.Password != null && adcsPkiTemplateView.Password.SecretPresent ? oldPassword : string.IsNullOrWhiteSpace(adcsPkiTemplateView.Password?.Secret) ? null : adcsPkiTemplateView.Password.Secret;
        // The SCEP static challenge key follows the same rule. Every step is null-conditional
        // because the SCEP part may be absent.
        var scepStaticChallengeKey = adcsPkiTemplateView.AdcsScepTemplateView?.StaticChallengeKey != null && adcsPkiTemplateView.AdcsScepTemplateView.StaticChallengeKey.SecretPresent ? oldScepStaticChallengeKey : string.IsNullOrWhiteSpace(adcsPkiTemplateView.AdcsScepTemplateView?.StaticChallengeKey?.Secret) ? null : adcsPkiTemplateView.AdcsScepTemplateView?.StaticChallengeKey?.Secret;

        // On the SCEP path the PKI part is neither checked nor built, and on the other path the
        // SCEP part is not set, so only one of the two parts is filled here.
        if (adcsPkiTemplateView.UseScep)
        {
            if (adcsPkiTemplateView.AdcsScepTemplateView == null)
            {
                Log.Error("{AuthorityType} template json scep configuration is missing", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.ScepConfigurationNull, nameof(adcsPkiTemplateView.AdcsScepTemplateView));
            }

            // Service and challenge URLs must both be present and absolute. The challenge URL text
            // is later passed to new Uri, and this check means it has already been accepted as
            // absolute.
            if (string.IsNullOrWhiteSpace(adcsPkiTemplateView.AdcsScepTemplateView.ServiceUrl))
            {
                Log.Error("{AuthorityType} template json service url is missing", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.ServiceUrlNull, nameof(adcsPkiTemplateView.AdcsScepTemplateView.ServiceUrl));
            }

            if (!Uri.TryCreate(adcsPkiTemplateView.AdcsScepTemplateView.ServiceUrl, UriKind.Absolute, out _))
            {
                Log.Error("{AuthorityType} template json service url is invalid", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.InvalidServiceUrl, nameof(adcsPkiTemplateView.AdcsScepTemplateView.ServiceUrl));
            }

            if (string.IsNullOrWhiteSpace(adcsPkiTemplateView.AdcsScepTemplateView.ChallengeUrl))
            {
                Log.Error("{AuthorityType} template json challenge url is missing", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.ChallengeUrlNull, nameof(adcsPkiTemplateView.AdcsScepTemplateView.ChallengeUrl));
            }

            if (!Uri.TryCreate(adcsPkiTemplateView.AdcsScepTemplateView.ChallengeUrl, UriKind.Absolute, out _))
            {
                Log.Error("{AuthorityType} template json challenge url is invalid", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.InvalidChallengeUrl, nameof(adcsPkiTemplateView.AdcsScepTemplateView.ChallengeUrl));
            }

            // The resolved key is used, so on update a stored key with a present-marked field
            // satisfies this check.
            if (adcsPkiTemplateView.AdcsScepTemplateView.UseStaticChallenge && string.IsNullOrWhiteSpace(scepStaticChallengeKey))
            {
                Log.Error("{AuthorityType} template json static challenge key is missing and static challenge is enabled", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.StaticChallengeKeyNull, nameof(adcsPkiTemplateView.AdcsScepTemplateView.StaticChallengeKey));
            }

            if (string.IsNullOrWhiteSpace(adcsPkiTemplateView.AdcsScepTemplateView.Thumbprint))
            {
                Log.Error("{AuthorityType} template json thumbprint is missing", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.ThumbprintNull, nameof(adcsPkiTemplateView.AdcsScepTemplateView.Thumbprint));
            }

            // These are the same inclusive ranges as the generic SCEP template: attempts 0 to 60,
            // delay 0 to 1200 seconds.
            if (adcsPkiTemplateView.AdcsScepTemplateView.RetryAttempts < 0 || adcsPkiTemplateView.AdcsScepTemplateView.RetryAttempts > MaxRetryAttempts)
            {
                Log.Error("{AuthorityType} template json invalid retry attempts", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.InvalidRetryAttempts, nameof(adcsPkiTemplateView.AdcsScepTemplateView.RetryAttempts));
            }

            if (adcsPkiTemplateView.AdcsScepTemplateView.RetryDelayInSeconds < 0 ||
                adcsPkiTemplateView.AdcsScepTemplateView.RetryDelayInSeconds > MaxRetryDelay)
            {
                Log.Error("{AuthorityType} template json invalid retry delay in seconds", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.InvalidRetryDelay,
                    nameof(adcsPkiTemplateView.AdcsScepTemplateView.RetryDelayInSeconds));
            }

            // Only the resolved key is stored, not the raw view secret.
            adcsHttpsTemplate.AdcsScepTemplate = new AdcsScepTemplate
            {
                ServiceUrl = adcsPkiTemplateView.AdcsScepTemplateView.ServiceUrl,
                UseScepClient = adcsPkiTemplateView.AdcsScepTemplateView.UseScepClient,
                UseStaticChallenge = adcsPkiTemplateView.AdcsScepTemplateView.UseStaticChallenge,
                StaticChallengeKey = scepStaticChallengeKey,
                Thumbprint = adcsPkiTemplateView.AdcsScepTemplateView.Thumbprint,
                RetryAttempts = adcsPkiTemplateView.AdcsScepTemplateView.RetryAttempts,
                RetryDelayInSeconds = adcsPkiTemplateView.AdcsScepTemplateView.RetryDelayInSeconds,
                ChallengeUrl = new Uri(adcsPkiTemplateView.AdcsScepTemplateView.ChallengeUrl),
            };
        }
        else
        {
            // Without SCEP, the PKI part is mandatory.
            if (adcsPkiTemplateView.AdcsPkiTemplateView == null)
            {
                Log.Error("{AuthorityType} template json PKI configuration is missing", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.PkiConfigurationNull, nameof(adcsPkiTemplateView.AdcsPkiTemplateView));
            }

            // The protocol decides which authentication is allowed. HTTPS needs enrollment and
            // policy URLs and certificate authentication, DCOM needs Kerberos, and any other
            // protocol value throws InvalidAdcsProtocol. The URL checks test only for null.
            switch (adcsPkiTemplateView.AdcsPkiTemplateView.Protocol)
            {
                case AdcsProtocol.Https:
                    {
                        if (adcsPkiTemplateView.AdcsPkiTemplateView.EnrollmentUrl == null)
                        {
                            Log.Error("{AuthorityType} template json Enrollment URL is missing", caTemplateView.AuthorityType);
                            throw new InvalidArgumentException(ErrorCode.EnrollmentUrlNull, nameof(adcsPkiTemplateView.AdcsPkiTemplateView.EnrollmentUrl));
                        }

                        if (adcsPkiTemplateView.AdcsPkiTemplateView.PolicyUrl == null)
                        {
                            Log.Error("{AuthorityType} template json policy url is missing", caTemplateView.AuthorityType);
                            throw new InvalidArgumentException(ErrorCode.PolicyUrlNull, nameof(adcsPkiTemplateView.AdcsPkiTemplateView.PolicyUrl));
                        }

                        if (adcsPkiTemplateView.AdcsPkiTemplateView.AdcsAuthenticationType != AdcsAuthenticationType.Certificate)
                        {
                            Log.Error("{AuthorityType} template json authentication type is invalid", caTemplateView.AuthorityType);
                            throw new InvalidArgumentException(ErrorCode.InvalidAdcsAuthenticationtype, nameof(adcsPkiTemplateView.AdcsPkiTemplateView.AdcsAuthenticationType));
                        }

                        break;
                    }
                case AdcsProtocol.DCOM:
                    {
                        if (adcsPkiTemplateView.AdcsPkiTemplateView.AdcsAuthenticationType != AdcsAuthenticationType.Kerberos)
                        {
                            Log.Error("{AuthorityType} template json authentication type is invalid", caTemplateView.AuthorityType);
                            throw new InvalidArgumentException(ErrorCode.InvalidAdcsAuthenticationtype, nameof(adcsPkiTemplateView.AdcsPkiTemplateView.AdcsAuthenticationType));
                        }

                        break;
                    }
                default:
                    {
                        Log.Error("{AuthorityType} template json protocol is invalid", caTemplateView.AuthorityType);
                        throw new InvalidArgumentException(ErrorCode.InvalidAdcsProtocol, nameof(adcsPkiTemplateView.AdcsPkiTemplateView.Protocol));
                    }
            }

            // Host name and enrollment certificate are required for both protocols, including DCOM
            // with Kerberos.
            if (string.IsNullOrWhiteSpace(adcsPkiTemplateView.AdcsPkiTemplateView.ServerHostName))
            {
                Log.Error("{AuthorityType} template server host name is missing", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.ServerHostNameNull, nameof(adcsPkiTemplateView.AdcsPkiTemplateView.ServerHostName));
            }

            if (string.IsNullOrWhiteSpace(adcsPkiTemplateView.AdcsPkiTemplateView.EnrollmentCertificateInfo))
            {
                Log.Error("{AuthorityType} enrollment certificate is missing", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.EnrollmentCertificateNull, nameof(adcsPkiTemplateView.AdcsPkiTemplateView.EnrollmentCertificateInfo));
            }

            // Builds the PKI part by decoding the base64 enrollment certificate with its password.
            // A null result means the certificate text or password could not be used. The stored
            // enrollment password is the fallback when the view's password is null or empty.
            var adcsPkiTemplate = CreateAdcsPkiTemplateFromView(adcsPkiTemplateView, oldEnrollmentCertPassword);
            if (adcsPkiTemplate == null)
            {
                Log.Error("{AuthorityType} enrollment certificate is invalid ", caTemplateView.AuthorityType);
                throw new InvalidArgumentException(ErrorCode.EnrollmentCertificateInvalid, nameof(adcsPkiTemplateView.AdcsPkiTemplateView.EnrollmentCertificateInfo));
            }

            adcsHttpsTemplate.AdcsPkiTemplate = adcsPkiTemplate;
        }

        // Adds credentials, the UseScep flag and the optional trust store certificate to whichever
        // part was built above. The password passed in is already resolved, so a blank or
        // present-marked field resolves to it again. A null return comes from an exception caught
        // inside the helper and is reported as an invalid trust store certificate.
        adcsHttpsTemplate = UpdateAdcsTemplateWithDataFromView(adcsHttpsTemplate, adcsPkiTemplateView, password);
        if (adcsHttpsTemplate == null)
        {
            Log.Error("{AuthorityType} trust store certificate is invalid", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.TrustStoreCertificateInvalid, nameof(adcsPkiTemplateView.TrustStoreCertificate));
        }

        adcsPkiTemplateViewString = JsonSerializer.Serialize(adcsHttpsTemplate);
        CertificateAuthorityTemplate certificateAuthorityTemplate = CreateCertificateAuthorityTemplateObject(caTemplateView, userId, existingCertificateAuthorityTemplate != null, adcsPkiTemplateViewString);
        return certificateAuthorityTemplate;
    }

    /// <summary>
    /// Requires a service URL and an alias, then the credentials that AuthenticationType calls for.
    /// Stored passwords from the existing record count as present, so a blank field on update is
    /// accepted. Copying, certificate reading and password encryption happen in
    /// UpdateEjbcaTemplateWithDataFromView.
    /// </summary>
    private CertificateAuthorityTemplate ValidateEjbcaTemplate(CATemplateView caTemplateView, int userId, CertificateAuthorityTemplate existingCertificateAuthorityTemplate)
    {
        var ejbcaTemplateViewString = JsonSerializer.Serialize(caTemplateView);
        var ejbcaTemplateView = JsonSerializer.Deserialize<EjbcaTemplateView>(ejbcaTemplateViewString);
        string oldPassword = null;
        string oldAuthCredCertPassword = null;
        if (existingCertificateAuthorityTemplate != null)
        {
            // Stored EJBCA passwords are the values UpdateEjbcaTemplateWithDataFromView produced
            // with EncryptionService.Encrypt. They are passed on unchanged and decrypted only when
            // the view sends no new password.
            var existingEjbcaTemplate = JsonSerializer.Deserialize<EjbcaTemplate>(existingCertificateAuthorityTemplate.TemplateJson);
            oldPassword = existingEjbcaTemplate.Password;
            oldAuthCredCertPassword = existingEjbcaTemplate.AuthCredentialCertificatePassword;
        }

        var ejbcaTemplate = new EjbcaTemplate();

        // ServiceUrl is checked for null only, while Alias must also contain non-whitespace text.
        if (ejbcaTemplateView.ServiceUrl == null)
        {
            Log.Error("{AuthorityType} template json service url is missing", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.ServiceUrlNull, nameof(ejbcaTemplateView.ServiceUrl));
        }

        if (string.IsNullOrWhiteSpace(ejbcaTemplateView.Alias))
        {
            Log.Error("{AuthorityType} template json service url is missing", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.ServiceUrlNull, nameof(ejbcaTemplateView.Alias));
        }

        // Certificate needs the credential certificate and its password, and UserNamePassword
        // needs username and password. CertificateAndUserNamePassword needs all four. Any other
        // value passes with no credential checks.
        switch (ejbcaTemplateView.AuthenticationType)
        {
            case (EjbcaAuthenticationType.Certificate):
                {
                    if (string.IsNullOrWhiteSpace(ejbcaTemplateView.AuthCredentialCertificate))
                    {
                        Log.Error("{AuthorityType} trust store certificate is missing", caTemplateView.AuthorityType);
                        throw new InvalidArgumentException(ErrorCode.AuthCredentialCertificateNull, nameof(ejbcaTemplateView.AuthCredentialCertificate));
                    }
                    // A password counts as present when it is sent now or already stored, so on
                    // update the field can be left blank.
                    if (string.IsNullOrWhiteSpace(ejbcaTemplateView.AuthCredentialCertificatePassword?.Secret) && string.IsNullOrWhiteSpace(oldAuthCredCertPassword))
                    {
                        Log.Error("{AuthorityType} template json password is missing", caTemplateView.AuthorityType);
                        throw new InvalidArgumentException(ErrorCode.PasswordNull, nameof(ejbcaTemplateView.AuthCredentialCertificatePassword));
                    }
                    break;
                }

            case (EjbcaAuthenticationType.UserNamePassword):
                {
                    if (string.IsNullOrWhiteSpace(ejbcaTemplateView.Username))
                    {
                        Log.Error("{AuthorityType} template json username is missing", caTemplateView.AuthorityType);
                        throw new InvalidArgumentException(ErrorCode.UsernameNull, nameof(ejbcaTemplateView.Username));
                    }

                    if (string.IsNullOrWhiteSpace(ejbcaTemplateView.Password?.Secret) && string.IsNullOrWhiteSpace(oldPassword))
                    {
                        Log.Error("{AuthorityType} template json password is missing", caTemplateView.AuthorityType);
                        throw new InvalidArgumentException(ErrorCode.PasswordNull, nameof(ejbcaTemplateView.Password));
                    }
                    break;
                }

            case (EjbcaAuthenticationType.CertificateAndUserNamePassword):
                {
                    if (string.IsNullOrWhiteSpace(ejbcaTemplateView.AuthCredentialCertificate))
                    {
                        Log.Error("{AuthorityType} trust store certificate is missing", caTemplateView.AuthorityType);
                        throw new InvalidArgumentException(ErrorCode.AuthCredentialCertificateNull, nameof(ejbcaTemplateView.AuthCredentialCertificate));
                    }
                    if (string.IsNullOrWhiteSpace(ejbcaTemplateView.AuthCredentialCertificatePassword?.Secret) && string.IsNullOrWhiteSpace(oldAuthCredCertPassword))
                    {
                        Log.Error("{AuthorityType} template json password is missing", caTemplateView.AuthorityType);
                        throw new InvalidArgumentException(ErrorCode.PasswordNull, nameof(ejbcaTemplateView.AuthCredentialCertificatePassword));
                    }

                    if (string.IsNullOrWhiteSpace(ejbcaTemplateView.Username))
                    {
                        Log.Error("{AuthorityType} template json username is missing", caTemplateView.AuthorityType);
                        throw new InvalidArgumentException(ErrorCode.UsernameNull, nameof(ejbcaTemplateView.Username));
                    }

                    if (string.IsNullOrWhiteSpace(ejbcaTemplateView.Password?.Secret) && string.IsNullOrWhiteSpace(oldPassword))
                    {
                        Log.Error("{AuthorityType} template json password is missing", caTemplateView.AuthorityType);
                        throw new InvalidArgumentException(ErrorCode.PasswordNull, nameof(ejbcaTemplateView.Password));
                    }

                    break;
                }
        }

        //extra step for certificate and password conversion

        ejbcaTemplate = UpdateEjbcaTemplateWithDataFromView(ejbcaTemplate, ejbcaTemplateView, oldPassword, oldAuthCredCertPassword);

        // The helper returns null when any step throws, for example an unreadable certificate, a
        // wrong certificate password or a failure in the encryption service. All of these are
        // reported as an invalid trust store certificate.
        if (ejbcaTemplate == null)
        {
            Log.Error("{AuthorityType} trust store certificate is invalid", caTemplateView.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.TrustStoreCertificateInvalid, nameof(ejbcaTemplateView.AuthCredentialCertificate));
        }

        ejbcaTemplateViewString = JsonSerializer.Serialize(ejbcaTemplate);
        CertificateAuthorityTemplate certificateAuthorityTemplate = CreateCertificateAuthorityTemplateObject(caTemplateView, userId, existingCertificateAuthorityTemplate != null, ejbcaTemplateViewString);
        return certificateAuthorityTemplate;
    }

    //converting the web entities to database models
    private AdcsPkiTemplate CreateAdcsPkiTemplateFromView(AdcsTemplateView adcsTemplateView, string oldEnrollmentPassword)
    {
        // Returns null when the view has no PKI part, so on the test-connection path a SCEP-only
        // view gets a null AdcsPkiTemplate.
        var adcsPkiTemplateView = adcsTemplateView.AdcsPkiTemplateView;
        if (adcsPkiTemplateView == null)
        {
            return null;
        }

        AdcsPkiTemplate adcsPkiTemplate;
        try
        {
            // Loading the certificate shows that the base64 text and password work and provides
            // the thumbprint stored beside it. Any failure is caught below and turned into null.
            var base64EnrollmentCertificateInfo = Convert.FromBase64String(adcsTemplateView.AdcsPkiTemplateView.EnrollmentCertificateInfo);
            // IsNullOrEmpty is used, not IsNullOrWhiteSpace, so a whitespace-only password is used
            // as sent rather than replaced by the stored one.
            var enrollmentCertificatePassword = string.IsNullOrEmpty(adcsTemplateView.AdcsPkiTemplateView.EnrollmentCertificatePassword?.Secret) ? oldEnrollmentPassword : adcsTemplateView.AdcsPkiTemplateView.EnrollmentCertificatePassword.Secret;
            // Only Thumbprint is read from the loaded certificate. The base64 text from the view
            // is what gets stored.
            var enrollmentCertificate = new X509Certificate2(base64EnrollmentCertificateInfo, enrollmentCertificatePassword, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);

            adcsPkiTemplate = new AdcsPkiTemplate
            {
                Protocol = adcsPkiTemplateView.Protocol,
                EnrollmentUrl = adcsPkiTemplateView.EnrollmentUrl,
                PolicyUrl = adcsPkiTemplateView.PolicyUrl,
                AdcsAuthenticationType = adcsPkiTemplateView.AdcsAuthenticationType,
                ServerHostName = adcsPkiTemplateView.ServerHostName,
                EnrollmentCertificateInfo = adcsPkiTemplateView.EnrollmentCertificateInfo,
                EnrollmentCertificatePassword = enrollmentCertificatePassword,
                EnrollmentCertificateDesc = adcsPkiTemplateView.EnrollmentCertificateDesc,
                EnrollmentCertificateThumbprint = enrollmentCertificate.Thumbprint,
            };
        }
        catch (Exception e)
        {
            Log.Error(e, "{AuthorityType} enrollment certificate is invalid", adcsTemplateView.AuthorityType);
            return null;
        }

        return adcsPkiTemplate;
    }

    private EjbcaTemplate CreateEjbcaTemplateFromView(EjbcaTemplateView ejbcaTemplateView)
    {
        // Used only by TestConnectionAsync. Fields are set only for the chosen authentication
        // type, and any failure returns null.
        EjbcaTemplate ejbcaTemplate;
        try
        {
            var password = ejbcaTemplateView.Password?.Secret;
            ejbcaTemplate = new EjbcaTemplate()
            {
                Alias = ejbcaTemplateView.Alias,
                ServiceUrl = ejbcaTemplateView.ServiceUrl,
                AuthenticationType = ejbcaTemplateView.AuthenticationType,
            };

            // The CA root certificate is optional; when sent, it is opened with an empty password
            // only to take its thumbprint.
            if (!string.IsNullOrEmpty(ejbcaTemplateView.CARootCertificate))
            {
                var caRootCertificate = new X509Certificate2(Convert.FromBase64String(ejbcaTemplateView.CARootCertificate), string.Empty, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                ejbcaTemplate.CARootCertificateThumbprint = caRootCertificate.Thumbprint;
                ejbcaTemplate.CARootCertificate = ejbcaTemplateView.CARootCertificate;
                ejbcaTemplate.CARootCertificateDesc = ejbcaTemplateView.CARootCertificateDesc;
            }

            if (ejbcaTemplateView.AuthenticationType is EjbcaAuthenticationType.UserNamePassword or EjbcaAuthenticationType.CertificateAndUserNamePassword)
            {
                ejbcaTemplate.Username = ejbcaTemplateView.Username;
                // An empty password is stored as null. Otherwise the view's text is kept as sent,
                // with no encryption on this path.
                ejbcaTemplate.Password = string.IsNullOrEmpty(password) ? null : password;
            }

            if (ejbcaTemplateView.AuthenticationType is EjbcaAuthenticationType.Certificate or EjbcaAuthenticationType.CertificateAndUserNamePassword)
            {
                var authCredentialCertificatePassword = ejbcaTemplateView.AuthCredentialCertificatePassword?.Secret;
                // The view's certificate password, possibly null, is handed straight to the
                // certificate constructor.
                var authCredentialCertificate = new X509Certificate2(Convert.FromBase64String(ejbcaTemplateView.AuthCredentialCertificate), authCredentialCertificatePassword, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                ejbcaTemplate.AuthCredentialCertificate = ejbcaTemplateView.AuthCredentialCertificate;
                ejbcaTemplate.AuthCredentialCertificateDesc = ejbcaTemplateView.AuthCredentialCertificateDesc;
                ejbcaTemplate.AuthCredentialCertificateThumbprint = authCredentialCertificate.Thumbprint;
                ejbcaTemplate.AuthCredentialCertificatePassword = string.IsNullOrEmpty(authCredentialCertificatePassword) ? null : authCredentialCertificatePassword;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "{AuthorityType} enrollment certificate is invalid", ejbcaTemplateView.AuthorityType);
            return null;
        }

        return ejbcaTemplate;
    }

    private GenericSCEPTemplate CreateGenericScepTemplateFromView(GenericSCEPTemplateView scepTemplateView)
    {
        // Test-connection counterpart of UpdateGenericScepTemplateWithDataFromView, filling a
        // fresh object from the view alone.
        var scepTemplate = new GenericSCEPTemplate();

        try
        {
            scepTemplate.ServiceUrl = scepTemplateView.ServiceUrl;
            scepTemplate.ScepName = scepTemplateView.Name;
            scepTemplate.RetryAttempts = scepTemplateView.RetryAttempts;
            scepTemplate.RetryDelayInSeconds = scepTemplateView.RetryDelayInSeconds;
            scepTemplate.UseStaticChallenge = scepTemplateView.UseStaticChallenge;
            scepTemplate.StaticChallengeKey = scepTemplateView.StaticChallengeKey?.Secret;
            scepTemplate.Thumbprint = scepTemplateView.Thumbprint;
            scepTemplate.UseScepClient = scepTemplateView.UseScepClient;

            // The trust store certificate is optional; when sent, it is decoded with an empty
            // password only to record its thumbprint.
            if (!string.IsNullOrEmpty(scepTemplateView.TrustStoreCertificate))
            {
                var trustStoreCertificate = new X509Certificate2(Convert.FromBase64String(scepTemplateView.TrustStoreCertificate), string.Empty, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                scepTemplate.TrustStoreCertificate = scepTemplateView.TrustStoreCertificate;
                scepTemplate.TrustStoreCertificateDesc = scepTemplateView.TrustStoreCertificateDesc;
                scepTemplate.TrustStoreCertificateThumbprint = trustStoreCertificate.Thumbprint;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "{AuthorityType} trust store certificate is invalid", scepTemplateView.AuthorityType);
            return null;
        }

        return scepTemplate;
    }

    /// <summary>
    /// oldPassword is only used when the view's password is blank, whitespace or marked as present. A null return
    /// means the trust store certificate could not be read.
    /// </summary>
    private AdcsTemplate UpdateAdcsTemplateWithDataFromView(AdcsTemplate adcsTemplate, AdcsTemplateView adcsTemplateView,
        string oldPassword)
    {
        // Fills the shared ADCS fields into the object passed in and returns that same object, or
        // null on any exception.
        try
        {
            // Example: SecretPresent true gives oldPassword whatever Secret holds; a Secret of abc
            // without the flag gives abc; a Secret of only spaces gives oldPassword.
            var password = adcsTemplateView.Password?.SecretPresent == true || string.IsNullOrWhiteSpace(adcsTemplateView.Password?.Secret) ? oldPassword : adcsTemplateView.Password?.Secret;
            adcsTemplate.Username = adcsTemplateView.Username;
            adcsTemplate.Password = password;
            // UseScep is copied here, after the caller has already chosen to build either the SCEP
            // or the PKI part.
            adcsTemplate.UseScep = adcsTemplateView.UseScep;

            if (!string.IsNullOrEmpty(adcsTemplateView.TrustStoreCertificate))
            {
                var trustStoreCertificate = new X509Certificate2(Convert.FromBase64String(adcsTemplateView.TrustStoreCertificate), string.Empty, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                adcsTemplate.TrustStoreCertificate = adcsTemplateView.TrustStoreCertificate;
                adcsTemplate.TrustStoreCertificateDesc = adcsTemplateView.TrustStoreCertificateDesc;
                adcsTemplate.TrustStoreCertificateThumbprint = trustStoreCertificate.Thumbprint;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "{AuthorityType} trust store certificate is invalid", adcsTemplateView.AuthorityType);
            return null;
        }

        return adcsTemplate;
    }

    private GenericSCEPTemplate UpdateGenericScepTemplateWithDataFromView(GenericSCEPTemplate scepTemplate,
        GenericSCEPTemplateView scepTemplateView, string staticChallengeKey)
    {
        // Mutates and returns the template passed in, or returns null if anything in the copy
        // throws.
        try
        {
            scepTemplate.ServiceUrl = scepTemplateView.ServiceUrl;
            scepTemplate.ScepName = scepTemplateView.Name;
            scepTemplate.RetryAttempts = scepTemplateView.RetryAttempts;
            scepTemplate.RetryDelayInSeconds = scepTemplateView.RetryDelayInSeconds;
            scepTemplate.UseStaticChallenge = scepTemplateView.UseStaticChallenge;
            // A non-null resolved key wins. When it is null, the view's own secret is used, which
            // is null when the view sends no key.
            scepTemplate.StaticChallengeKey = staticChallengeKey ?? scepTemplateView.StaticChallengeKey?.Secret;
            scepTemplate.Thumbprint = scepTemplateView.Thumbprint;
            scepTemplate.UseScepClient = scepTemplateView.UseScepClient;
            if (!string.IsNullOrEmpty(scepTemplateView.TrustStoreCertificate))
            {
                var trustStoreCertificate = new X509Certificate2(Convert.FromBase64String(scepTemplateView.TrustStoreCertificate), string.Empty, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                scepTemplate.TrustStoreCertificate = scepTemplateView.TrustStoreCertificate;
                scepTemplate.TrustStoreCertificateDesc = scepTemplateView.TrustStoreCertificateDesc;
                scepTemplate.TrustStoreCertificateThumbprint = trustStoreCertificate.Thumbprint;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "{AuthorityType} trust store certificate is invalid", scepTemplateView.AuthorityType);
            return null;
        }

        return scepTemplate;
    }

    /// <summary>
    /// Decrypts a stored password only when the view sends none, then encrypts whichever password
    /// is used. Non-empty passwords therefore leave this method encrypted, and empty ones become
    /// null.
    /// </summary>
    private EjbcaTemplate UpdateEjbcaTemplateWithDataFromView(EjbcaTemplate ejbcaTemplate, EjbcaTemplateView ejbcaTemplateView, string oldPassword, string oldAuthCredentialCertificatePassword)
    {
        try
        {
            ejbcaTemplate.Alias = ejbcaTemplateView.Alias;
            ejbcaTemplate.ServiceUrl = ejbcaTemplateView.ServiceUrl;
            ejbcaTemplate.AuthenticationType = ejbcaTemplateView.AuthenticationType;
            if (!string.IsNullOrEmpty(ejbcaTemplateView.CARootCertificate))
            {
                var caRootCertificate = new X509Certificate2(Convert.FromBase64String(ejbcaTemplateView.CARootCertificate), string.Empty, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                ejbcaTemplate.CARootCertificateThumbprint = caRootCertificate.Thumbprint;
                ejbcaTemplate.CARootCertificate = ejbcaTemplateView.CARootCertificate;
                ejbcaTemplate.CARootCertificateDesc = ejbcaTemplateView.CARootCertificateDesc;
            }

            if (ejbcaTemplateView.AuthenticationType is EjbcaAuthenticationType.UserNamePassword or EjbcaAuthenticationType.CertificateAndUserNamePassword)
            {
                // Example: on update with a blank password field, the stored encrypted value is
                // decrypted here and encrypted again below. With a new password, the stored one is
                // ignored.
                var decryptedPassword = string.IsNullOrWhiteSpace(ejbcaTemplateView.Password?.Secret) ? EncryptionService.Decrypt(oldPassword) : ejbcaTemplateView.Password?.Secret;
                ejbcaTemplate.Username = ejbcaTemplateView.Username;
                ejbcaTemplate.Password = string.IsNullOrEmpty(decryptedPassword) ? null : EncryptionService.Encrypt(decryptedPassword);
            }

            if (ejbcaTemplateView.AuthenticationType is EjbcaAuthenticationType.Certificate or EjbcaAuthenticationType.CertificateAndUserNamePassword)
            {
                var decryptedAuthCredentialCertificatePassword = string.IsNullOrWhiteSpace(ejbcaTemplateView.AuthCredentialCertificatePassword?.Secret) ? EncryptionService.Decrypt(oldAuthCredentialCertificatePassword) : ejbcaTemplateView.AuthCredentialCertificatePassword?.Secret;
                // The certificate is opened with the plain password to check that they match and
                // to take the thumbprint, before that password is encrypted for storage.
                var authCredentialCertificate = new X509Certificate2(Convert.FromBase64String(ejbcaTemplateView.AuthCredentialCertificate), decryptedAuthCredentialCertificatePassword, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                ejbcaTemplate.AuthCredentialCertificate = ejbcaTemplateView.AuthCredentialCertificate;
                ejbcaTemplate.AuthCredentialCertificateDesc = ejbcaTemplateView.AuthCredentialCertificateDesc;
                ejbcaTemplate.AuthCredentialCertificateThumbprint = authCredentialCertificate.Thumbprint;
                ejbcaTemplate.AuthCredentialCertificatePassword = string.IsNullOrEmpty(decryptedAuthCredentialCertificatePassword) ? null : EncryptionService.Encrypt(decryptedAuthCredentialCertificatePassword);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "{AuthorityType} trust store certificate is invalid", ejbcaTemplateView.AuthorityType);
            return null;
        }
        return ejbcaTemplate;
    }

    private CertificateAuthorityTemplate CreateCertificateAuthorityTemplateObject(CATemplateView caTemplateView, int userId, bool isUpdate, string templateJson)
    {
        // Wraps serialized template JSON in a database record. The Id comes from the view, and
        // LastModifiedBy and LastModifiedDate are set on every call. The cloud-link agent id is
        // dropped for authority types without cloud-link support.
        var certificateAuthorityTemplate = new CertificateAuthorityTemplate()
        {
            Id = caTemplateView.Id,
            AuthorityType = caTemplateView.AuthorityType,
            Name = caTemplateView.Name,
            TemplateJson = templateJson,
            LastModifiedBy = userId,
            LastModifiedDate = DateTimeOffset.UtcNow,
            CloudLinkAgentId = CertificateAuthorityTemplate.HasCloudLinkSupport(caTemplateView.AuthorityType) ? caTemplateView.CloudLinkAgentId : null,
        };

        // On update, CreatedBy and CreationDate keep their default values in this new object.
        if (isUpdate)
        {
            return certificateAuthorityTemplate;
        }

        certificateAuthorityTemplate.CreatedBy = userId;
        certificateAuthorityTemplate.CreationDate = DateTimeOffset.UtcNow;

        return certificateAuthorityTemplate;
    }

    /// <summary>
    /// Static reverse mapping used by both read paths; it picks the JSON model and the view type by
    /// AuthorityType. A JSON failure is logged and rethrown as InvalidArgumentException with a
    /// type-specific code. An unknown authority type throws CAAuthorityTypeInvalid, so a null view
    /// is never returned.
    /// </summary>
    private static CATemplateView CreateCaTemplateViewFromDbObject(CertificateAuthorityTemplate certificateAuthorityTemplate)
    {
        CATemplateView caTemplateView;

        if (certificateAuthorityTemplate.AuthorityType == CAType.Generic_SCEP)
        {
            GenericSCEPTemplate scepTemplate;
            try
            {
                scepTemplate = JsonSerializer.Deserialize<GenericSCEPTemplate>(certificateAuthorityTemplate.TemplateJson);
                //converting from DB template object to view model
                caTemplateView = new GenericSCEPTemplateView(certificateAuthorityTemplate, scepTemplate);
            }
            catch (Exception e)
            {
                Log.Error(e, "Invalid GenericSCEPTemplateView fetched from database");
                throw new InvalidArgumentException(ErrorCode.InvalidGenericSCEPTemplate, "genericScepTemplate");
            }
        }
        else if (certificateAuthorityTemplate.AuthorityType == CAType.ADCS)
        {
            try
            {
                var adcsTemplate = JsonSerializer.Deserialize<AdcsTemplate>(certificateAuthorityTemplate.TemplateJson);
                //converting from DB template object to view model
                caTemplateView = new AdcsTemplateView(certificateAuthorityTemplate, adcsTemplate);
            }
            catch (Exception e)
            {
                Log.Error(e, "Invalid ADCSTemplateView fetched from database");
                throw new InvalidArgumentException(ErrorCode.InvalidADCSTemplate, "adcsTemplate");
            }
        }
        else if (certificateAuthorityTemplate.AuthorityType == CAType.EJBCA)
        {
            try
            {
                var ejbcaTemplate = JsonSerializer.Deserialize<EjbcaTemplate>(certificateAuthorityTemplate.TemplateJson);
                //converting from DB template object to view model
                caTemplateView = new EjbcaTemplateView(certificateAuthorityTemplate, ejbcaTemplate);
            }
            catch (Exception e)
            {
                Log.Error(e, "Invalid EJBCATemplateView fetched from database");
                throw new InvalidArgumentException(ErrorCode.InvalidEBJCATemplate, "ebjcaTemplate");
            }
        }
        else
        {
            Log.Error("Invalid CA template authority type {AuthorityType} fetched from database.", certificateAuthorityTemplate.AuthorityType);
            throw new InvalidArgumentException(ErrorCode.CAAuthorityTypeInvalid, "authorityType");
        }

        return caTemplateView;
    }
}
