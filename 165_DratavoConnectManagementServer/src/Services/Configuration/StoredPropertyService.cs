/*
 * Creates, updates, deletes, lists, exports and bulk-imports stored properties, which are
 * user-defined attributes attached either to device types or to the device group root. A change is
 * built as a StoredProperty entity plus a profile property, and for action relations a profile
 * action, for each device type; these are persisted through the in-memory device-type service and
 * then mirrored into the device cache, the group default store and the expression service. Each
 * change ends with a browser notification and an audit entry. Deletes and renames first run
 * CheckIfPropertyIsInUseAsync, which gathers every entity that references the properties. CSV
 * imports resolve a strategy from a fresh scope and run it through a runner that shares one
 * semaphore.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

using Dratavo.Connect.Common;
using static Dratavo.Connect.Common.Constants;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.Services.DataCollection;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Services.StoredProperties;
using Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport;
using Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.ReportEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Utilities.Extensions;

using ResourceType = Dratavo.Connect.ProtocolDefinitions.Models.Profile.ResourceType;
using DeviceType = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.DeviceType;
using Models = Dratavo.Connect.ProtocolDefinitions.Models;


using static Dratavo.Connect.Common.Extensions.IEnumerableExtensions;
using Array = System.Array;
using ArgSemanticType = Dratavo.Connect.SemanticEngine.Parser.ArgSemanticType;
using ActionInput = Dratavo.Connect.ProtocolDefinitions.Models.Actions.ActionInput;
using Label = Dratavo.Connect.Common.Definitions.DataTypes.EnumerationLabel;

namespace Dratavo.Connect.ManagementServer.Services.Configuration;

/// <summary>
/// Implements both the general service interface and the import-facing one. The definition import
/// strategies receive this same instance through Initialize, so they can call back into it while an
/// import runs.
/// </summary>
public class StoredPropertyService : IStoredPropertyService, IStoredPropertyServiceForImport
{
    /// <summary>
    /// A single static logger shared by all instances, with this class set as its source context.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

    private IDeviceTypesDatabaseService DeviceTypesDatabaseService { get; }

    private IBrowserNotificationService BrowserNotificationService { get; }

    private IActionConfigurationService ActionConfigurationService { get; }

    private IDevicesDatabaseService DevicesDatabaseService { get; }

    private IRulesService2 RulesService2 { get; }

    private IDataReportingService DataReportingService { get; }

    private ICacheManager CacheManager { get; }

    private ICacheManagerDevice CacheManagerDevice { get; }

    private IAuditLoggingService AuditLoggingService { get; }

    private IHistoricalStateDatabaseService HistoricalStateDatabaseService { get; }

    private IGroupMappingsDatabaseService GroupMappingsDatabaseService { get; }

    /// <summary>
    /// This is the only dependency with a setter. Init assigns it after construction, so it stays
    /// null until Init runs, and CheckIfPropertyIsInUseAsync dereferences it.
    /// </summary>
    private ICertificateTemplateService CertificateTemplateService { get; set; }

    private ISavedSearchesDatabaseService SavedSearchesDatabaseService { get; }

    private ISecurityService SecurityService { get; }

    private IStoredPropertyDeviceGroupValueService StoredPropertyDeviceGroupValueService { get; }

    private IStoredPropertyExpressionService StoredPropertyExpressionService { get; }

    private IServiceScopeFactory ServiceScopeFactory { get; }

    /// <summary>
    /// Initial and maximum count are both one, so the semaphore admits a single holder at a time.
    /// Every CsvImportRunner built in this class receives this same instance, so the four
    /// bulk-import methods all share it.
    /// </summary>
    private readonly SemaphoreSlim csvImportSemaphore = new(1, 1);

    /// <summary>
    /// Upper bound checked in ValidateStoredPropertyName. A name of exactly 100 characters passes;
    /// a name of 101 fails.
    /// </summary>
    private readonly int StoredPropertyNameMaxLength = 100;
    /// <summary>
    /// Used by ToResourceType when the view gives no MaxStringLength, so every profile property and
    /// action input ends up with a concrete string limit.
    /// </summary>
    private const int StoredPropertyInputMaxStringLength = 1000;

    public StoredPropertyService(IDeviceTypesInMemoryService deviceTypesInMemoryService,
        IDeviceTypesDatabaseService deviceTypesDatabaseService,
        IBrowserNotificationService browserNotificationService,
        IActionConfigurationService actionConfigurationService,
        IRulesService2 rulesService2,
        IDevicesDatabaseService devicesDatabaseService,
        IDataReportingService dataReportingService,
        ICacheManager cacheManager,
        ICacheManagerDevice cacheManagerDevice,
        IAuditLoggingService auditLoggingService,
        IHistoricalStateDatabaseService historicalStateDatabaseService,
        IGroupMappingsDatabaseService groupMappingsDatabaseService,
        ISavedSearchesDatabaseService savedSearchesDatabaseService,
        ISecurityService securityService,
        IStoredPropertyDeviceGroupValueService storedPropertyDeviceGroupValueService,
        IStoredPropertyExpressionService storedPropertyExpressionService,
        IServiceScopeFactory serviceScopeFactory)
    {
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        DeviceTypesDatabaseService = deviceTypesDatabaseService;
        BrowserNotificationService = browserNotificationService;
        ActionConfigurationService = actionConfigurationService;
        RulesService2 = rulesService2;
        DevicesDatabaseService = devicesDatabaseService;
        DataReportingService = dataReportingService;
        CacheManager = cacheManager;
        CacheManagerDevice = cacheManagerDevice;
        AuditLoggingService = auditLoggingService;
        HistoricalStateDatabaseService = historicalStateDatabaseService;
        GroupMappingsDatabaseService = groupMappingsDatabaseService;
        SavedSearchesDatabaseService = savedSearchesDatabaseService;
        SecurityService = securityService;
        StoredPropertyDeviceGroupValueService = storedPropertyDeviceGroupValueService;
        StoredPropertyExpressionService = storedPropertyExpressionService;
        ServiceScopeFactory = serviceScopeFactory;
    }

    /// <summary>
    /// Must be called before any dependency check runs, because CheckIfPropertyIsInUseAsync calls
    /// the certificate template service without a null test.
    /// </summary>
    public void Init(ICertificateTemplateService certificateTemplateService)
    {
        CertificateTemplateService = certificateTemplateService;
    }

    /// <summary>
    /// The device-type relation is tested first, so it takes precedence over the group relation. A
    /// view with neither relation is rejected with StoredPropertyRelationIsMissed before anything
    /// is written.
    /// </summary>
    public async Task AddStoredPropertyAsync(ApplicationDbContext context, StoredPropertyView storedPropertyView,
        int userId)
    {
        if (storedPropertyView.IsDeviceProperty(out StoredPropertyDeviceTypeView relationView))
        {
            await AddDeviceStateStoredPropertyAsync(context, storedPropertyView, relationView, userId);
        }
        else if (storedPropertyView.IsGroupProperty(out StoredPropertyDeviceGroupAttributeView _))
        {
            // The discarded out value is read again inside AddDeviceGroupStoredPropertyAsync,
            // which repeats the group test itself.
            await AddDeviceGroupStoredPropertyAsync(context, storedPropertyView, userId)
                .ConfigureAwait(false);
        }
        else
        {
            throw new InvalidArgumentException(ErrorCode.StoredPropertyRelationIsMissed,
                nameof(storedPropertyView));
        }
    }

    /// <summary>
    /// Batch add for device-type properties. Every view is first turned into entities and profile
    /// entries. One AddStoredPropertyAsync call then inserts them all, and a second pass handles
    /// expressions and per-device defaults item by item. The cache is flushed once, and audit
    /// entries and a single browser notification follow. Every view must carry a
    /// DeviceTypeRelation, which the null-forgiving accesses below rely on.
    /// </summary>
    public async Task AddDeviceTypeStoredPropertyAsync(ApplicationDbContext context,
        List<StoredPropertyView> viewItems, int userId)
    {
        // The three lists below are parallel: entry i of each belongs to viewItems[i]. The later
        // loops rely on this, reading them by the same index.
        List<StoredPropertiesBatchCreateDto> createDtoList = new List<StoredPropertiesBatchCreateDto>();
        List<ProfileProperty?> firstProfilePropertyList = new List<ProfileProperty?>();
        List<List<StoredPropertyDeviceType>> storedPropertyDeviceTypesList =
            new List<List<StoredPropertyDeviceType>>();
        // The children map is merged across all items, so one notification can cover every
        // affected device type at the end of the batch.
        Dictionary<int, List<int>> deviceTypeToChildDeviceTypeIdsMap = new Dictionary<int, List<int>>();

        foreach (StoredPropertyView viewItem in viewItems)
        {
            // CreateEntitiesForPropertyAdding also rewrites relationView.DeviceTypeIds to the
            // filtered, existing ids, and that change stays visible on the caller's view.
            StoredPropertyDeviceTypeView relationView = viewItem.DeviceTypeRelation!;
            (StoredProperty storedProperty, List<StoredPropertyDeviceType> storedPropertyDeviceTypes,
                ProfileProperty? firstProfileProperty, Dictionary<int, List<int>> tempDeviceTypeToChildDeviceTypeIdsMap,
                Dictionary<int, ProfileRepresentation> deviceTypeIdToProfileRepresentationMap) =
                CreateEntitiesForPropertyAdding(viewItem, relationView, userId);

            // Each profile representation built in CreateEntitiesForPropertyAdding holds exactly
            // one property and, when linked via an action, one action; otherwise Action is null.
            Dictionary<int, StoredPropertyProfileUpdateDto> defaultValueMapping =
                deviceTypeIdToProfileRepresentationMap.ToDictionary(kvp => kvp.Key,
                    kvp => new StoredPropertyProfileUpdateDto
                    {
                        Property = kvp.Value.Properties.First().Value,
                        Action = kvp.Value.Actions.FirstOrDefault().Value
                    });

            // StoredPropertyDeviceTypes holds only the directly chosen device types.
            // DeviceTypeIdToProfileUpdateMap also carries the derived types, each with an
            // inherited profile entry.
            StoredPropertiesBatchCreateDto createDto = new StoredPropertiesBatchCreateDto
            {
                StoredProperty = storedProperty,
                StoredPropertyDeviceTypes = storedPropertyDeviceTypes,
                DeviceTypeIdToProfileUpdateMap = defaultValueMapping
            };

            createDtoList.Add(createDto);
            firstProfilePropertyList.Add(firstProfileProperty);
            storedPropertyDeviceTypesList.Add(storedPropertyDeviceTypes);

            // TryAdd keeps the first child list seen for a device type. A later item that targets
            // the same device type does not replace that list.
            foreach (var kvp in tempDeviceTypeToChildDeviceTypeIdsMap)
            {
                deviceTypeToChildDeviceTypeIdsMap.TryAdd(kvp.Key, kvp.Value);
            }
        }

        // The loops below read this result by the position of each view, so they depend on it
        // having one entry per DTO, in the same order as createDtoList.
        var createdStoredProperties =
            await DeviceTypesInMemoryService.AddStoredPropertyAsync(context, createDtoList).ConfigureAwait(false);

        for (int i = 0; i < viewItems.Count; i++)
        {
            StoredPropertyView viewItem = viewItems[i];
            StoredPropertyDeviceTypeView relationView = viewItem.DeviceTypeRelation!;
            StoredProperty createdStoredProperty = createdStoredProperties[i];

            // Expression-based properties need an expression record besides the profile entries.
            // It can only be written once the property exists, because it is keyed on the created
            // entity.
            if (relationView.IsViaExpression(out StoredPropertyDeviceTypeExprView? deviceTypeExprView))
            {
                try
                {
                    await StoredPropertyExpressionService.UpsertStoredPropertyExpressionAsync(context,
                        createdStoredProperty, viewItem.Type, deviceTypeExprView, viewItem.DefaultValue,
                        userId);
                }
                catch (Exception)
                {
                    // If the expression upsert fails, this item's property is removed from the
                    // database and memory for every device type in its profile map, derived types
                    // included. The original exception is then rethrown, so the cache update and
                    // notification for this item never happen.
                    var storedPropertyIds = createdStoredProperty.PropertyId;
                    var deviceTypeIds = createDtoList[i].DeviceTypeIdToProfileUpdateMap.Keys;
                    await DeviceTypesInMemoryService.DeleteStoredPropertiesFromDbAndMemoryAsync(
                        context,
                        new Dictionary<string, IEnumerable<int>>
                        {
                            { storedPropertyIds, deviceTypeIds }
                        }
                    ).ConfigureAwait(false);
                    throw;
                }
            }

            ProfileProperty? firstProfileProperty = firstProfilePropertyList[i];
            List<StoredPropertyDeviceType> storedPropertyDeviceTypes = storedPropertyDeviceTypesList[i];

            // Runs after the expression step, so a failed expression never pushes default values
            // into device state.
            UpdateCacheManagerPerProperty(createdStoredProperty, firstProfileProperty,
                storedPropertyDeviceTypes, deviceTypeToChildDeviceTypeIdsMap, userId);
        }

        // One blocking flush after all items, so the per-device default values written to the
        // cache reach the database before the audit and notification steps.
        await CacheManager.SyncToDBNowBlockingAsync();

        // Audit entries name only the directly related device types, not the derived types that
        // received inherited entries.
        for (int i = 0; i < createdStoredProperties.Count; i++)
        {
            StoredProperty addedProperty = createdStoredProperties[i];

            IEnumerable<int> deviceTypeIds = createDtoList[i].StoredPropertyDeviceTypes.Select(x => x.DeviceTypeId);

            var addedDeviceTypes = DeviceTypesInMemoryService.FindByIds(deviceTypeIds);

            AuditLoggingService.StoredPropertyCreated(addedProperty.Id, addedProperty,
                addedDeviceTypes.Select(x => x.Name));
        }

        // Children first, then the parent keys. For example, a map of {5: [7, 8], 9: []} gives [7,
        // 8, 5, 9]. Duplicates are not removed here.
        var fullDeviceTypeIdList = deviceTypeToChildDeviceTypeIdsMap.SelectMany(x => x.Value)
            .Concat(deviceTypeToChildDeviceTypeIdsMap.Keys).ToList();

        BrowserNotificationService.SendStoredPropertyUpdateMessageToAllUsers(fullDeviceTypeIdList);
    }

    /// <summary>
    /// Single-item version of the device-type add. It builds the same entities, but inserts them
    /// with one call that takes the profile representation map directly. After that it follows the
    /// same order: expression upsert with rollback, cache defaults, flush, audit, notification.
    /// </summary>
    public async Task AddDeviceStateStoredPropertyAsync(ApplicationDbContext context,
        StoredPropertyView storedPropertyView, StoredPropertyDeviceTypeView relationView, int userId)
    {
        (StoredProperty storedProperty, List<StoredPropertyDeviceType> storedPropertyDeviceTypes,
            ProfileProperty? firstProfileProperty, Dictionary<int, List<int>> deviceTypeToChildDeviceTypeIdsMap,
            Dictionary<int, ProfileRepresentation> deviceTypeIdToProfileRepresentationMap) =
            CreateEntitiesForPropertyAdding(storedPropertyView, relationView, userId);

        // The returned entity, not the pre-insert one, is used from here on, because the audit
        // step needs its Id.
        StoredProperty createdStoredProperty =
            await DeviceTypesInMemoryService.AddStoredPropertyAsync(context, storedProperty,
                    storedPropertyDeviceTypes, deviceTypeIdToProfileRepresentationMap)
                .ConfigureAwait(false);

        if (relationView.IsViaExpression(out StoredPropertyDeviceTypeExprView? deviceTypeExprView))
        {
            try
            {
                await StoredPropertyExpressionService.UpsertStoredPropertyExpressionAsync(context,
                    createdStoredProperty, storedPropertyView.Type, deviceTypeExprView,
                    storedPropertyView.DefaultValue, userId);
            }
            catch (Exception)
            {
                var storedPropertyIds = createdStoredProperty.PropertyId;
                // The map's keys include the derived types as well as the direct ones, so the
                // rollback removes the inherited entries too.
                var createdDeviceTypeIds = deviceTypeIdToProfileRepresentationMap.Keys;
                await DeviceTypesInMemoryService.DeleteStoredPropertiesFromDbAndMemoryAsync(
                    context,
                    new Dictionary<string, IEnumerable<int>>
                    {
                        { storedPropertyIds, createdDeviceTypeIds }
                    }
                ).ConfigureAwait(false);
                throw;
            }
        }

        UpdateCacheManagerPerProperty(createdStoredProperty, firstProfileProperty,
            storedPropertyDeviceTypes, deviceTypeToChildDeviceTypeIdsMap, userId);

        // Flushes the device-state defaults written by UpdateCacheManagerPerProperty before the
        // audit entry is recorded.
        await CacheManager.SyncToDBNowBlockingAsync();

        IEnumerable<int> deviceTypeIds = storedPropertyDeviceTypes.Select(x => x.DeviceTypeId);
        var addedDeviceTypes = DeviceTypesInMemoryService.FindByIds(deviceTypeIds);

        AuditLoggingService.StoredPropertyCreated(createdStoredProperty.Id, createdStoredProperty,
            addedDeviceTypes.Select(x => x.Name));

        // For each parent, its children are followed by the parent itself. For example, {5: [7,
        // 8]} gives [7, 8, 5].
        var fullDeviceTypeIdList = deviceTypeToChildDeviceTypeIdsMap.SelectMany(x => x.Value.Concat([x.Key]))
            .ToList();

        BrowserNotificationService.SendStoredPropertyUpdateMessageToAllUsers(
            fullDeviceTypeIdList);
    }

    /// <summary>
    /// Builds, without saving anything, every entity needed to add one device-type property: the
    /// StoredProperty, one link per direct device type, a non-inherited profile representation per
    /// direct type, an inherited one per derived type, and the parent-to-children map. The first
    /// profile property is returned separately because the local variable is reassigned for derived
    /// types.
    /// </summary>
    private (StoredProperty storedProperty, List<StoredPropertyDeviceType> storedPropertyDeviceTypes,
        ProfileProperty firstProfileProperty, Dictionary<int, List<int>> deviceTypeToChildDeviceTypeIdsMap,
        Dictionary<int, ProfileRepresentation> deviceTypeIdToProfileRepresentationMap)
        CreateEntitiesForPropertyAdding(StoredPropertyView storedPropertyView,
            StoredPropertyDeviceTypeView relationView, int userId)
    {
        var deviceTypeIds = relationView.DeviceTypeIds;
        // Removes any id that is a derived type of another id in the list. The derived type still
        // gets an inherited entry below, through its parent, rather than a direct link.
        deviceTypeIds = FilterOutChildIds(deviceTypeIds);

        // Validation runs after filtering. It rejects unknown device type ids, so the FindByIds
        // lookup below returns every id that remains.
        ValidateStoredPropertyView(storedPropertyView);
        var deviceTypes =
            DeviceTypesInMemoryService.FindByIds(deviceTypeIds)
                .ToDictionary(x => x.Id);

        // Writes the filtered, existing ids back into the caller's relation view. Later steps and
        // the caller then see the same set that the entities were built from.
        deviceTypeIds = [.. deviceTypes.Keys];
        relationView.DeviceTypeIds = deviceTypeIds;

        (StoredProperty storedProperty, List<StoredPropertyDeviceType> storedPropertyDeviceTypes)
            result = CreateStoredPropertiesFromView(storedPropertyView, deviceTypes, userId);

        StoredProperty newStoredProperty = result.storedProperty;
        List<StoredPropertyDeviceType> newDeviceTypeStoredProperties = result.storedPropertyDeviceTypes;

        // The id is generated from the name, plus the device type's internal id when exactly one
        // device type is linked (see CreateStoredPropertiesFromView). The profile property and the
        // action share this id.
        string propertyId = newStoredProperty.PropertyId;
        var profileProperty = CreateProfilePropertyFromStoredProperty(storedPropertyView, propertyId,
            false);
        // Keeps the non-inherited instance. The loop below reassigns profileProperty to inherited
        // copies, and the caller needs this one for its default value.
        var firstProfileProperty = profileProperty;
        Models.Actions.Action? action = null;
        // relationViaAction stays null for non-action relations. The derived-type loop tests it to
        // decide whether to build inherited actions.
        if (relationView.IsViaAction(out var relationViaAction))
        {
            action = CreateProfileActionFromStoredProperty(storedPropertyView, relationViaAction, propertyId,
                profileProperty, false);
        }

        //Below for childTypes
        Dictionary<int, List<int>> deviceTypeToChildDeviceTypeIdsMap = new Dictionary<int, List<int>>();
        Dictionary<int, ProfileRepresentation> deviceTypeIdToProfileRepresentationMap =
            new Dictionary<int, ProfileRepresentation>();

        // Each direct device type maps to a representation built from the current property and
        // action. Each derived type gets a freshly built copy with isInherited set to true, so
        // every key in the map points to its own objects.
        foreach (var deviceType in newDeviceTypeStoredProperties)
        {
            deviceTypeIdToProfileRepresentationMap.Add(deviceType.DeviceTypeId,
                CreateProfileRepresentationFromPropertiesActions(profileProperty, action));

            var derivedTypeIdsWithoutParent =
                DeviceTypesInMemoryService.GetDerivedTypeIdsWithoutParent(deviceType.DeviceTypeId);

            // Dictionary.Add throws on a repeated key. The direct ids here come from dictionary
            // keys, so they are distinct.
            deviceTypeToChildDeviceTypeIdsMap.Add(deviceType.DeviceTypeId, derivedTypeIdsWithoutParent);
            foreach (var derivedTypeId in derivedTypeIdsWithoutParent)
            {
                profileProperty =
                    CreateProfilePropertyFromStoredProperty(storedPropertyView, propertyId, true);

                if (relationViaAction != null)
                {
                    action = CreateProfileActionFromStoredProperty(storedPropertyView, relationViaAction,
                        propertyId, profileProperty, true);
                }

                deviceTypeIdToProfileRepresentationMap.Add(derivedTypeId,
                    CreateProfileRepresentationFromPropertiesActions(profileProperty, action));
            }
        }

        return (newStoredProperty, newDeviceTypeStoredProperties, firstProfileProperty,
            deviceTypeToChildDeviceTypeIdsMap,
            deviceTypeIdToProfileRepresentationMap);
    }

    /// <summary>
    /// Registers the new property id in the device cache. If the property has a default value, that
    /// value is also written into the state of each approved, non-deleted device whose type is a
    /// linked type or one of its derived types. For example, with type 5 linked, children [7], and
    /// default "on", every approved live device of type 5 or 7 gets state {propertyId: "on"}.
    /// </summary>
    private void UpdateCacheManagerPerProperty(StoredProperty createdStoredProperty,
        ProfileProperty? firstProfileProperty, List<StoredPropertyDeviceType> storedPropertyDeviceTypes,
        Dictionary<int, List<int>> deviceTypeToChildDeviceTypeIdsMap, int? userId)
    {
        CacheManagerDevice.AddNewStateProperty(createdStoredProperty.PropertyId);

        if (firstProfileProperty?.Type.DefaultValue != null)
        {
            foreach (var storedPropertyDeviceType in storedPropertyDeviceTypes)
            {
                // The indexer needs an entry for every linked type. Both add paths build the map
                // with one key per linked StoredPropertyDeviceType.
                var affectedDeviceTypes = deviceTypeToChildDeviceTypeIdsMap[storedPropertyDeviceType.DeviceTypeId]
                    .Concat([storedPropertyDeviceType.DeviceTypeId]).ToList();
                var deviceIds = CacheManagerDevice.GetDeviceIdsWhere(x =>
                    x.DeviceTypeId.HasValue &&
                    affectedDeviceTypes.Contains(x.DeviceTypeId.Value) && x is { Approved: true, Deleted: false });

                // One value dictionary is built per linked type and passed unchanged to every
                // device of that type.
                Dictionary<string, string> values = new Dictionary<string, string>
                {
                    [createdStoredProperty.PropertyId] = firstProfileProperty.Type.DefaultValue
                };

                foreach (var deviceId in deviceIds)
                {
                    CacheManagerDevice.UpdateDeviceState(deviceId, values, null, userId);
                }
            }
        }
    }

    /// <summary>
    /// Single-item group add. Group properties are attached to the root device type rather than to
    /// chosen device types. Step order: validate, build the entity with the group identifier,
    /// insert through AddRootStoredPropertyAsync, register in the device cache, store the group
    /// default and ambiguity value, then notify for the root type.
    /// </summary>
    private async Task AddDeviceGroupStoredPropertyAsync(ApplicationDbContext context,
        StoredPropertyView storedPropertyView, int userId)
    {
        if (!storedPropertyView.IsGroupProperty(out StoredPropertyDeviceGroupAttributeView deviceGroupAttribute))
        {
            throw new Exception("Stored property should relate to device gropes");
        }

        ValidateStoredPropertyView(storedPropertyView);

        // The group identifier takes the place of a device type internal id when the property id
        // is generated.
        StoredProperty newStoredProperty = CreateStoredPropertiesFromView(storedPropertyView, userId,
            GlobalConstants.StoredPropertyDeviceGroupIdentifier);

        var propertyId = newStoredProperty.PropertyId;
        var profileProperty = CreateProfilePropertyFromStoredProperty(storedPropertyView, propertyId, false);

        var storedPropertyDeviceGroupAttribute = new StoredPropertyDeviceGroupAttribute
        {
            Id = 0,
            AmbiguityResolutionValue = deviceGroupAttribute.AmbiguityResolutionValue,
            DefaultValue = storedPropertyView.DefaultValue
        };

        // The attribute carries the ambiguity resolution value and the default, so both are saved
        // along with the root profile entry.
        await DeviceTypesInMemoryService.AddRootStoredPropertyAsync(context, propertyId, profileProperty,
            newStoredProperty,
            storedPropertyDeviceGroupAttribute);

        CacheManagerDevice.AddNewStateProperty(propertyId);

        // The same default and ambiguity value are also written to the group value service, which
        // keeps them separately from the profile entry.
        await StoredPropertyDeviceGroupValueService.UpsertPropertyDefaultsAsync(propertyId,
            storedPropertyDeviceGroupAttribute.DefaultValue,
            storedPropertyDeviceGroupAttribute.AmbiguityResolutionValue);

        // Only the root type is notified, because group properties have profile entries on the
        // root type alone.
        var rootType = DeviceTypesInMemoryService.GetRootDeviceType();

        BrowserNotificationService.SendStoredPropertyUpdateMessageToAllUsers([rootType.Id]);
    }

    /// <summary>
    /// Batch group add. One DTO per view, all mapped to the root type, one batch insert, then cache
    /// registration and a single batch upsert of defaults. This method does not call
    /// ValidateStoredPropertyView itself. The relation check below throws on the first view without
    /// a group relation, before anything is inserted.
    /// </summary>
    public async Task AddDeviceGroupStoredPropertyAsync(ApplicationDbContext context,
        List<StoredPropertyView> viewItems, int userId)
    {
        DeviceType rootType = DeviceTypesInMemoryService.GetRootDeviceType();
        var createDtoList = new List<StoredPropertiesBatchCreateDto>();

        foreach (StoredPropertyView viewItem in viewItems)
        {
            if (!viewItem.IsGroupProperty(out StoredPropertyDeviceGroupAttributeView deviceGroupAttribute))
            {
                throw new Exception("Stored property should relate to device gropes");
            }

            StoredProperty newStoredProperty = CreateStoredPropertiesFromView(viewItem, userId,
                GlobalConstants.StoredPropertyDeviceGroupIdentifier);

            var propertyId = newStoredProperty.PropertyId;
            var profileProperty = CreateProfilePropertyFromStoredProperty(viewItem, propertyId, false);
            // Only the root type gets a profile entry. The Action is null because group properties
            // have no action relation.
            var defaultValueMapping = new Dictionary<int, StoredPropertyProfileUpdateDto>
            {
                {
                    rootType.Id,
                    new StoredPropertyProfileUpdateDto
                    {
                        Property = profileProperty,
                        Action = null
                    }
                }
            };
            var storedPropertyDeviceGroupAttribute = new StoredPropertyDeviceGroupAttribute
            {
                Id = 0,
                AmbiguityResolutionValue = deviceGroupAttribute.AmbiguityResolutionValue,
                DefaultValue = viewItem.DefaultValue
            };
            // StoredPropertyDeviceTypes is empty because group properties are not linked to
            // individual device types; the root type link comes through the profile map.
            var createDto = new StoredPropertiesBatchCreateDto
            {
                StoredProperty = newStoredProperty,
                StoredPropertyDeviceTypes = [],
                DeviceTypeIdToProfileUpdateMap = defaultValueMapping,
                StoredPropertyDeviceGroupAttribute = storedPropertyDeviceGroupAttribute
            };

            createDtoList.Add(createDto);
        }

        // Add all properties in batch
        await DeviceTypesInMemoryService.AddStoredPropertyAsync(context, createDtoList);

        // Update device group cache manager
        foreach (var dto in createDtoList)
        {
            CacheManagerDevice.AddNewStateProperty(dto.StoredProperty.PropertyId);
        }

        // Batch upsert with property IDs, default values, and ambiguity resolution values
        var propertyDefaultsBatch = createDtoList.Select(x =>
            (
                x.StoredProperty.PropertyId,
                x.StoredPropertyDeviceGroupAttribute!.DefaultValue,
                x.StoredPropertyDeviceGroupAttribute.AmbiguityResolutionValue
            )
        ).ToList();

        await StoredPropertyDeviceGroupValueService.UpsertPropertyDefaultsAsync(propertyDefaultsBatch);

        BrowserNotificationService.SendStoredPropertyUpdateMessageToAllUsers([rootType.Id]);
    }

    /// <summary>
    /// Example: if types 4 and 6 derive from 1, then [1, 4, 9] becomes {1, 9}. Repeated ids
    /// collapse because of the set, and the order of the returned array follows the HashSet rather
    /// than the input.
    /// </summary>
    private int[] FilterOutChildIds(int[] deviceTypeIds)
    {
        // remove deviceTypeIds that are child device of any device type present in the list
        var idSet = deviceTypeIds.ToHashSet();
        foreach (var id in deviceTypeIds)
        {
            List<int> derivedTypeIdsWithoutParent =
                DeviceTypesInMemoryService.GetDerivedTypeIdsWithoutParent(id);
            idSet.ExceptWith(derivedTypeIdsWithoutParent);
        }

        return [.. idSet];
    }

    /// <summary>
    /// Takes a map of device id to device type id and writes every stored-property default of each
    /// type into the state of its devices. It groups devices by type so each type's properties are
    /// looked up once. For example, {10: 3, 11: 3, 12: 5} becomes {3: [10, 11], 5: [12]}. A null or
    /// empty map does nothing.
    /// </summary>
    public void SetDefaultPropertyValues(Dictionary<int, int> deviceDeviceTypeMap)
    {
        if (deviceDeviceTypeMap == null || deviceDeviceTypeMap.Count == 0)
        {
            return;
        }

        Dictionary<int, List<int>> deviceTypeToDeviceIdsMap =
            deviceDeviceTypeMap.GroupBy(pair => pair.Value)
                .ToDictionary(group => group.Key, group => group.Select(pair => pair.Key).ToList());

        foreach (var deviceTypeId in deviceTypeToDeviceIdsMap.Keys)
        {
            var deviceIds = deviceTypeToDeviceIdsMap[deviceTypeId];

            // Only properties with a non-null default contribute. Properties without one leave any
            // existing device state untouched.
            var fields = DeviceTypesInMemoryService
                .FindStoredPropertiesByDeviceTypeId(deviceTypeId)
                .Where(x => x.Value.Type.DefaultValue != null)
                .ToList();

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (var field in fields)
            {
                values[field.Key] = field.Value.Type.DefaultValue;
            }

            // UpdateDeviceState is called even when values is empty, that is, when the type has no
            // defaults. No user id is passed, unlike the add paths.
            foreach (int deviceId in deviceIds)
            {
                CacheManagerDevice.UpdateDeviceState(deviceId, values, null, null);
            }
        }
    }

    /// <summary>
    /// The scope is disposed when the method returns, which is after the awaited import, so
    /// services resolved for the strategy live for the whole run. The strategy gets the user and
    /// one UTC timestamp captured before the import starts.
    /// </summary>
    public async Task<BulkImportStoredPropertiesResponse<FailedImportTypeLevelPropertyValuesRow>>
        BulkImportDeviceTypeLevelValuesAsync(StreamReader streamReader, int userId,
            CancellationToken cancellationToken)
    {
        using IServiceScope scope = ServiceScopeFactory.CreateScope();
        StoredPropertyTypeLevelValuesCsvImportStrategy importStrategy = scope.ServiceProvider
            .GetRequiredService<StoredPropertyTypeLevelValuesCsvImportStrategy>();
        importStrategy.Initialize(userId, DateTimeOffset.UtcNow);
        CsvImportRunner<FailedImportTypeLevelPropertyValuesRow, ParsedTypeLevelPropertyValuesRow> runner =
            new CsvImportRunner<FailedImportTypeLevelPropertyValuesRow, ParsedTypeLevelPropertyValuesRow>(
                importStrategy, csvImportSemaphore);

        return await runner.BulkImportAsync(streamReader, cancellationToken);
    }

    public async Task<BulkImportStoredPropertiesResponse<FailedImportGroupLevelPropertyValuesRow>>
        BulkImportDeviceGroupLevelValuesAsync(
            ApplicationDbContext dbContext,
            StreamReader streamReader,
            int userId,
            CancellationToken cancellationToken)
    {
        using IServiceScope scope = ServiceScopeFactory.CreateScope();
        // Unlike the type-level import, this strategy is given the caller's database context
        // rather than one from the new scope.
        StoredPropertyGroupLevelValuesCsvImportStrategy importStrategy = scope.ServiceProvider
            .GetRequiredService<StoredPropertyGroupLevelValuesCsvImportStrategy>();
        importStrategy.Initialize(dbContext, userId);

        CsvImportRunner<FailedImportGroupLevelPropertyValuesRow, ParsedGroupLevelPropertyValuesRow> runner =
            new CsvImportRunner<FailedImportGroupLevelPropertyValuesRow, ParsedGroupLevelPropertyValuesRow>(
                importStrategy, csvImportSemaphore);

        return await runner.BulkImportAsync(streamReader, cancellationToken);
    }

    /// <summary>
    /// Checks only the upload itself: presence, a content type of exactly "text/csv" (ordinal,
    /// case-sensitive), a non-zero length, and at most 100,000,000 bytes. maxRows is only reported
    /// in the description, not checked here. The description is always non-null on return. On
    /// success its CsvErrorCode is left unset.
    /// </summary>
    public bool ValidateCsvFileGeneric(IFormFile? inputFile, out CsvErrorDescription? csvErrorDescription)
    {
        const int maxSizeBytes = 100 * 1000 * 1000;
        const int maxRows = 100000;

        csvErrorDescription = new CsvErrorDescription
        {
            MaxFileSize = maxSizeBytes,
            MaxRows = maxRows
        };

        // A null file and a wrong content type both give InvalidFileFormat. Only the second is
        // logged, because a null file has no content type to report.
        if (inputFile == null || !inputFile.ContentType.Equals("text/csv"))
        {
            csvErrorDescription.CsvErrorCode = CsvErrorCode.InvalidFileFormat;
            if (inputFile != null)
                Log.Error("File must be CSV format. This content type is unknown: {InputFileContentType}",
                    inputFile.ContentType);

            return false;
        }

        if (inputFile.Length == 0)
        {
            Log.Error("File is empty");
            csvErrorDescription.CsvErrorCode = CsvErrorCode.EmptyFile;
            return false;
        }

        if (inputFile.Length > maxSizeBytes)
        {
            Log.Error("The file provided exceeds the size limit, max size is {I}", maxSizeBytes);
            csvErrorDescription.CsvErrorCode = CsvErrorCode.FileSizeLimitExceeded;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the chosen task without awaiting it. So a view with neither relation throws
    /// synchronously from this call, instead of returning a faulted task.
    /// </summary>
    public Task UpdateStoredPropertyAsync(ApplicationDbContext context, StoredPropertyView storedPropertyView,
        int id, int userId)
    {
        if (storedPropertyView.IsDeviceProperty(out StoredPropertyDeviceTypeView deviceRelationView))
        {
            return UpdateStoredPropertyForDeviceTypesAsync(context, storedPropertyView, deviceRelationView, id,
                userId);
        }

        if (storedPropertyView.IsGroupProperty(out StoredPropertyDeviceGroupAttributeView deviceGroupAttribute))
        {
            return UpdateStoredPropertyForDeviceGroupsAsync(context, storedPropertyView, deviceGroupAttribute, id,
                userId);
        }

        throw new InvalidArgumentException(ErrorCode.StoredPropertyRelationIsMissed,
            nameof(storedPropertyView));
    }

    /// <summary>
    /// Device-type update. The incoming ids are filtered, then the view is checked against the
    /// stored property (same device types, same data type, no in-use references when renamed).
    /// Fresh entities and one profile representation are built under the existing property id and
    /// handed to UpdateStoredPropertyAsync. The expression upsert, notification and audit follow.
    /// </summary>
    private async Task UpdateStoredPropertyForDeviceTypesAsync(ApplicationDbContext context,
        StoredPropertyView storedPropertyView, StoredPropertyDeviceTypeView deviceTypeRelation, int id, int userId)
    {
        // Filtering happens before validation, so the device-type equality check compares the
        // reduced set with the stored links.
        deviceTypeRelation.DeviceTypeIds =
            FilterOutChildIds(deviceTypeRelation.DeviceTypeIds);

        var storedPropertyContainer =
            await ValidateStoredPropertyViewForUpdateAsync(context, id, storedPropertyView);
        // A clone is taken before anything changes, so the audit can compare the old state with
        // the state reloaded after the update.
        StoredProperty oldStoredProperty = storedPropertyContainer.StoredProperty.Clone();

        var deviceTypes = DeviceTypesInMemoryService
            .FindByIds(deviceTypeRelation.DeviceTypeIds)
            .ToDictionary(x => x.Id);

        // isUpdate true leaves CreatedBy and CreationDate unset on the new entity, so only the
        // modification fields carry new values.
        var storedPropertyAndChildDeviceTypes =
            CreateStoredPropertiesFromView(storedPropertyView, deviceTypes, userId, true);

        StoredProperty newStoredProperty = storedPropertyAndChildDeviceTypes.storedProperty;

        var newRelatedDeviceTypes = storedPropertyAndChildDeviceTypes.storedPropertyDeviceTypes;

        deviceTypeRelation.DeviceTypeIds = deviceTypes.Keys.ToArray();

        // The profile entries keep the existing property id instead of one generated from the
        // possibly new name, so state, rules and history keyed on that id stay attached.
        string propertyId = storedPropertyContainer.StoredProperty.PropertyId;

        Dictionary<int, List<int>> deviceTypeToChildDeviceTypeIdsMap = new Dictionary<int, List<int>>();

        var profileProperty = CreateProfilePropertyFromStoredProperty(storedPropertyView,
            storedPropertyContainer.StoredProperty.PropertyId, false);
        Models.Actions.Action? action;
        if (deviceTypeRelation.IsViaAction(out StoredPropertyDeviceTypeViaActionView? actionView))
        {
            action = CreateProfileActionFromStoredProperty(storedPropertyView, actionView, propertyId,
                profileProperty, false);
        }
        else
        {
            action = null;
        }

        // One representation with isInherited false is shared by all linked types. The derived
        // types reach the update call through deviceTypeToChildDeviceTypeIdsMap instead.
        ProfileRepresentation profileRepresentation =
            CreateProfileRepresentationFromPropertiesActions(profileProperty, action);

        List<string> deviceTypeNames = new List<string>();
        foreach (var newRelatedDeviceType in newRelatedDeviceTypes)
        {
            // Each id here passed the existence check in ValidateStoredPropertyView, so the lookup
            // is expected to find the type.
            DeviceType? dt = DeviceTypesInMemoryService.FindById(newRelatedDeviceType.DeviceTypeId);
            deviceTypeNames.Add(dt.Name);
            var derivedTypeIdsWithoutParent =
                DeviceTypesInMemoryService.GetDerivedTypeIdsWithoutParent(newRelatedDeviceType.DeviceTypeId);
            deviceTypeToChildDeviceTypeIdsMap.Add(dt.Id,
                derivedTypeIdsWithoutParent);
        }

        // Returns the ids of all affected device types, and these drive the browser notification
        // below.
        var fullDeviceTypeIdList = await DeviceTypesInMemoryService.UpdateStoredPropertyAsync(context,
            storedPropertyContainer.StoredProperty,
            newStoredProperty, newRelatedDeviceTypes, profileRepresentation,
            deviceTypeToChildDeviceTypeIdsMap);

        if (deviceTypeRelation.IsViaExpression(out StoredPropertyDeviceTypeExprView? deviceTypeExprView))
        {
            await StoredPropertyExpressionService.UpsertStoredPropertyExpressionAsync(context,
                storedPropertyContainer.StoredProperty, storedPropertyView.Type, deviceTypeExprView,
                storedPropertyView.DefaultValue, userId);
        }

        BrowserNotificationService.SendStoredPropertyUpdateMessageToAllUsers(fullDeviceTypeIdList
            .ToList());
        // Reloaded from the database so the audit records the state as stored after the update,
        // not the locally built entity.
        var updatedProperty =
            (await DeviceTypesInMemoryService.GetStoredPropertyFromDbByIdAsync(context, id)
                .ConfigureAwait(false))!;
        AuditLoggingService.StoredPropertyUpdated(id, updatedProperty.StoredProperty, oldStoredProperty,
            deviceTypeNames);
    }

    /// <summary>
    /// Group update. It keeps the existing property id, updates the root profile entry and the
    /// group attribute together, rewrites the group default and ambiguity value, then notifies for
    /// the root type and audits without device type names.
    /// </summary>
    private async Task UpdateStoredPropertyForDeviceGroupsAsync(ApplicationDbContext context,
        StoredPropertyView storedPropertyView, StoredPropertyDeviceGroupAttributeView deviceGroupAttribute,
        int id, int userId)
    {
        StoredPropertyContainer storedPropertyContainer =
            await ValidateStoredPropertyViewForUpdateAsync(context, id, storedPropertyView);
        StoredProperty oldStoredProperty = storedPropertyContainer.StoredProperty;

        // The existing property id is passed so a rename does not change the id. isUpdate true
        // keeps the creation fields unset.
        StoredProperty newStoredProperty = CreateStoredPropertiesFromView(storedPropertyView, userId,
            GlobalConstants.StoredPropertyDeviceGroupIdentifier, true,
            oldStoredProperty.PropertyId);

        var profileProperty =
            CreateProfilePropertyFromStoredProperty(storedPropertyView,
                oldStoredProperty.PropertyId, false);

        var rootTypeId = await DeviceTypesInMemoryService.UpdateRootStoredPropertyAsync(context, oldStoredProperty,
            newStoredProperty,
            profileProperty,
            new StoredPropertyDeviceGroupAttribute
            {
                AmbiguityResolutionValue = deviceGroupAttribute.AmbiguityResolutionValue,
                DefaultValue = storedPropertyView.DefaultValue
            });

        await StoredPropertyDeviceGroupValueService.UpsertPropertyDefaultsAsync(newStoredProperty.PropertyId,
            storedPropertyView.DefaultValue, deviceGroupAttribute.AmbiguityResolutionValue);

        BrowserNotificationService.SendStoredPropertyUpdateMessageToAllUsers([rootTypeId]);
        
        var updatedProperty =
            (await DeviceTypesInMemoryService.GetStoredPropertyFromDbByIdAsync(context, id)
                .ConfigureAwait(false))!;
        AuditLoggingService.StoredPropertyUpdated(id, updatedProperty.StoredProperty, oldStoredProperty,
            Array.Empty<string>());
    }

    /// <summary>
    /// Deletes properties by numeric id. It first fails fast with the in-use check, so nothing is
    /// removed while any action configuration, rule, report, saved search, group mapping or
    /// certificate template references them. It then removes the properties from the device-type
    /// store and cleans up cache, group values, history, rules, preferences and expressions.
    /// Notification and audit come last.
    /// </summary>
    public async Task DeleteStoredPropertyByIdsAsync(ApplicationDbContext context, List<int> ids)
    {
        var storedPropertyIdToDeviceTypeIdsDict =
            await DeviceTypesInMemoryService.GetStoredPropertyIdToDeviceTypeIdsFromDbAsync(context, ids)
                .ConfigureAwait(false);

        // Loaded before deletion because the rows are gone afterwards, and the audit entry needs
        // them.
        List<StoredProperty> storedProperties = context.StoredProperties.Where(x => ids.Contains(x.Id)).ToList();

        // isDelete true skips the device-state usage check. throwException true aborts on the
        // first dependency category found, and take 1 keeps each lookup minimal because only its
        // presence matters.
        await CheckIfPropertyIsInUseAsync(context, ids, storedPropertyIdToDeviceTypeIdsDict.Keys.ToList(), true,
            true, 1);

        var returnedDeviceTypeIdsList = new List<int>();
        var storedPropertyIdToDeviceTypeNamesDict = new Dictionary<string, List<string>>();
        foreach (var propertyId in storedPropertyIdToDeviceTypeIdsDict.Keys)
        {
            storedPropertyIdToDeviceTypeNamesDict[propertyId] = new List<string>();
            // Group properties have no linked device types, so their name list stays empty and
            // they add nothing to the notification list.
            if (!StoredProperty.CheckIsDeviceGroupStoredPropertyId(propertyId))
            {
                foreach (var deviceTypeId in storedPropertyIdToDeviceTypeIdsDict[propertyId])
                {
                    DeviceType? deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId);
                    returnedDeviceTypeIdsList.Add(deviceType.Id);
                    storedPropertyIdToDeviceTypeNamesDict[propertyId].Add(deviceType.Name);
                    // Derived types also showed inherited entries for the property, so they are
                    // included in the notification.
                    var childDeviceTypes = DeviceTypesInMemoryService.GetDerivedTypeIdsWithoutParent(deviceTypeId);
                    returnedDeviceTypeIdsList.AddRange(childDeviceTypes);
                }
            }
        }

        await DeviceTypesInMemoryService.DeleteStoredPropertiesFromDbAndMemoryAsync(context,
            storedPropertyIdToDeviceTypeIdsDict).ConfigureAwait(false);

        List<string> propertyIds = [.. storedPropertyIdToDeviceTypeIdsDict.Keys];

        // The cleanup calls below all take property id strings, not the numeric ids the method was
        // given.
        CacheManagerDevice.DeleteProperties(propertyIds);

        await StoredPropertyDeviceGroupValueService.DeletePropertyAsync(propertyIds);

        HistoricalStateDatabaseService.DeleteHistoricalDataByPropertyIds(propertyIds);

        await RulesService2.OnDeleteStoredPropertiesAsync(context, propertyIds);

        await SecurityService.DeletePropertiesFromPreferencesAsync(context, propertyIds);

        await StoredPropertyExpressionService.DeleteStoredPropertyExpressionAsync(propertyIds);

        BrowserNotificationService.SendStoredPropertyUpdateMessageToAllUsers(
            returnedDeviceTypeIdsList.Distinct().ToList());

        AuditLoggingService.StoredPropertiesDeleted(storedProperties, storedPropertyIdToDeviceTypeNamesDict);
    }

    /// <summary>
    /// Each requested device type maps to an empty list, or, when inherited properties are wanted,
    /// to its parent type ids, so the query can also return properties defined on ancestors. With
    /// no ids given the map stays empty. Sorting, paging and the intersection flag are passed
    /// straight to the store query.
    /// </summary>
    public async Task<PaginatedItems<StoredPropertyView>> GetAllStoredPropertiesAsync(
        ApplicationDbContext context,
        List<int> deviceTypeIdList,
        string? sortProperty, string query,
        StoredPropertyTypeEnum type, bool sortAsc, int skip, int take, bool returnInherited, bool returnIntersection)
    {
        Dictionary<int, List<int>> deviceTypeIds = new Dictionary<int, List<int>>();
        if (deviceTypeIdList != null && deviceTypeIdList.Count > 0)
        {
            deviceTypeIds = deviceTypeIdList.ToDictionary(k => k, _ => new List<int>());
        }

        if (returnInherited)
        {
            foreach (int id in deviceTypeIdList)
            {
                var parentDeviceTypeIds = DeviceTypesInMemoryService.GetParentTypeIds(id);
                deviceTypeIds[id] = parentDeviceTypeIds;
            }
        }

        return await DeviceTypesInMemoryService.GetStoredPropertiesFromDbAsync(context, deviceTypeIds, query,
            sortProperty, type, sortAsc, skip, take, returnIntersection).ConfigureAwait(false);
    }

    /// <summary>
    /// Streams CSV rows for device-type definitions. The first row holds only the version marker,
    /// the second the column names, then one row per non-readonly property. The value order in each
    /// row must match StoredPropertyDefinitionsTypeLevelImportStrategy.ColumnNames, so the export
    /// can be imported again.
    /// </summary>
    public async IAsyncEnumerable<IReadOnlyList<string>> GetStoredPropertyTypeExportData(
        ApplicationDbContext context,
        string? sortProperty, string query,
        bool sortAsc)
    {
        yield return [StoredPropertyExportImportMapper.VersionDeviceType()];

        yield return StoredPropertyDefinitionsTypeLevelImportStrategy.ColumnNames;

        IEnumerable<StoredPropertyView> storedProperties =
            await GetAllAsync(context, StoredPropertyTypeEnum.DeviceType, sortProperty, query, sortAsc);

        // Readonly properties are left out of the export.
        foreach (var storedProperty in storedProperties.Where(x => !x.Readonly).ToList())
        {
            yield return new List<string>
            {
                storedProperty.Name,
                GetDeviceTypeNames(storedProperty.DeviceTypeIds),
                storedProperty.Type.ToString(),
                storedProperty.ActionName,
                StoredPropertyExportImportMapper.GetRestriction(storedProperty),
                StoredPropertyExportImportMapper.GetRestrictionValue(storedProperty),
                storedProperty.UnitOfMeasure,
                storedProperty.DefaultValue
            };
        }
    }

    /// <summary>
    /// Group version of the export. Its columns have no device type names or action name, and the
    /// last column holds the ambiguity resolution value, which is null when the view has no group
    /// relation.
    /// </summary>
    public async IAsyncEnumerable<IReadOnlyList<string>> GetStoredPropertyGroupExportData(
        ApplicationDbContext context,
        string? sortProperty, string query, bool sortAsc)
    {
        yield return [StoredPropertyExportImportMapper.VersionGroup()];

        yield return StoredPropertyDefinitionsGroupLevelImportStrategy.ColumnNames;
        IEnumerable<StoredPropertyView> storedProperties =
            await GetAllAsync(context, StoredPropertyTypeEnum.Group, sortProperty, query, sortAsc);

        foreach (var storedProperty in storedProperties.Where(x => !x.Readonly).ToList())
        {
            yield return new List<string>
            {
                storedProperty.Name,
                storedProperty.Type.ToString(),
                StoredPropertyExportImportMapper.GetRestriction(storedProperty),
                StoredPropertyExportImportMapper.GetRestrictionValue(storedProperty),
                storedProperty.UnitOfMeasure,
                storedProperty.DefaultValue,
                storedProperty.DeviceGroupRelation?.AmbiguityResolutionValue
            };
        }
    }

    /// <summary>
    /// Fetches every property of one kind without a query or sort column. sortAsc is false.
    /// </summary>
    public async Task<IList<StoredPropertyView>> GetAllAsync(ApplicationDbContext context,
        StoredPropertyTypeEnum storedPropertyType)
    {
        return await GetAllAsync(context, storedPropertyType, null, null,
            false);
    }

    /// <summary>
    /// Reads a single page of up to 100,000 items from offset 0 with no device type filter.
    /// Anything beyond that count is not returned.
    /// </summary>
    private async Task<IList<StoredPropertyView>> GetAllAsync(ApplicationDbContext context,
        StoredPropertyTypeEnum storedPropertyType, string? sortProperty, string query, bool sortAsc)
    {
        return (await GetAllStoredPropertiesAsync(context, null, sortProperty, query,
            storedPropertyType, sortAsc, 0, 100000, false, false)).Items;
    }

    /// <summary>
    /// Definition imports pass this service to the strategy, together with the deleteAll flag, so
    /// the strategy can create or delete properties through it.
    /// </summary>
    public async Task<BulkImportStoredPropertiesResponse<FailedImportPropertyDefinitionsTypeLevelRow>>
        BulkImportDefinitionsDeviceTypeAsync(ApplicationDbContext dbContext, StreamReader streamReader, int userId,
            bool deleteAll, CancellationToken cancellationToken)
    {
        using IServiceScope scope = ServiceScopeFactory.CreateScope();
        StoredPropertyDefinitionsTypeLevelImportStrategy importStrategy = scope.ServiceProvider
            .GetRequiredService<StoredPropertyDefinitionsTypeLevelImportStrategy>();
        importStrategy.Initialize(this, dbContext, deleteAll, userId);

        CsvImportRunner<FailedImportPropertyDefinitionsTypeLevelRow, PropertyDefinitionsTypeLevelParsedRow> runner =
            new CsvImportRunner<FailedImportPropertyDefinitionsTypeLevelRow, PropertyDefinitionsTypeLevelParsedRow>(
                importStrategy, csvImportSemaphore);

        return await runner.BulkImportAsync(streamReader, cancellationToken);
    }

    public async Task<BulkImportStoredPropertiesResponse<FailedImportPropertyDefinitionsGroupLevelRow>>
        BulkImportDefinitionsDeviceGroupAsync(
            ApplicationDbContext dbContext, StreamReader streamReader, int userId, bool deleteAll,
            CancellationToken cancellationToken)
    {
        using IServiceScope scope = ServiceScopeFactory.CreateScope();
        StoredPropertyDefinitionsGroupLevelImportStrategy importStrategy = scope.ServiceProvider
            .GetRequiredService<StoredPropertyDefinitionsGroupLevelImportStrategy>();

        importStrategy.Initialize(this, dbContext, deleteAll, userId);

        CsvImportRunner<FailedImportPropertyDefinitionsGroupLevelRow, PropertyDefinitionsGroupLevelParsedRow>
            runner = new CsvImportRunner<FailedImportPropertyDefinitionsGroupLevelRow,
                PropertyDefinitionsGroupLevelParsedRow>(importStrategy, csvImportSemaphore);

        return await runner.BulkImportAsync(streamReader, cancellationToken);
    }

    /// <summary>
    /// Resolves the numeric ids to property id strings, then runs the in-use check without
    /// throwing. isDelete decides whether device-state usage is included.
    /// </summary>
    public async Task<EntityDependencyView> GetAllDependenciesAsync(ApplicationDbContext context,
        List<int> ids, bool isDelete, int? take)
    {
        List<string> propertyIds = await context.StoredProperties.Where(x => ids.Contains(x.Id))
            .Select(x => x.PropertyId).ToListAsync();
        return await CheckIfPropertyIsInUseAsync(context, ids, propertyIds, isDelete, false, take);
    }

    /// <summary>
    /// Deletes every property of the chosen kind without the in-use check that the id-based delete
    /// performs; the lookup here only gathers the property ids. Expressions are cleared only when
    /// expression-based properties are included.
    /// </summary>
    public async Task DeleteAllStoredPropertiesAsync(ApplicationDbContext context, bool isDeviceGroupStoredProperty,
        bool includeExpressionBasedProperties = false, int[] managedPropertyIds = null)
    {
        // Returns (Id, PropertyId) pairs for the chosen kind, optionally including
        // expression-based properties and limited by managedPropertyIds when given.
        var idPropertyIdList =
            await DeviceTypesInMemoryService.GetIdPropertyIdListByPropertyTypeAsync(context,
                isDeviceGroupStoredProperty, includeExpressionBasedProperties, managedPropertyIds);

        var propertyIds = idPropertyIdList.Select(x => x.PropertyId).ToList();
        List<int> returnedDeviceTypeIdsList = [];
        foreach (var propertyId in propertyIds)
        {
            if (!StoredProperty.CheckIsDeviceGroupStoredPropertyId(propertyId))
            {
                // One database query per device-type property, gathering its linked types and
                // their derived types for the notification.
                var deviceTypeIds = await DeviceTypesInMemoryService.GetDeviceTypeIdsFromDbAsync(context, propertyId);
                foreach (var deviceTypeId in deviceTypeIds)
                {
                    DeviceType? deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId);
                    returnedDeviceTypeIdsList.Add(deviceType.Id);
                    var childDeviceTypes = DeviceTypesInMemoryService.GetDerivedTypeIdsWithoutParent(deviceTypeId);
                    returnedDeviceTypeIdsList.AddRange(childDeviceTypes);
                }
            }
        }

        await DeviceTypesInMemoryService.DeleteAllStoredPropertiesFromDbAndMemoryAsync(context, propertyIds);

        CacheManagerDevice.DeleteProperties(propertyIds);

        // clear historicalplots
        HistoricalStateDatabaseService.DeleteHistoricalDataByPropertyIds(propertyIds);

        // delete from stored property expressions
        if (includeExpressionBasedProperties)
        {
            await StoredPropertyExpressionService.DeleteStoredPropertyExpressionAsync(propertyIds);
        }

        BrowserNotificationService.SendStoredPropertyUpdateMessageToAllUsers(
            returnedDeviceTypeIdsList.Distinct().ToList());

        AuditLoggingService.StoredPropertiesDeleted([], new Dictionary<string, List<string>>());
    }

    /// <summary>
    /// Dependency report for a whole kind of property. take is null, so no list is capped.
    /// </summary>
    public async Task<EntityDependencyView> GetAllDependenciesAsync(ApplicationDbContext context,
        bool isDeviceGroupStoredProperty, bool isDelete, bool includeExpressionBasedProperties = false,
        int[] managedPropertyIds = null)
    {
        var idPropertyIdList =
            await DeviceTypesInMemoryService.GetIdPropertyIdListByPropertyTypeAsync(context,
                isDeviceGroupStoredProperty, includeExpressionBasedProperties, managedPropertyIds);
        var ids = idPropertyIdList.Select(x => x.Id).ToList();
        var propertyIds = idPropertyIdList.Select(x => x.PropertyId).ToList();
        return await CheckIfPropertyIsInUseAsync(context, ids, propertyIds, isDelete, false, null);
    }

    /// <summary>
    /// Finds everything that references the properties, checking in a fixed order: action
    /// configurations, rules, saved reports, saved searches, group mappings, certificate templates,
    /// dependee properties and, on update only, device state. With throwException true, the first
    /// category found throws, except dependee properties, which never throw. Otherwise each
    /// category adds to TotalEntities and fills an id-to-name dictionary. For example, 2 action
    /// configurations and 3 rules give 5.
    /// </summary>
    private async Task<EntityDependencyView> CheckIfPropertyIsInUseAsync(ApplicationDbContext context,
        List<int> ids, List<string> propertyIds, bool isDelete, bool throwException, int? take)
    {
        var resultView = new EntityDependencyView();

        // With no ids it returns at once, so no queries run and the historical-data and chart
        // flags keep their defaults.
        if (ids.Count == 0)
        {
            resultView.TotalEntities = 0;
            return resultView;
        }

        (int actionConfigTotalEntities, List<ActionConfiguration> actionConfigurations) = await
            ActionConfigurationService.FetchActionConfigurationListByStoredPropertyIds(context, propertyIds, take)
                .ConfigureAwait(false);

        if (actionConfigurations.Any())
        {
            Log.Information("Action exists in action configuration and cannot be updated/deleted {Ints}", ids);
            if (throwException)
            {
                throw new InvalidArgumentException(ErrorCode.ActionIdExistsInConfiguration,
                    nameof(propertyIds));
            }

            // The total comes from the service and can exceed the number of listed entries when
            // take limits the list.
            resultView.TotalEntities += actionConfigTotalEntities;
            foreach (ActionConfiguration? actionConfig in actionConfigurations)
            {
                resultView.ActionConfigIdNameDictionary.Add(actionConfig.Id, actionConfig.Name);
            }
        }

        RuleQuery ruleQuery = new RuleQuery { propertyIds = propertyIds };
        List<RuleView> rulesViews =
            await RulesService2.QueryRules(context, null, ruleQuery);

        if (rulesViews.Any())
        {
            Log.Information("Property/Action exists in rules and cannot be updated/deleted {Ints}", ids);
            if (throwException)
            {
                throw new InvalidArgumentException(ErrorCode.PropertyActionExistsInRules, nameof(propertyIds));
            }

            resultView.TotalEntities += rulesViews.Count;
            // The rule query has no take parameter, so the cap is applied here. TotalEntities
            // still counts every rule found.
            foreach (RuleView? ruleView in rulesViews.Take(take ?? rulesViews.Count))
            {
                resultView.RuleIdNameDictionary.Add(ruleView.Id, ruleView.Name);
            }
        }

        (int reportListTotalEntities, List<SavedReportQueryView> reportsList) =
            await DataReportingService
                .FetchSavedReportListByStoredPropertyIdsAsync(context, propertyIds, take).ConfigureAwait(false);

        if (reportsList.Any())
        {
            Log.Information("Property exists in saved report and cannot be updated/deleted {Ints}", ids);
            if (throwException)
            {
                throw new InvalidArgumentException(ErrorCode.StoredPropertyExistsInReports,
                    nameof(propertyIds));
            }

            resultView.TotalEntities += reportListTotalEntities;
            foreach (SavedReportQueryView? report in reportsList)
            {
                resultView.ReportIdNameDictionary.Add(report.ReportId, report.Name);
            }
        }

        (int savedSearchesTotalEntities, List<SavedSearch>? savedSearches) =
            await GetSavedSearchesWithPropertyIdsAsync(context, propertyIds, take);

        if (savedSearches.Any())
        {
            Log.Information("Property/Action exists in SavedSearches and cannot be updated/deleted {Ints}", ids);
            if (throwException)
            {
                throw new InvalidArgumentException(ErrorCode.PropertyActionExistsInSavedSearches,
                    nameof(propertyIds));
            }

            resultView.TotalEntities += savedSearchesTotalEntities;
            foreach (SavedSearch? savedSearch in savedSearches)
            {
                resultView.SavedSearchIdNameDictionary.Add(savedSearch.Id, savedSearch.Name);
            }
        }

        (int groupMappingTotalEntities, List<PropertyBasedGroupMaping> groupMappings) =
            await GroupMappingsDatabaseService.GetGroupMappingsByStoredPropertyIdsAsync(context, ids, take);

        if (groupMappings.Any())
        {
            Log.Information("Property/Action exists in SavedSearches and cannot be updated/deleted {Ints}", ids);
            if (throwException)
            {
                throw new InvalidArgumentException(ErrorCode.PropertyActionExistsInSavedSearches,
                    nameof(propertyIds));
            }

            resultView.TotalEntities += groupMappingTotalEntities;
            foreach (PropertyBasedGroupMaping? groupMapping in groupMappings)
            {
                resultView.GroupMappingIdNameDictionary.Add(groupMapping.Id, groupMapping.Name);
            }
        }

        (int certificateTemplateTotalEntities, IList<CertificateTemplate> certificateTemplatesList) =
                            await CertificateTemplateService.GetCertificateTemplatesUsingCustomAttributesAsync(
                                context, propertyIds, take);

        if (certificateTemplatesList.Any())
        {
            Log.Information("Property/Action exists in Certificate templates and cannot be updated/deleted {Ints}",
                ids);
            if (throwException)
            {
                throw new InvalidArgumentException(
                    ErrorCode.PropertyActionExistsInSavedSearches,
                    nameof(propertyIds));
            }

            resultView.TotalEntities += certificateTemplateTotalEntities;
            foreach (var certificateTemplate in certificateTemplatesList)
            {
                resultView.CertificateTemplateIdNameDictionary.Add(certificateTemplate.Id,
                    certificateTemplate.Name);
            }
        }

        // Dependees are other properties that reference these ones, and they are reported but
        // never cause a throw.
        List<PropertyDependeeView> propertyDependees =
            StoredPropertyExpressionService.GetDependeeProperties(propertyIds);
        if (propertyDependees.Count > 0)
        {
            // A single entry's list is used as is. Several entries are flattened and deduplicated;
            // for example [a, b] and [b, c] give [a, b, c], which adds 3 to the total.
            var allDependeeProperties =
                propertyDependees.Count > 1
                    ? propertyDependees.SelectMany(kv => kv.DependeePropertyIds).Distinct().ToList()
                    : propertyDependees[0].DependeePropertyIds;
            resultView.TotalEntities += allDependeeProperties.Count;
            // take limits only the names loaded for display. The count above already includes
            // every dependee.
            IQueryable<StoredProperty> query =
                context.StoredProperties.Where(sp => allDependeeProperties.Contains(sp.PropertyId));
            if (take.HasValue)
            {
                query = query.Take(take.Value);
            }

            await foreach (StoredProperty? dependee in query.AsAsyncEnumerable())
            {
                // The indexer is used instead of Add, so a property reached twice does not throw.
                resultView.StoredPropertiesDictionary[dependee.Id] = dependee.Name;
            }
        }

        // Devices holding a value for the property matter only for updates. Deletion removes the
        // state values along with the property.
        if (!isDelete) // check devices usage on update
        {
            (int devicesListTotalEntities, List<IDevice> devicesList) =
                await DevicesDatabaseService.FetchDevicesByStoredPropertyIds(context, propertyIds, take)
                    .ConfigureAwait(false);

            if (devicesList.Any())
            {
                Log.Information("Property exists in device state and cannot be updated {Ints}", ids);
                if (throwException)
                {
                    throw new InvalidArgumentException(ErrorCode.PropertyExistsInDeviceState,
                        nameof(propertyIds));
                }

                resultView.TotalEntities += devicesListTotalEntities;

                foreach (IDevice device in devicesList)
                {
                    resultView.DeviceIdNameDictionary.Add(device.Id, device.Name);
                }
            }
        }

        // These flags never cause a throw. They are set whenever at least one id was given.
        resultView.AnyHistoricalData = HistoricalStateDatabaseService.AnyHistoricalDataForProperties(propertyIds);
        resultView.IsUsedInCharts = await SecurityService.CheckIfPropertiesUsedInChartsAsync(context, propertyIds);

        return resultView;
    }

    /// <summary>
    /// Saved searches store their filter as JSON, so each query is parsed and walked to find which
    /// custom attributes it uses. The returned total is the number of searches kept after
    /// filtering, and take caps the returned list.
    /// </summary>
    private async Task<(int savedSearchesTotalEntities, List<SavedSearch>? savedSearches)>
        GetSavedSearchesWithPropertyIdsAsync(ApplicationDbContext context, List<string> propertyIds, int? take)
    {
        (int savedSearchesTotalEntities, List<SavedSearch> savedSearches) =
            await SavedSearchesDatabaseService.GetSavedSearchesWithCustomAttrbuteAsync(context, null);

        var validSavedSearches = new List<SavedSearch>();
        foreach (SavedSearch search in savedSearches)
        {
            try
            {
                // Records with a search type outside the enum are logged and skipped rather than
                // failing the whole check.
                if (!Enum.IsDefined(typeof(SavedSearchType), search.SearchType))
                {
                    Log.Error("Saved search {SavedSearchName} is skipped as it is of invalid type {SavedSearchSearchType}",
                        search.Name, search?.SearchType);
                    continue;
                }

                FilterExpressionBuilder expressionBuilder = GetExpressionBuilder(search.SearchType);

                // The builder visits the parsed filter tree and collects the custom attribute
                // names it meets. A parse or visit failure is caught below.
                JsonSerializer.Deserialize<FilterExBoolBase>(search.Query)
                    .Accept(expressionBuilder);

                List<string>? customAttributeNames = expressionBuilder.GetCustomAttributesList();
                // A search matches when any of the given property ids appears among its custom
                // attribute names.
                if (customAttributeNames != null && propertyIds.Any(propertyId =>
                        customAttributeNames.Contains(propertyId)))
                {
                    validSavedSearches.Add(search);
                }
            }
            catch (Exception ex)
            {
                // A search that fails to parse is logged and left out, and the remaining searches
                // are still checked.
                Log.Error(ex, "Exception occurred while processing the Saved Search query");
            }
        }

        return (totalEntities: validSavedSearches.Count,
            savedSearches: take.HasValue ? validSavedSearches.Take(take.Value).ToList() : validSavedSearches);
    }

    /// <summary>
    /// Builds a throwaway entity only to obtain the property id the view would get, then asks the
    /// in-memory service whether that name or id already exists. Nothing is saved. Group views are
    /// checked across all device types. Device views are checked on the chosen types and their
    /// derived types, ignoring propertyIdsToIgnore.
    /// </summary>
    public bool HasDuplicates(StoredPropertyView storedPropertyView, int userId, string[] propertyIdsToIgnore)
    {
        if (storedPropertyView.IsGroupProperty(out _))
        {
            StoredProperty? newDeviceGroupStoredProperty =
                CreateStoredPropertiesFromView(storedPropertyView, userId,
                    GlobalConstants.StoredPropertyDeviceGroupIdentifier);
            return DeviceTypesInMemoryService.PropertyExistsOnAnyDeviceType(
                newDeviceGroupStoredProperty.Name, newDeviceGroupStoredProperty.PropertyId);
        }

        var deviceTypeIds = storedPropertyView.DeviceTypeIds;
        var childDeviceTypeIds = deviceTypeIds
            .SelectMany(x => DeviceTypesInMemoryService.GetDerivedTypeIdsWithoutParent(x))
            .ToArray();

        // Derived types are included because an inherited entry with the same name would clash
        // with the new property.
        int[] allDeviceTypeIds = deviceTypeIds.Union(childDeviceTypeIds).Distinct().ToArray();

        var deviceTypes = DeviceTypesInMemoryService.FindByIds(allDeviceTypeIds)
            .ToDictionary(x => x.Id);

        // Because the expanded set usually holds several types, the generated id includes a device
        // type internal id only when exactly one type remains.
        var newStoredProperty = CreateStoredPropertiesFromView(storedPropertyView, deviceTypes, userId).storedProperty;

        return DeviceTypesInMemoryService.PropertyExistsOnDeviceType(allDeviceTypeIds,
            newStoredProperty.Name, newStoredProperty.PropertyId, propertyIdsToIgnore);
    }

    /// <summary>
    /// Throws InvalidArgumentException on the first failed check, in this order: null view, name,
    /// '/' characters, device type ids and action name, range, enum, unit fields, precision, step
    /// size, max string length, default value. Optional fields that are null are allowed.
    /// </summary>
    public void ValidateStoredPropertyView(StoredPropertyView? storedPropertyView)
    {
        if (storedPropertyView == null)
        {
            Log.Error("Stored property view is null");
            throw new InvalidArgumentException(ErrorCode.StoredPropertyViewNull, nameof(storedPropertyView));
        }

        ValidateStoredPropertyName(storedPropertyView.Name);
        ValidateForInvalidCharacters(storedPropertyView);

        if (storedPropertyView.IsDeviceProperty(out StoredPropertyDeviceTypeView deviceTypeView))
        {
            IReadOnlyList<DeviceType> deviceTypes =
                DeviceTypesInMemoryService.FindByIds(deviceTypeView.DeviceTypeIds);
            // Except lists the requested ids that were not found; for example [1, 2, 99] with 99
            // unknown gives [99]. Repeated ids collapse.
            List<int> invalidDeviceTypeIds =
                deviceTypeView.DeviceTypeIds.Except(deviceTypes.Select(x => x.Id)).ToList();

            if (invalidDeviceTypeIds.Count != 0)
            {
                Log.Error("Invalid device type Ids: {ToCommaSeparated}",
                    deviceTypeView.DeviceTypeIds.ToCommaSeparated());
                throw new InvalidArgumentException(ErrorCode.DeviceTypeIdInvalidForStoredProperty,
                    nameof(StoredPropertyDeviceTypeView.DeviceTypeIds));
            }

            if (deviceTypeView.IsViaAction(out StoredPropertyDeviceTypeViaActionView? deviceTypeRelationViaActionView))
            {
                if (string.IsNullOrWhiteSpace(deviceTypeRelationViaActionView.ActionName))
                {
                    Log.Error("Action name is null or empty {ActionName}", deviceTypeRelationViaActionView.ActionName);
                    throw new InvalidArgumentException(ErrorCode.StoredPropertyActionNameNull,
                        nameof(StoredPropertyDeviceTypeViaActionView.ActionName));
                }
            }
        }

        RangeView range = storedPropertyView.Range;
        if (range != null)
        {
            Common.Definitions.DataTypes.Range newRanges =
                new Common.Definitions.DataTypes.Range { max = range.MaxValue, min = range.MinValue };

            // Initialize returns false when the bounds are invalid, and that becomes
            // InvalidStoredPropertyRange.
            if (!newRanges.Initialize())
            {
                Log.Error(
                    "Invalid range provided with max value{RangeMaxValue} and minvalue {RangeMinValue}",
                    storedPropertyView.Range.MaxValue, storedPropertyView.Range.MinValue);
                throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyRange,
                    nameof(storedPropertyView.Range));
            }
        }

        EnumView? @enum = storedPropertyView.Enum;
        if (@enum != null)
        {
            Common.Definitions.DataTypes.Enumeration newEnum = new Common.Definitions.DataTypes.Enumeration
            {
                Value = @enum.Values,
                Label = new List<Label>()
            };

            // Labels are paired with values by position. Label i gets value i, so Values must have
            // at least as many entries as Labels.
            for (int i = 0; i < @enum.Labels.Count; i++)
            {
                newEnum.Label.Add(new Label
                {
                    labelValue = @enum.Labels.ToArray()[i],
                    enumValue = @enum.Values.ToArray()[i]
                });
            }

            if (!newEnum.Initialize())
            {
                Log.Error("Invalid enum provided with invalid labels or values");
                throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyEnum,
                    nameof(storedPropertyView.Enum));
            }
        }

        // A null unit means none. A present unit must contain non-whitespace text, so "  " is
        // rejected.
        if (storedPropertyView.UnitOfMeasure != null && string.IsNullOrWhiteSpace(storedPropertyView.UnitOfMeasure))
        {
            Log.Error("Invalid unit of measure {UnitOfMeasure}", storedPropertyView.UnitOfMeasure);
            throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyUnitOfMeasure, nameof(storedPropertyView.UnitOfMeasure));
        }

        if (storedPropertyView.PreferredMetricUnits != null && string.IsNullOrWhiteSpace(storedPropertyView.PreferredMetricUnits))
        {
            Log.Error("Invalid metric units {PreferredMetricUnits}",
                storedPropertyView.PreferredMetricUnits);
            throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyMetricUnit,
                nameof(storedPropertyView.PreferredMetricUnits));
        }

        if (storedPropertyView.PreferredImperialUnits != null && string.IsNullOrWhiteSpace(storedPropertyView.PreferredImperialUnits))
        {
            Log.Error("Invalid imperial units {PreferredImperialUnits}",
                storedPropertyView.PreferredImperialUnits);
            throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyImperialUnit,
                nameof(storedPropertyView.PreferredImperialUnits));
        }

        if (storedPropertyView.DisplayPrecision != null)
        {
            if (string.IsNullOrWhiteSpace(storedPropertyView.DisplayPrecision.ToString()))
            {
                Log.Error("Invalid display precision {DisplayPrecision}",
                    storedPropertyView.DisplayPrecision);
                throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyDisplayPrecision,
                    nameof(storedPropertyView.DisplayPrecision));
            }
        }

        if (storedPropertyView.StepSize != null)
        {
            if (string.IsNullOrWhiteSpace(storedPropertyView.StepSize.ToString()))
            {
                Log.Error("Invalid step size {StepSize}",
                    storedPropertyView.StepSize);
                throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyStepSize,
                    nameof(storedPropertyView.StepSize));
            }
        }

        if (storedPropertyView.MaxStringLength != null)
        {
            if (string.IsNullOrWhiteSpace(storedPropertyView.MaxStringLength.ToString()))
            {
                Log.Error("Invalid max string length {MaxStringLength}",
                    storedPropertyView.MaxStringLength);
                throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyMaxStringLength,
                    nameof(storedPropertyView.MaxStringLength));
            }
        }

        // The default value is checked last because it is tested against the range and enum built
        // from the fields checked above.
        ValidateStoredPropertyDefaultValue(storedPropertyView);
    }

    private void ValidateForInvalidCharacters(StoredPropertyView? storedPropertyView)
    {
        // && binds tighter than ||, so this reads: the name contains '/', or there is an action
        // relation whose action name contains '/'.
        if (storedPropertyView.Name.Contains("/") ||
            storedPropertyView.DeviceTypeRelation != null &&
            storedPropertyView.DeviceTypeRelation.IsViaAction(
                out StoredPropertyDeviceTypeViaActionView? deviceTypeRelationViaActionView) &&
            deviceTypeRelationViaActionView.ActionName.Contains("/"))
        {
            throw new InvalidArgumentException(ErrorCode.StoredPropertyActionNameNull,
                nameof(storedPropertyView), "Invalid character '/'");
        }
    }

    private void ValidateStoredPropertyName(string name)
    {
        // Whitespace-only names count as missing.
        if (string.IsNullOrWhiteSpace(name))
        {
            Log.Error("stored property name is null");
            throw new InvalidArgumentException(ErrorCode.StoredPropertyNameNull, nameof(name));
        }

        if (name.Length > StoredPropertyNameMaxLength)
        {
            Log.Error("stored property name {Name} length exceeds the maximum length {I}",
                name, StoredPropertyNameMaxLength);
            throw new InvalidArgumentException(ErrorCode.StoredPropertyNameLengthInvalid,
                nameof(name));
        }
    }

    /// <summary>
    /// A null default means none and is accepted. Otherwise the value must be valid for the
    /// resource type built from the view, including its range and enum.
    /// </summary>
    private void ValidateStoredPropertyDefaultValue(StoredPropertyView? storedPropertyView)
    {
        if (storedPropertyView.DefaultValue == null)
        {
            return;
        }

        // During validation we can reformat the value. So trying to mimic that so that we return the valid value.
        var storedPropertyValue = storedPropertyView.DefaultValue;

        // IsPropertyValueValid takes the value by ref. The local copy keeps the view's
        // DefaultValue unchanged, since the result is not written back here.
        if (StoredPropertyHelper.IsPropertyValueValid(ref storedPropertyValue, ToResourceType(storedPropertyView), 
            out BulkImportValuesErrorCode bulkImportErrorCode))
        {
            return;
        }

        // Every failure maps to the same InvalidStoredPropertyDefaultValue error. Only the log
        // message differs by cause.
        switch (bulkImportErrorCode)
        {
            case BulkImportValuesErrorCode.PropertyValueOutOfRange:
                Log.Error("Invalid default value = {DefaultValue} of the custom attribute. Should be within the specified range", storedPropertyView.DefaultValue);
                throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyDefaultValue,
                    nameof(storedPropertyView.DefaultValue));

            case BulkImportValuesErrorCode.PropertyValueInvalidEnum:
                Log.Error("Invalid default value = {DefaultValue} of the custom attribute. Should be one of the enum values", storedPropertyView.DefaultValue);
                throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyDefaultValue,
                    nameof(storedPropertyView.DefaultValue));

            default:
                Log.Error("Invalid default value = {DefaultValue} of the custom attribute, ErrorCode = {BulkImportErrorCode}", storedPropertyView.DefaultValue, bulkImportErrorCode);
                throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyDefaultValue,
                    nameof(storedPropertyView.DefaultValue));
        }
    }

    /// <summary>
    /// The property id includes a device type internal id only when exactly one type is given. With
    /// zero or several types, null is passed. One link is built per dictionary entry, carrying only
    /// the DeviceTypeId.
    /// </summary>
    private (StoredProperty storedProperty, List<StoredPropertyDeviceType> storedPropertyDeviceTypes)
        CreateStoredPropertiesFromView(StoredPropertyView storedPropertyView,
            Dictionary<int, DeviceType> deviceTypes, int userId, bool isUpdate = false)
    {
        string? deviceTypeInternalId = deviceTypes.Count == 1 ? deviceTypes.First().Value.InternalId : null;

        StoredProperty newStoredProperty =
            CreateStoredPropertiesFromView(storedPropertyView, userId,
                deviceTypeInternalId, isUpdate);

        List<StoredPropertyDeviceType> deviceTypeStoredProperties = deviceTypes.Select(kvp =>
            new StoredPropertyDeviceType
            {
                DeviceTypeId = kvp.Key
            }).ToList();

        return (newStoredProperty, deviceTypeStoredProperties);
    }

    /// <summary>
    /// An existing property id takes precedence over a generated one, which is how updates keep
    /// their id. Timestamps are UTC, and the creation fields are set only when not updating.
    /// </summary>
    private StoredProperty CreateStoredPropertiesFromView(StoredPropertyView storedPropertyView,
        int userId, string? deviceTypeInternalId, bool isUpdate = false, string? existingPropertyId = null)
    {
        StoredProperty newStoredProperty = new StoredProperty()
        {
            Name = storedPropertyView.Name,
            LastModifiedBy = userId,
            LastModifiedDate = DateTimeOffset.UtcNow,
            PropertyId = existingPropertyId ??
                         StoredPropertyHelper.GeneratePropertyId(storedPropertyView.Name, deviceTypeInternalId),
        };

        if (!isUpdate)
        {
            newStoredProperty.CreatedBy = userId;
            newStoredProperty.CreationDate = DateTimeOffset.UtcNow;
        }

        return newStoredProperty;
    }

    /// <summary>
    /// Builds the profile property used on each device type. It is marked abstract, and calculated
    /// only for device-type views related through an expression; its type comes from
    /// ToResourceType.
    /// </summary>
    private ProfileProperty CreateProfilePropertyFromStoredProperty(StoredPropertyView storedPropertyView,
        string propertyId, bool isInherited)
    {
        return new ProfileProperty
        {
            HasConversion = false,
            Id = propertyId,
            IsAbstract = true,
            IsActionAbstract = true,
            IsInherited = isInherited,
            IsCalculated = storedPropertyView.IsDeviceProperty(out StoredPropertyDeviceTypeView deviceTypeView) &&
                           deviceTypeView.IsViaExpression(out _),
            LongName = storedPropertyView.Name,
            Name = storedPropertyView.Name,
            Overrides = new List<string>(),
            SemanticType = DataPointSemanticType.None,
            Type = ToResourceType(storedPropertyView)
        };
    }

    /// <summary>
    /// Converts the view's type settings into a ResourceType that is always readable and writable.
    /// MaxStringLength falls back to 1000. StepSize is parsed from its string form with
    /// double.Parse, which follows the current culture.
    /// </summary>
    private ResourceType ToResourceType(StoredPropertyView storedPropertyView)
    {
        return new ResourceType
        {
            DisplayPrecision = storedPropertyView.DisplayPrecision?.ToString(),
            MaxStringLength = storedPropertyView.MaxStringLength ?? StoredPropertyInputMaxStringLength, 
            EnumValues = storedPropertyView.Enum?.ConvertToDataStructure(),
            PreferredMetricUnits = storedPropertyView.PreferredMetricUnits,
            PreferredImperialUnits = storedPropertyView.PreferredImperialUnits,
            RangeValues = storedPropertyView.Range?.ConvertToDataStructure(),
            Readable = true,
            Type = storedPropertyView.Type,
            UnitOfMeasure = storedPropertyView.UnitOfMeasure,
            Writable = true,
            StepSize = storedPropertyView.StepSize != null ? double.Parse(storedPropertyView.StepSize.ToString()) : null,
            DefaultValue = storedPropertyView.DefaultValue
        };
    }

    /// <summary>
    /// Builds an action with one optional input named after the property. The input points back to
    /// the property through ResourceReference and copies the property's type, units and limits. Its
    /// own default list is empty.
    /// </summary>
    private Models.Actions.Action CreateProfileActionFromStoredProperty(StoredPropertyView storedPropertyView,
        StoredPropertyDeviceTypeViaActionView deviceTypeRelation, string propertyId,
        IProfileProperty profileProperty, bool isInherited)
    {
        Models.Actions.Action action = new Models.Actions.Action
        {
            HasConversion = false,
            Hidden = false,
            Id = propertyId,
            InstanceIdRequired = false,
            IsAbstract = true,
            IsInherited = isInherited,
            IsActionAbstract = true,
            IsEvent = false,
            Name = deviceTypeRelation.ActionName,
            Severity = Severity.None,
            Overrides = new List<string>(),
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    storedPropertyView.Name, new ActionInput
                    {
                        Id = storedPropertyView.Name,
                        Values = new ListOfValues(),
                        Type = new ActionInputType
                        {
                            Type = profileProperty.Type.Type,
                            DefaultValue = new List<string>(),
                            IsList = false,
                            RangeValues = storedPropertyView.Range?.ConvertToDataStructure(),
                            EnumValues = storedPropertyView.Enum?.ConvertToDataStructure(),
                            UnitOfMeasure = profileProperty.Type.UnitOfMeasure,
                            PreferredMetricUnits = profileProperty.Type.PreferredMetricUnits,
                            PreferredImperialUnits = profileProperty.Type.PreferredImperialUnits,
                            StepSize = profileProperty.Type.StepSize % 1 == 0
                                ? (int)profileProperty.Type.StepSize
                                : profileProperty.Type.StepSize,
                            MaxStringLength = profileProperty.Type.MaxStringLength
                        },
                        Name = storedPropertyView.Name,
                        ResourceReference = propertyId,
                        Optional = true,
                        Secret = false,
                        ArgSemanticType = ArgSemanticType.Not_Set
                    }
                }
            }
        };
        return action;
    }

    /// <summary>
    /// The property and the action are both keyed by their Id, and both are built with the same
    /// property id, so each map holds at most one entry per property.
    /// </summary>
    private ProfileRepresentation CreateProfileRepresentationFromPropertiesActions(ProfileProperty profileProperty,
        Models.Actions.Action? action)
    {
        ProfileRepresentation profileRepresentation = new ProfileRepresentation
        {
            Properties = { { profileProperty.Id, profileProperty } }
        };

        if (action != null)
        {
            profileRepresentation.Actions.Add(action.Id, action);
        }

        return profileRepresentation;
    }
    
    /// <summary>
    /// Loads the property by id and enforces the update rules. A missing property throws
    /// EntityNotFound, and a limited-access one throws an unauthorized error. The device types must
    /// match the stored links exactly, and the data type must not change. A changed name or action
    /// name requires that nothing references the property. The general validation runs last, and
    /// the loaded container is returned for the update.
    /// </summary>
    private async Task<StoredPropertyContainer?> ValidateStoredPropertyViewForUpdateAsync(
        ApplicationDbContext context, int id, StoredPropertyView storedPropertyView)
    {
        var storedPropertyContainer =
            await DeviceTypesInMemoryService.GetStoredPropertyFromDbByIdAsync(context, id).ConfigureAwait(false);

        if (storedPropertyContainer?.StoredProperty == null)
        {
            Log.Error("Updating stored property failed. Invalid stored property Id {Id}", id);
            throw new EntityNotFoundException(ErrorCode.InvalidStoredPropertyId);
        }

        if (storedPropertyContainer.LimitedAccess)
        {
            var message = "Stored property is readonly and cannot be updated";
            Log.Error(message);
            throw new ErrorHandling.Exceptions.UnauthorizedAccessException(ErrorCode.StoredPropertyIdReadOnly, message);
        }

        // The property and any action are read from the first per-device-type representation only.
        ProfileRepresentation? profileRepresentation =
            storedPropertyContainer.StoredPropertyPerDeviceType.FirstOrDefault().ProfileRepresentation;
        var property = profileRepresentation.Properties[storedPropertyContainer.StoredProperty.PropertyId];
        profileRepresentation.Actions.TryGetValue(storedPropertyContainer.StoredProperty.PropertyId, out var action);

        // An action relation requires the stored representation to already hold an action with
        // this id, so a property cannot be switched to an action relation by an update.
        if (storedPropertyContainer.StoredProperty == null ||
            storedPropertyContainer.StoredPropertyPerDeviceType == null ||
            storedPropertyContainer.StoredPropertyPerDeviceType.Count == 0 || property == null ||
            (action == null &&
             storedPropertyView.DeviceTypeRelation?.IsViaAction(
                 out StoredPropertyDeviceTypeViaActionView _) == true))
        {
            Log.Error("Could not update stored property for the stored property id {Id}", id);
            throw new InvalidArgumentException(ErrorCode.InvalidStoredPropertyId, nameof(id));
        }

        var existingDeviceTypeIds = storedPropertyContainer.StoredPropertyPerDeviceType
            .Select(x => x.StoredPropertyDeviceType.DeviceTypeId).ToHashSet();

        if (storedPropertyView.IsDeviceProperty(out StoredPropertyDeviceTypeView deviceTypeRelationView))
        {
            var newDeviceTypeIds = deviceTypeRelationView.DeviceTypeIds;
            if (!newDeviceTypeIds.CollectionsEquivalent(existingDeviceTypeIds))
            {
                // Lists the ids present on only one side; for example new [1, 2] against existing
                // {2, 3} gives [1, 3].
                var diff = newDeviceTypeIds.Except(existingDeviceTypeIds)
                    .Union(existingDeviceTypeIds.Except(newDeviceTypeIds));

                Log.Error("Update stored property failed. Existing device type ids do not match with new device type ids. Difference= {ToCommaSeparated}",
                    diff.ToCommaSeparated());
                throw new InvalidArgumentException(ErrorCode.DeviceTypeIdMismatchInStoredProperty, nameof(deviceTypeRelationView.DeviceTypeIds));
            }
        }

        // The data type is fixed after creation; any change is refused.
        if (storedPropertyView.Type != property.Type.Type)
        {
            Log.Error("Could not update data type of stored property for the stored property id {Id}", id);
            throw new InvalidArgumentException(ErrorCode.StoredPropertyUpdateDataTypeNotAllowed, "type");
        }

        var nameChanged = storedPropertyView.Name != storedPropertyContainer.StoredProperty.Name;
        var actionChanged =
            deviceTypeRelationView != null &&
            deviceTypeRelationView.IsViaAction(out var actionView) && actionView.ActionName != action.Name;
        // The in-use check runs with throwing enabled, so a rename or action rename is refused
        // while anything references the property.
        if (nameChanged || actionChanged)
        {
            foreach (var (storedPropertyDeviceType, viewProfileRepresentation) in storedPropertyContainer
                         .StoredPropertyPerDeviceType)
            {
                await CheckIfPropertyIsInUseAsync(context, [id],
                    [storedPropertyContainer.StoredProperty.PropertyId], false, true,
                    1);
            }
        }
        
        ValidateStoredPropertyView(storedPropertyView);
        return storedPropertyContainer;
    }

    /// <summary>
    /// Chooses the filter builder that matches the saved search's type. It returns null for any
    /// type without a case.
    /// </summary>
    private static FilterExpressionBuilder GetExpressionBuilder(SavedSearchType searchType)
    {
        FilterExpressionBuilder? expressionBuilder = null;

        switch (searchType)
        {
            case SavedSearchType.Device:
                expressionBuilder =
                    new DeviceFilterExpressionBuilder(new DeviceDataQueryBuilder.PrimaryTables());
                break;
            case SavedSearchType.AutoGroupMapping:
                expressionBuilder = new GroupMappingFilterExpressionBuilder(
                    new GroupMappingDataQueryBuilder.PrimaryTables());
                break;
            case SavedSearchType.Rule:
                expressionBuilder =
                    new RulesFilterExpressionBuilder(new RulesDataQueryBuilder.PrimaryTables());
                break;
        }

        return expressionBuilder;
    }

    /// <summary>
    /// Turns device type ids into the names of the types found, joined by ",", for the export's
    /// device type column.
    /// </summary>
    private string GetDeviceTypeNames(int[] deviceTypeIds)
    {
        return DeviceTypesInMemoryService.FindByIds(deviceTypeIds, null)
            .Select(d => d.Name)
            .Join(",");
    }
}
