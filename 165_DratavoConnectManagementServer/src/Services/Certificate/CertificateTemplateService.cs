/*
 * Manages certificate templates: create and update validate the incoming view, convert it to a
 * CertificateTemplate entity, persist it through the database service, write an audit entry and
 * refresh auto-renewal job scheduling. Read paths return CertificateTemplateView objects by id
 * list, by page, or by certificate category. Categories for devices or device types come from the
 * semantic types of profile action inputs, mapped through FlagToCategoryMap. Deletion first
 * gathers the action configurations and rules that reference the templates through certificate
 * actions, and refuses when any exist. The database context is supplied by the caller on each call
 * rather than held by the service.
 */
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;
using Dratavo.Connect.ManagementServer.WebEntities.Configurations;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.SemanticEngine.Parser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ArgSemanticType = Dratavo.Connect.SemanticEngine.Parser.ArgSemanticType;
using ArgSemanticTypeHelper = Dratavo.Connect.SemanticEngine.Parser.ArgSemanticTypeHelper;
using ExtensionMethods;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

/// <summary>
/// <inheritdoc cref="ICertificateTemplateService"/>
/// </summary>
public class CertificateTemplateService(
    ICertificateTemplateDatabaseService certificateTemplateDatabaseService,
    ICATemplateDatabaseService caTemplateDatabaseService,
    IDeviceCertificateDatabaseService deviceCertificateDatabaseService,
    IActionConfigurationService actionConfigurationService,
    IRulesService rulesService,
    IRulesService2 rulesService2,
    ICertificateJobSchedulerService certificateJobSchedulerService,
    IAuditLoggingService auditLoggingService,
    IMacrosService macrosService,
    IDeviceTypesInMemoryService deviceTypesInMemoryService,
    IProfileAndStateParserService profileAndStateParserService,
    ICacheManager cacheManager) : ICertificateTemplateService
{
    /// <summary>
    /// Action ids whose configurations count as depending on a template;
    /// GetConfigurationDependencyForGenerateAndDeployCert keeps only actions with one of these ids.
    /// </summary>
    private readonly IList<string> actionsToCheckDependency = new List<string>
    {
        "Global_GenerateAndDeployCertificate",
        "Global_GenerateCertificate"
    };

    /// <summary>
    /// Runs in a static field initializer, so GetCurrentMethod returns the type initializer, and
    /// its DeclaringType tags every log event with this class.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Maps semantic-type flags to categories. GetCertificateCategoriesFromArgSemanticType yields
    /// the category of every key whose flag is set on an input, so one input can give several
    /// categories. For example, an input carrying both Certificate and AdcsWindowsTemplate yields
    /// ScepSan twice, and the caller's HashSet keeps one.
    /// </summary>
    private static readonly Dictionary<ArgSemanticType, CertificateCategory> FlagToCategoryMap = new()
    {
        {  ArgSemanticType.CertificateTemplate,         CertificateCategory.DotNetIan },
        {  ArgSemanticType.CertificateAuthority,        CertificateCategory.Rfc822San },
        // The schema has no ScepTemplate flag: a SCEP template input carries AdcsWindowsTemplate (below).
        // {  ArgSemanticType.ScepTemplate,                CertificateCategory.Rfc822San },
        {  ArgSemanticType.Certificate,                 CertificateCategory.ScepSan   },
        {  ArgSemanticType.AdcsWindowsTemplate,         CertificateCategory.ScepSan   },
        {  ArgSemanticType.AdcsWindowsCertificate,      CertificateCategory.PkiSan    },
        {  ArgSemanticType.AdcsLinuxCertificate,        CertificateCategory.UpnSan    },
        {  ArgSemanticType.CertificateSelection,        CertificateCategory.DnsSan    },
    };

    private ICertificateTemplateDatabaseService CertificateTemplateDatabaseService { get; } = certificateTemplateDatabaseService;

    private ICATemplateDatabaseService CaTemplateDatabaseService { get; } = caTemplateDatabaseService;

    private IDeviceCertificateDatabaseService DeviceCertificateDatabaseService { get; } = deviceCertificateDatabaseService;

    private IActionConfigurationService ActionConfigurationService { get; } = actionConfigurationService;

    private IRulesService RulesService { get; } = rulesService;

    private IRulesService2 RulesService2 { get; } = rulesService2;

    private ICertificateJobSchedulerService CertificateJobSchedulerService { get; } = certificateJobSchedulerService;

    private IAuditLoggingService AuditLoggingService { get; } = auditLoggingService;

    private IMacrosService MacrosService { get; } = macrosService;

    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; } = deviceTypesInMemoryService;

    private IProfileAndStateParserService ProfileAndStateParserService { get; } = profileAndStateParserService;

    private ICacheManager CacheManager { get; } = cacheManager;

    /// <summary>
    /// Inclusive upper bound for ExpiryPeriodDays in validation; the lower bound is 1.
    /// </summary>
    private const int FileExpiryMaxDays = 2000;

    public async Task CreateCertificateTemplateAsync(ApplicationDbContext context, CertificateTemplateView certTemplateView, int userId)
    {
        // Validation must come before conversion because it can fill an empty CaAuthorityName on
        // the view from the CA template, and ConvertToCertTemplate copies that value.
        await ValidateCertificateTemplateViewAsync(context, certTemplateView, false);

        Log.Information("Creating Certificate Template: {Name}", certTemplateView.Name);

        var certTemplate = ConvertToCertTemplate(certTemplateView, userId, false);

        // The returned entity is used afterwards because it is the one whose Id the audit entry
        // records.
        certTemplate = await CertificateTemplateDatabaseService.CreateCertificateTemplateAsync(context, certTemplate);

        AuditLoggingService.CertTemplateCreated(certTemplate.Id, certTemplate);
        // A template without auto-renewal adds no renewal jobs, so rescheduling is skipped; update
        // and delete reschedule unconditionally.
        if (certTemplateView.AutoRenewalAction != CertificateAutoRenewalAction.None)
        {
            await CertificateJobSchedulerService.ScheduleAutoRenewJobsAsync();
        }
    }

    /// <summary> <inheritdoc cref="ICertificateTemplateService.GetCertificateTemplates"/> </summary>
    public PaginatedItems<CertificateTemplateView> GetCertificateTemplates(ApplicationDbContext context,
        string sortProperty, bool sortAsc, int skip, int take)
    {
        Log.Information("Get Certificate Templates");
        // Sorting and paging happen in the database service. TotalCount is its count of all
        // templates, not the size of this page.
        var certTemplates = CertificateTemplateDatabaseService.GetPaginatedCertificateTemplates(context, sortProperty, sortAsc, skip, take);
        var certTemplateViews = certTemplates.Items.Select(i => new CertificateTemplateView(i)).ToList();

        return new PaginatedItems<CertificateTemplateView> { Items = certTemplateViews, TotalCount = certTemplates.TotalCount };
    }

    /// <summary> <inheritdoc cref="ICertificateTemplateService.GetCertificateTemplateByIdsAsync"/> </summary>
    public async Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplateByIdsAsync(ApplicationDbContext context, IList<int> certTemplateIds)
    {
        var certTemplateIdList = string.Join(",", certTemplateIds);
        Log.Information("Get Certificate Template by Id {CertTemplateIdList}", certTemplateIdList);

        var certTemplates = (await CertificateTemplateDatabaseService.GetCertificateTemplateByIdsAsync(context, certTemplateIds)).ToList();

        // Compares against the distinct count so repeated ids in the request don't fail the check.
        // For example, [3,3,5] with templates 3 and 5 found gives 2 == 2 and passes.
        if (certTemplates.Count != certTemplateIds.Distinct().Count())
        {
            // Except also removes duplicates, so [3,7,7] with only 3 found reports "7" once in the
            // error.
            var invalidListIds = certTemplateIds.Except(certTemplates.Select(a => a.Id)).ToList();
            var invalidIdList = string.Join(",", invalidListIds);
            Log.Error("Certificate Template Id(s)  {InvalidIdList} does not exist in db and cannot be fetched", invalidIdList);
            throw new EntityNotFoundException(ErrorCode.CertificateTemplateNotFound, invalidIdList);
        }

        return certTemplates.Select(a => new CertificateTemplateView(a));
    }

    /// <summary> <inheritdoc cref="ICertificateTemplateService.GetCertificateTemplatesForDevicesAsync"/> </summary>
    public async Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplatesForDevicesAsync(ApplicationDbContext context, int[] deviceIds)
    {
        // Empty input returns an empty sequence without touching the cache or the database.
        if (deviceIds.Length == 0)
        {
            return [];
        }

        var deviceManager = CacheManager.GetCacheManagerDevice();
        // Devices are reduced to their device type ids from the cache, and the HashSet collapses
        // devices that share a type.
        var deviceTypeIds = deviceIds
            .Select(deviceId => deviceManager.GetDeviceTypeId(deviceId))
            .ToHashSet();

        // Categories here come from what the device types' profile actions accept, not from
        // certificates already stored for the devices as in GetCertificateCategoriesForDevices.
        var categories = GetCertificateCategoriesForDeviceTypes(deviceTypeIds);

        return await GetCertificateTemplateByCategoriesAsync(context, categories);
    }

    /// <summary> <inheritdoc cref="ICertificateTemplateService.GetCertificateTemplatesForDeviceTypesAsync"/> </summary>
    public async Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplatesForDeviceTypesAsync(ApplicationDbContext context, int[] deviceTypeIds)
    {
        if (deviceTypeIds.Length == 0)
        {
            return [];
        }

        var certTemplateCategories = GetCertificateCategoriesForDeviceTypes(deviceTypeIds);

        return await GetCertificateTemplateByCategoriesAsync(context, certTemplateCategories);
    }

    /// <summary>
    /// Collects the categories of the certificates the database service returns for deployment, per
    /// device. This issues one fetch per device id, and the HashSet removes repeated categories. A
    /// null sequence gives an empty result.
    /// </summary>
    public IEnumerable<CertificateCategory> GetCertificateCategoriesForDevices(
        ApplicationDbContext context,
        IEnumerable<int> deviceIds)
    {
        if (deviceIds == null)
        {
            return [];
        }

        var categories = new HashSet<CertificateCategory>();

        foreach (var deviceId in deviceIds)
        {
            var certificates = DeviceCertificateDatabaseService.FetchDeviceCertificatesForDeployment(context, deviceId);

            foreach (var cert in certificates)
            {
                categories.Add(cert.Category);
            }
        }
        return categories;
    }

    /// <summary>
    /// Walks each device type's profile actions and their input arguments. Only inputs whose
    /// semantic type ArgSemanticTypeHelper marks as certificate-related are mapped to categories.
    /// Null ids, unknown device types, actions without inputs and null inputs all contribute
    /// nothing rather than throwing.
    /// </summary>
    public IEnumerable<CertificateCategory> GetCertificateCategoriesForDeviceTypes(IEnumerable<int> deviceTypeIds)
    {
        if (deviceTypeIds == null)
        {
            return [];
        }
        var categories = new HashSet<CertificateCategory>();

        foreach (var deviceType in deviceTypeIds)
        {
            var profileActions = DeviceTypesInMemoryService.GetDeviceProfileActionsWithoutCloning(deviceType);
            if (profileActions == null)
            {
                continue;
            }

            foreach (var profileAction in profileActions)
            {
                if (profileAction.Inputs == null || profileAction.Inputs.Count == 0)
                {
                   continue;
                }

                foreach (var input in profileAction.Inputs.Values)
                {
                    var argSemanticType = input?.ArgSemanticType;
                    // argSemanticType is nullable because input may be null; the null test must
                    // come first so .Value below is safe.
                    if (argSemanticType == null || !ArgSemanticTypeHelper.IsForCertificates(argSemanticType))
                    {
                        continue;
                    }

                    foreach (var category in GetCertificateCategoriesFromArgSemanticType(argSemanticType.Value))
                    {
                        categories.Add(category);
                    }
                }
            }
        }
        return categories;
    }

    /// <summary>
    /// Iterator, so the flag tests run lazily as the caller enumerates. An input with no mapped
    /// flag yields nothing.
    /// </summary>
    private static IEnumerable<CertificateCategory> GetCertificateCategoriesFromArgSemanticType(ArgSemanticType argSemanticType)
    {
        foreach (var flag in FlagToCategoryMap.Keys)
        {
            if (argSemanticType.HasFlag(flag) && FlagToCategoryMap.TryGetValue(flag, out var category))
            {
                yield return category;
            }
        }
    }
    /// <summary> <inheritdoc cref="ICertificateTemplateService.GetCertificateTemplateByCategoriesAsync"/> </summary>
    public async Task<IEnumerable<CertificateTemplateView>> GetCertificateTemplateByCategoriesAsync(ApplicationDbContext context, IEnumerable<CertificateCategory> certTemplateCategories)
    {
        // certTemplateCategories is enumerated here for the log text and again by the database
        // query, so a lazy sequence is evaluated twice.
        var certTemplateCategoriesList = string.Join(",", certTemplateCategories);
        Log.Information("Get Certificate Template by category {CertTemplateCategoriesList}", certTemplateCategoriesList);

        var certTemplates = (await CertificateTemplateDatabaseService.GetCertificateTemplateByCategoriesAsync(context, certTemplateCategories)).ToList();

        // Finding no templates is logged as a warning and returns empty. Unlike lookup by ids, it
        // is not an error.
        if (certTemplates.Count == 0)
        {
            Log.Warning("No certificate templates found for categories: {CertTemplateCategoriesList}", certTemplateCategoriesList);
            return [];
        }

        return certTemplates.Select(a => new CertificateTemplateView(a));
    }

    /// <summary> <inheritdoc cref="ICertificateTemplateService.UpdateCertificateTemplateAsync"/> </summary>
    public async Task UpdateCertificateTemplateAsync(ApplicationDbContext context, CertificateTemplateView certTemplateView, int certTemplateId, int userId)
    {
        Log.Information("Updating certificate template: {CertTemplateId}", certTemplateId);
        // With isUpdate true, validation also confirms that the template with certTemplateId
        // exists before anything is written.
        await ValidateCertificateTemplateViewAsync(context, certTemplateView, true, certTemplateId);

        // isUpdate true leaves CreatedBy and CreationDate unset on the new entity, so only
        // modification fields come from this call.
        var certTemplate = ConvertToCertTemplate(certTemplateView, userId, true);

        // The database service returns the entity before and after the change, and both go to the
        // audit entry.
        var (oldCertTemplate, newCertTemplate) = await CertificateTemplateDatabaseService.UpdateCertificateTemplateAsync(context, certTemplate, certTemplateId);

        AuditLoggingService.CertTemplateUpdated(certTemplateId, oldCertTemplate, newCertTemplate);

        // Device certificate renewal dates are updated with the converted template's settings, so
        // a change to auto-renewal values is reflected in existing certificates before jobs are
        // rescheduled.
        await DeviceCertificateDatabaseService.UpdateCertificatesRenewalDatesAsync(context, certTemplateId, certTemplate);

        // Rescheduled even when auto-renewal is None, since an update may have switched it off or
        // changed its timing.
        await CertificateJobSchedulerService.ScheduleAutoRenewJobsAsync();
    }

    /// <summary> <inheritdoc cref="ICertificateTemplateService.DeleteCertificateTemplatesAsync"/> </summary>
    public async Task DeleteCertificateTemplatesAsync(ApplicationDbContext context, IEnumerable<int> certTemplateIds, int userId)
    {
        var certIdsString = string.Join(",", certTemplateIds);
        // IsDeletable goes through GetDependentRulesConfigurations, which throws
        // EntityNotFoundException for unknown ids. Missing templates therefore fail here, before
        // any deletion.
        if (!await IsDeletable(context, certTemplateIds)) // will log
        {
            Log.Error("Certificate template Ids {CertIdsString} can't be deleted because they are used by another configuration or rule", certIdsString);
            throw new InvalidArgumentException(ErrorCode.CertificateTemplateHasDependency, certIdsString);
        }

        Log.Information("Deleting certificate templates: {CertIdsString} by user {UserId}", certIdsString, userId);

        var deletedTemplates = await CertificateTemplateDatabaseService.DeleteCertificateTemplatesAsync(context, certTemplateIds);
        // A null result from the database service is treated as templates not found.
        if (deletedTemplates == null)
        {
            Log.Error("Certificate template Ids {CertIdsString} cannot be deleted", certIdsString);
            throw new InvalidArgumentException(ErrorCode.CertificateTemplateNotFound, certIdsString);
        }

        AuditLoggingService.CertTemplatesDeleted(deletedTemplates);

        // Deleted templates may have had renewal jobs, so scheduling is refreshed after the
        // delete.
        await CertificateJobSchedulerService.ScheduleAutoRenewJobsAsync();
    }

    /// <summary> <inheritdoc cref="ICertificateTemplateService.GetDependentRulesConfigurations"/> </summary>
    public async Task<EntityDependencyView> GetDependentRulesConfigurations(ApplicationDbContext context, IEnumerable<int> certTemplateIds)
    {
        // certTemplateIds is enumerated several times below, so callers should pass a materialised
        // collection.
        var certTemplates = await CertificateTemplateDatabaseService.GetCertificateTemplateByIdsAsync(context, certTemplateIds.ToList());

        // The distinct count tolerates repeated ids. Only ids that are truly absent make the
        // lookup fail, and they are listed once each.
        if (certTemplates.Count() < certTemplateIds.Distinct().Count())
        {
            var invalidListIds = certTemplateIds.Except(certTemplates.Select(x => x.Id)).Distinct().ToList();
            var certIdsString = string.Join(", ", invalidListIds);
            Log.Error("Fail to find certificate template {CertIdsString}", certIdsString);
            throw new EntityNotFoundException(ErrorCode.CertificateTemplateNotFound, "Fail to find certificate template " + certIdsString);
        }

        var entityDependency = new EntityDependencyView();

        // Find all Configurations that uses actionTokens generateAndDeployCert or/and generateCert where certTemplateId input exists
        var actionConfigResult = await GetConfigurationDependencyForGenerateAndDeployCert(context, certTemplateIds);
        entityDependency.ActionConfigIdNameDictionary.AddRange(actionConfigResult.ToDictionary(x => x.Id, x => x.Name));
        // TotalEntities accumulates the configuration count here and the rule count below, giving
        // the total number of dependents.
        entityDependency.TotalEntities += entityDependency.ActionConfigIdNameDictionary.Count;

        // Find all Rules that uses actionTokens generateAndDeployCert or/and generateCert where certTemplateId input exists
        var ruleDependency = await RulesService.GetRuleDependenciesForCertTemplatesAsync(context, certTemplateIds);
        // Rule dependencies come from the rules service as id-to-name pairs, already in the
        // dictionary's shape.
        entityDependency.RuleIdNameDictionary.AddRange(ruleDependency);
        entityDependency.TotalEntities += entityDependency.RuleIdNameDictionary.Count;

        return entityDependency;
    }

    /// <summary> <inheritdoc cref="ICertificateTemplateService.GetCertificateTemplatesUsingCustomAttributesAsync"/> </summary>
    public async Task<(int totalCount, IList<CertificateTemplate> allMatchedCertTemplates)> GetCertificateTemplatesUsingCustomAttributesAsync(
        ApplicationDbContext context,
        List<string> customAttributes,
        int? take)
    {
        // The database query narrows the candidates. Each one is then checked in memory with
        // MacrosService.ContainsMacroId against the subject name or the SAN, and kept if any
        // attribute matches either.
        var certTemplates = await CertificateTemplateDatabaseService.GetCertificateTemplatesUsingCustomAttributesAsync(context, customAttributes);

        var paginatedTemplates = new List<CertificateTemplate>();
        var count = 0;
        foreach (var template in certTemplates)
        {
            if (customAttributes.Any(customAttribute => MacrosService.ContainsMacroId(template.SubjectName, customAttribute) ||
                                                        MacrosService.ContainsMacroId(template.SubjectAlternativeName, customAttribute)))
            {
                paginatedTemplates.Add(template);
                // count includes every match before truncation, so totalCount stays the full
                // number of matches.
                count++;
            }

        }
        //apply pagination
        if (take.HasValue)
        {
            // Only truncates; there is no skip. For example, 12 matches with take 5 return (12,
            // first five). A null take returns all 12.
            paginatedTemplates = [.. paginatedTemplates.Take(take.Value)];
        }

        return (count, paginatedTemplates);
    }

    /// <summary>
    /// Get list of ConfigurationInfo that use action token like global.generateAndDeployCert or global.generateCert and certTemplateId input is in certTemplateIds
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="certTemplateIds">CertTemplateIds list</param>
    /// <returns>List of ConfigurationInfo</returns>
    private async ValueTask<IEnumerable<ActionConfigurationView>> GetConfigurationDependencyForGenerateAndDeployCert(ApplicationDbContext context, IEnumerable<int> certTemplateIds)
    {
        string templateIdInputTokenStr = GlobalConstants.CertificateTemplateId;

        // Loads every action configuration, then keeps one when any of its actions has a listed
        // action id and a non-null template-id input whose first value parses as an int in
        // certTemplateIds. For example, Values[0] = "12" with ids [12] matches, while "abc" is not
        // counted.
        var result = (await ActionConfigurationService.GetAllActionConfigurationsAsync(context, null, true, 0, 0)).Items
            .Where(c => c.Actions.Any(a => actionsToCheckDependency.Contains(a.ActionId)
                                         && a.Inputs.TryGetValue(templateIdInputTokenStr, out var input) && input != null
                                         && int.TryParse(input.Values[0], out int value) && certTemplateIds.Contains(value)))
            .ToList();

        return result;
    }

    #region private methods
    /// <summary>
    /// Copies view fields onto a new entity. ProvisionToAuthenticatedUsersOnly, PreservePrivateKey,
    /// PublishCertificateToLdap and KeyProtection are always set to fixed values whatever the view
    /// holds. The SAN entries are joined into one string by
    /// CertificateUtilities.ConcatDistinguishedNames, and a null Description becomes an empty
    /// string.
    /// </summary>
    private CertificateTemplate ConvertToCertTemplate(CertificateTemplateView certTemplateView, int userId, bool isUpdate)
    {
        var certTemplate = new CertificateTemplate
        {
            CaTemplateId = certTemplateView.CaTemplateId,
            Name = certTemplateView.Name,
            CaAuthorityName = certTemplateView.CaAuthorityName,
            SubjectName = certTemplateView.SubjectName,
            SubjectAlternativeName = certTemplateView.SubjectAlternativeName is { Length: > 0 } ? CertificateUtilities.ConcatDistinguishedNames(certTemplateView.SubjectAlternativeName) : string.Empty,
            LastModifiedBy = userId,
            LastModifiedDate = DateTimeOffset.UtcNow,
            ProvisionToAuthenticatedUsersOnly = false,
            PreservePrivateKey = true,
            CertificateUsage = certTemplateView.CertificateUsage,
            KeySize = certTemplateView.KeySize,
            AutoRenewalAction = certTemplateView.AutoRenewalAction,
            DaysBeforeAutomaticRenewal = certTemplateView.DaysBeforeAutomaticRenewal,
            AutoRenewalDeployAfter = certTemplateView.AutoRenewalDeployAfter,
            CertificateFileExpirationMode = certTemplateView.CertificateFileExpirationMode,
            ExpiryPeriodDays = certTemplateView.ExpiryPeriodDays,
            PublishCertificateToLdap = false,
            KeyProtection = KeyProtection.NotProtected,
            CertificateCategory = certTemplateView.CertificateCategory,
            Description = certTemplateView.Description ?? string.Empty
        };

        // Creation fields are set only on create, so an update entity carries no creator or
        // creation date.
        if (!isUpdate)
        {
            certTemplate.CreatedBy = userId;
            certTemplate.CreationDate = DateTimeOffset.UtcNow;
        }

        return certTemplate;
    }

    /// <summary>
    /// Runs the checks in order and throws InvalidArgumentException with a specific ErrorCode at
    /// the first failure. certTemplateId is read only when isUpdate is true. The method may also
    /// write CaAuthorityName back onto the caller's view.
    /// </summary>
    private async Task ValidateCertificateTemplateViewAsync(ApplicationDbContext context, CertificateTemplateView certTemplateView, bool isUpdate, int certTemplateId = 0)
    {
        if (certTemplateView == null)
        {
            Log.Error("Certificate template is null");
            throw new InvalidArgumentException(ErrorCode.NullCertificateTemplate, nameof(certTemplateView), "Certificate template is null");
        }

        if (string.IsNullOrWhiteSpace(certTemplateView.Name))
        {
            Log.Error("Certificate template name is empty or null");
            throw new InvalidArgumentException(ErrorCode.EmptyCertificateTemplateName, nameof(certTemplateView.Name), "Certificate template name is empty or null");
        }

        // Scheduled mode requires an expiry period, and ExpiresAfterDeviceDefault forbids one. Any
        // other mode accepts either.
        if (certTemplateView.CertificateFileExpirationMode == CertificateFileExpirationMode.Scheduled &&
            !certTemplateView.ExpiryPeriodDays.HasValue)
        {
            Log.Error("Selected file expiry mode requires expiration period specified");
            throw new InvalidArgumentException(ErrorCode.CertificateTemplateInvalidProperty, nameof(certTemplateView.ExpiryPeriodDays), "Selected file expiry mode requires expiration period specified");
        }
        else if (certTemplateView.CertificateFileExpirationMode == CertificateFileExpirationMode.ExpiresAfterDeviceDefault &&
            certTemplateView.ExpiryPeriodDays.HasValue)
        {
            Log.Error("Selected file expiry mode does not support an expiration period");
            throw new InvalidArgumentException(ErrorCode.CertificateTemplateInvalidProperty, nameof(certTemplateView.ExpiryPeriodDays), "Selected file expiry mode does not support an expiration period");
        }

        // Together with the next check, this bounds the period to 1..FileExpiryMaxDays inclusive:
        // 0 fails, 1 and 2000 pass, 2001 fails.
        if (certTemplateView.ExpiryPeriodDays.HasValue && certTemplateView.ExpiryPeriodDays < 1)
        {
            Log.Error("Certificate template expiry period is incorrect. Can't be less than 1 day");
            throw new InvalidArgumentException(ErrorCode.CertificateTemplateInvalidProperty, nameof(certTemplateView.ExpiryPeriodDays), "Certificate template expiry period is incorrect. Can't be less than 1 day");
        }

        if (certTemplateView.ExpiryPeriodDays.HasValue && certTemplateView.ExpiryPeriodDays > FileExpiryMaxDays)
        {
            var message = $"Certificate template expiry period is incorrect. Can't exceed {FileExpiryMaxDays} days";
            Log.Error(message);
            throw new InvalidArgumentException(ErrorCode.CertificateTemplateInvalidProperty, nameof(certTemplateView.ExpiryPeriodDays), message);
        }

        // Only SAN arrays with at least one entry get past this point.
        if (certTemplateView.SubjectAlternativeName == null || !certTemplateView.SubjectAlternativeName.Any())
        {
            Log.Error("Certificate Subject Alternative Name (SAN) is null or empty");
            throw new InvalidArgumentException(ErrorCode.EmptyCertificateSubjectAlternativeName, nameof(certTemplateView.SubjectAlternativeName), "Certificate Subject Alternative Name (SAN) is null or empty");
        }

        // Every SAN entry must contain '='. One entry without it rejects the whole template.
        if (certTemplateView.SubjectAlternativeName.Any(x => x.IndexOf('=') < 0))
        {
            Log.Error("Invalid Subject Alternative Name (SAN) format. It does not have at least one distinguished name");
            throw new InvalidArgumentException(ErrorCode.InvalidCertificateSubjectAlternativeName, nameof(certTemplateView.SubjectAlternativeName), "Invalid Subject Alternative Name (SAN) format. It does not have at least one distinguished name");
        }

        // At least one SAN entry must be a "DNS Name" entry according to
        // CertificateUtilities.SubjectAlternativeNameContains.
        if (!certTemplateView.SubjectAlternativeName.Any(x => CertificateUtilities.SubjectAlternativeNameContains(x, new[] { "DNS Name" })))
        {
            Log.Error("Invalid Subject Alternative Name (SAN) format. It does not contain FQDN (server name)");
            throw new InvalidArgumentException(ErrorCode.InvalidCertificateSubjectAlternativeNameNoFqdn, nameof(certTemplateView.SubjectAlternativeName), "Invalid Subject Alternative Name (SAN) format. It does not contain FQDN (server name)");
        }

        if (string.IsNullOrEmpty(certTemplateView.SubjectName))
        {
            Log.Error("Certificate template subject name is empty or null");
            throw new InvalidArgumentException(ErrorCode.EmptyCertificateTemplateSubjectName, nameof(certTemplateView.SubjectName), "Certificate template subject name is empty or null");
        }

        // The subject needs at least one '=' so that a common name can be extracted below.
        if (certTemplateView.SubjectName.IndexOf('=') < 0)
        {
            Log.Error("Invalid subject format. It does not have at least one distinguished name");
            throw new InvalidArgumentException(ErrorCode.InvalidSubjectName, nameof(certTemplateView.SubjectName), "Invalid subject format. It does not have at least one distinguished name");
        }

        // The extracted CN may be empty, for example when the subject has '=' but no CN part. In
        // that case the next check is skipped.
        var commonNameValue = CertificateUtilities.ExtractSubjectCommonName(certTemplateView.SubjectName).ToString();

        // A present CN must appear in some SAN entry, matched by the helper using '=' as the
        // separator and the "DNS Name" key.
        if (!string.IsNullOrEmpty(commonNameValue) && !certTemplateView.SubjectAlternativeName.Any(x => CertificateUtilities.SubjectAlternativeNameContains(x, commonNameValue, "=", new[] { "DNS Name" })))
        {
            Log.Error("Invalid Subject. Subject Alternative Names (SAN) must contain Subject Common Name (CN)");
            throw new InvalidArgumentException(ErrorCode.InvalidSubjectName, nameof(certTemplateView.SubjectName), "Invalid Subject. Subject Alternative Names (SAN) must contain Subject Common Name (CN)");
        }

        // Enum.IsDefined rejects any KeySize value that is not a declared member, such as an
        // arbitrary integer cast to the enum.
        if (!Enum.IsDefined(typeof(KeySize), certTemplateView.KeySize))
        {
            Log.Error("Certificate template key size is invalid");
            throw new InvalidArgumentException(ErrorCode.CertificateTemplateInvalidProperty, nameof(certTemplateView.KeySize), "Certificate template key size is invalid");
        }

        // Check if CaTemplate exists
        try
        {
            // A missing CA template surfaces as EntityNotFoundException, which the catch below
            // turns into InvalidArgumentException with CATemplateNotFound.
            var caTemplate = await CaTemplateDatabaseService.GetCATemplateByIdAsync(context, certTemplateView.CaTemplateId);
            // Writes into the caller's view, so the CA name supplied on create or update is kept,
            // and only an empty one is filled from the CA template.
            if (string.IsNullOrEmpty(certTemplateView.CaAuthorityName))
            {
                certTemplateView.CaAuthorityName = caTemplate.Name;
            }
        }
        catch (EntityNotFoundException)
        {
            var message = $"Can't find associated CA template: {certTemplateView.CaTemplateId}";
            Log.Error(message);
            throw new InvalidArgumentException(ErrorCode.CATemplateNotFound, nameof(certTemplateView.CaTemplateId), message);
        }

        // The existence check applies only to updates. Creates have no id to look up.
        if (isUpdate)
        {
            var certTemplate = (await CertificateTemplateDatabaseService.GetCertificateTemplateByIdsAsync(context, [certTemplateId])).FirstOrDefault();
            if (certTemplate == null)
            {
                var message = $"Failed to find certificate template to update {certTemplateId}";
                Log.Error(message);
                throw new InvalidArgumentException(ErrorCode.CertificateTemplateNotFound, nameof(certTemplateId), message);
            }
        }
    }

    /// <summary>
    /// Any dependent rule or action configuration blocks deletion. Rules are checked first, so when
    /// both exist only the rules are logged.
    /// </summary>
    private async Task<bool> IsDeletable(ApplicationDbContext context, IEnumerable<int> certTemplateIds)
    {
        // Throws EntityNotFoundException for unknown ids instead of returning false, so
        // DeleteCertificateTemplatesAsync never reaches the delete call for them.
        var entityDependency = await GetDependentRulesConfigurations(context, certTemplateIds);
        if (entityDependency.RuleIdNameDictionary is not null && entityDependency.RuleIdNameDictionary.Count > 0)
        {
            Log.Error("Rules {Join} are using the certificate related actions", string.Join(",", entityDependency.RuleIdNameDictionary.Keys));
            return false;
        }

        if (entityDependency.ActionConfigIdNameDictionary is not null && entityDependency.ActionConfigIdNameDictionary.Count > 0)
        {
            Log.Error("Configuration {Join} are using the certificate related actions", string.Join(",", entityDependency.ActionConfigIdNameDictionary.Keys));
            return false;
        }

        return true;
    }

    #endregion
}
