/*
 * Builds the data the web layer shows for devices: action forms, info cards, lists of excluded
 * profile properties, and full per-device views with notes and status flag history. Display
 * layouts are held in memory in a dictionary keyed by device type internal id. LoadDeviceView
 * fills that dictionary from one XML file per type, and writes a default layout from the type's
 * profile when no file exists. GetInfoCards, GetExcludedDeviceTypeProperties and the batch device
 * method read that dictionary, so a type's view must be loaded before they can give cards or
 * exclusions for it. Hide conditions that the semantic engine service evaluates are kept per type
 * in a second dictionary, which is replaced after each filtering call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DeviceGroups;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.DeviceViews.Builders;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Cards;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.Connect.SemanticEngine.Models.Hide;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using System.Reflection;
using Dratavo.Connect.SemanticEngine.DeviceViews.Models;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.Common.Definitions;
using DeviceView = Dratavo.Connect.SemanticEngine.DeviceViews.Models.DeviceView;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.Services.DeviceViews
{
    /// <summary>
    ///     Provides an interface to manage functionality related to DeviceViews
    /// </summary>
    public class DeviceViewService : IDeviceViewService
    {
        /// <summary>
        /// Logger bound to the declaring type through reflection, so every entry written here
        /// carries this class as its source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        ///     Map from devices InternalId to its DeviceView
        /// </summary>
        private readonly Dictionary<string, DeviceView> deviceViews = new Dictionary<string, DeviceView>();

        /// <summary>
        /// Cache for hide conditions that are evaluated for a device
        /// </summary>
        private Dictionary<string, Dictionary<string, IHideCondition>> conditionsCache = new Dictionary<string, Dictionary<string, IHideCondition>>();

        /// <summary>
        /// Only stores the twelve injected services. No device views are loaded here, so the views
        /// dictionary starts empty until LoadDeviceView is called for each type.
        /// </summary>
        public DeviceViewService(IDevicesDatabaseService devicesDatabaseService, IProfileAndStateParserService profileAndStateParserService, IGlobalActionService globalActionServices, IDeviceTypesInMemoryService deviceTypesInMemoryService, ISemanticEngineService semanticEngineService, IDeviceStateProcessingService deviceStateProcessingService, IDeviceStatusFlagHistoriesDatabaseService deviceStatusFlagHistoriesDatabaseService, IRulesDatabaseService rulesDatabaseService, INotesService notesService, IProtocolAdaptersService protocolAdaptersService,
         IUserRolesFilteringHelper userRolesFilteringHelper, IDeviceGroupService deviceGroupService)
        {
            DevicesDatabaseService = devicesDatabaseService;
            ProfileAndStateParserService = profileAndStateParserService;
            GlobalActionServices = globalActionServices;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            SemanticEngineService = semanticEngineService;
            DeviceStateProcessingService = deviceStateProcessingService;
            DeviceStatusFlagHistoriesDatabaseService = deviceStatusFlagHistoriesDatabaseService;
            RulesDatabaseService = rulesDatabaseService;
            NotesService = notesService;
            ProtocolAdaptersService = protocolAdaptersService;
            UserRolesFilteringHelper = userRolesFilteringHelper;
            DeviceGroupService = deviceGroupService;
        }

        private INotesService NotesService { get; }

        private IRulesDatabaseService RulesDatabaseService { get; }

        private IDeviceStatusFlagHistoriesDatabaseService DeviceStatusFlagHistoriesDatabaseService { get; }

        private IDeviceStateProcessingService DeviceStateProcessingService { get; }

        private IDevicesDatabaseService DevicesDatabaseService { get; }

        private IProfileAndStateParserService ProfileAndStateParserService { get; }

        private IGlobalActionService GlobalActionServices { get; }

        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        private ISemanticEngineService SemanticEngineService { get; }

        private IProtocolAdaptersService ProtocolAdaptersService { get; }

        private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

        private IDeviceGroupService DeviceGroupService { get; }
        /// <inheritdoc cref="IDeviceViewService.GetActionForms"/>
        public IEnumerable<ActionFormView> GetActionForms(IEnumerable<Action> actions)
        {
            // A null sequence is rejected before Count() is called. An empty sequence returns an
            // empty list.
            if (actions == null)
            {
                throw new ArgumentNullException(nameof(actions));
            }

            // Count() walks the sequence once to size the list, and the loop below walks it again.
            List<ActionFormView> forms = new List<ActionFormView>(actions.Count());

            foreach (Action action in actions)
            {
                // Ids with this prefix take their exclusion rule types, and the flag passed as the
                // third argument, from the global action service.
                if (action.Id.StartsWith("Global_"))
                {
                    IReadOnlyList<RuleType> ruleTypes = GlobalActionServices.GetExclusionRuleTypes(action.Id);

                    bool hasRegisterRule = GlobalActionServices.AllowedAsUserAction(action.Id);

                    forms.Add(ActionFormBuilder.CreateActionForm(action, ruleTypes, hasRegisterRule));
                }
                else if (action.Id == "base-module#checkin")
                {
                    // The checkin action is built with no exclusion rule types and the flag set to
                    // true.
                    forms.Add(ActionFormBuilder.CreateActionForm(action, new List<RuleType>(), true));
                }
                else
                {
                    // Every other action is excluded only for Enrollment rules and is built with
                    // the flag set to true.
                    forms.Add(ActionFormBuilder.CreateActionForm(action,
                        new List<RuleType> { RuleType.Enrollment }, true));
                }
            }

            return forms;
        }
        /// <inheritdoc cref="IDeviceViewService.GetExcludedDeviceTypeProperties"/>
        public Dictionary<int, IEnumerable<string>> GetExcludedDeviceTypeProperties(ApplicationDbContext context, IEnumerable<int> deviceTypeIds)
        {
            // A null id sequence raises the application's InvalidArgumentException, not
            // ArgumentNullException as GetActionForms does.
            if (deviceTypeIds == null)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidArgument, nameof(deviceTypeIds));
            }

            // Distinct is needed because Dictionary.Add throws on a repeated key. For example, ids
            // [3, 3, 5] give exactly two entries, keyed 3 and 5.
            var uniqueIds = deviceTypeIds.Distinct();

            Dictionary<int, IEnumerable<string>> result = new Dictionary<int, IEnumerable<string>>();

            foreach (int typeId in uniqueIds)
            {
                // ToList materializes each type's list. An unknown type id throws
                // EntityNotFoundException from the private overload, which aborts the whole call
                // with no partial result.
                var excludedProperties = GetExcludedDeviceTypeProperties(context, typeId).ToList();
                result.Add(typeId, excludedProperties);
            }

            // An empty id sequence gives an empty dictionary.
            return result;
        }
        /// <inheritdoc cref="IDeviceViewService.GetInfoCards"/>
        public IEnumerable<InfoCardView> GetInfoCards(ApplicationDbContext context, int deviceId, bool evaluateHideCondition)
        {
            // Not all device will have a state sent to the Management Server 
            // Device could have Info Card information based on properties created through rule actions 
            // Must retrieve states, if they exist
            IDevice device = DevicesDatabaseService.FindActiveDeviceById(context, deviceId);

            // An unknown or inactive device id ends the call with EntityNotFoundException.
            if (device == null)
            {
                throw new EntityNotFoundException(ErrorCode.EntityNotFound, deviceId, $"Invalid device id '{deviceId}'");
            }

            // No property filter is passed here, whereas the batch method passes
            // IsStatePropertyIncluded.
            var state = this.ProfileAndStateParserService.GetStateLite(device.Id, null);

            if (state == null)
            {
                // With no state there are no cards, so an empty list is returned before the device
                // type or its view is needed.
                return new List<InfoCardView>();
            }

            // The device view tells us how to display the information.
            // This is dependent on the device type but that type may not be supported by the profile
            // Start by obtaining the device type
            DeviceType deviceType = this.DeviceTypesInMemoryService.FindById(device.DeviceTypeId, null);

            // Next the device view
            if (!this.deviceViews.TryGetValue(deviceType.InternalId, out DeviceView deviceView))
            {
                Log.Error(
                    $"Failed to read device view for device type internal id '{deviceType.InternalId}'." +
                    "DeviceView file corresponds to InternalId was removed or DeviceId in ProtocolDefinition file was changed since Device was registered");
                // A missing view is an error here. The batch method below only logs the same case
                // and returns no cards for that device.
                throw new FailedOperationException(ErrorCode.DeviceInfoCardForDeviceTypeRetrievalFailed);
            }
             // Now filter out hidden properties if required
            if (evaluateHideCondition)
            {
                // Retrieve protocol definition removed the protocol id from the state because it is available at the device view level
                // Without the protocol id we cannot evaluate device protocol hide condition
                var protocolDefinition = this.ProtocolAdaptersService.GetProtocolById(device.ProtocolId);
                // We use the dictionary internal to include the properties collection
                state.Properties = this.SemanticEngineService.FilteroutHiddenProperties(deviceType.InternalId, state.Properties, this.conditionsCache, protocolDefinition?.InternalId, out Dictionary<string, IHideCondition> cache);
                // Update cache
                if (cache != null)
                {
                    // The returned cache replaces the type's entry, so later calls for the same
                    // type reuse the evaluated conditions. A null cache leaves the existing entry
                    // as it is.
                    this.conditionsCache[deviceType.InternalId] = cache;
                }
            }

            // Cards follow the layout of the view's device panel and are filled from the state
            // properties, which have already been filtered when evaluateHideCondition is set.
            return InfoCardBuilder.CreateInfoCards(deviceView.DevicePanel, state.Properties, this.DeviceTypesInMemoryService);
        }
        /// <inheritdoc cref="IDeviceViewService.LoadDeviceView"/>
        public void LoadDeviceView(DeviceType type)
        {
            // The file name is the type's internal id, a dot, then the configured extension, in
            // the configured base directory. For an internal id T and extension E the path is the
            // base directory followed by "T.E".
            string path = MSParameterInfo.DeviceViewsBaseDir + type.InternalId + '.' +
                          MSParameterInfo.DeviceViewsFileExtension;

            DeviceView view;

            // When no file exists, a default view is generated from the profile and written to
            // this path, so the next load reads it from disk.
            if (!File.Exists(path))
            {
                if (!TryCreateFirstTimeDeviceView(type, path, out view))
                {
                    // On failure the method returns before the assignment at the end, so any view
                    // already stored for this type stays in use.
                    Log.Error("Failed to create first time device view for device type internal id '{TypeInternalId}'.", type.InternalId);
                    return;
                }
            }
            else
            {
                // The serializer type must match the one used to write first-time views, so
                // generated files read back into the same shape.
                XmlSerializer ser = new XmlSerializer(typeof(DeviceView));

                // Deserialize the file
                try
                {
                    // FileMode.Open requires the file to exist, which the File.Exists check above
                    // has just seen.
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                    {
                        view = (DeviceView)ser.Deserialize(fs);
                    }
                }
                catch (Exception e)
                {
                    // A file that cannot be read or parsed is logged. The early return leaves the
                    // dictionary unchanged for this type.
                    Log.Error(e, "Failed to load device view from '{Path}'.", path);
                    return;
                }
            }
            // This replaces a view for an existing device type or adds a new one if the device is new
            deviceViews[type.InternalId] = view;
        }
        /// <inheritdoc cref="IDeviceViewService.GetDevicesInfoWithNotesAndStatusFlagHistory"/>
        public async Task<IEnumerable<DeviceWithNotesAndStatusFlagHistoryView>> GetDevicesInfoWithNotesAndStatusFlagHistory(ApplicationDbContext context, IReadOnlyList<int> deviceIds, bool evaluateHideCondition, ICollection<DeviceInDeviceGroup> deviceInDeviceGroups, string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            // Results are added in the same order as deviceIds. An exception for any id discards
            // every result already built.
            var result = new List<DeviceWithNotesAndStatusFlagHistoryView>();
            // Permissions for all ids are fetched in one call before the loop, and each iteration
            // then looks up its own device in that dictionary.
            var devicePermDictionary = await UserRolesFilteringHelper.GetDevicePermissions(context, deviceIds);

            foreach (var deviceId in deviceIds)
            {
                DeviceWithNotesAndStatusFlagHistoryView deviceWithNotesAndStatusFlagHistoryView = new DeviceWithNotesAndStatusFlagHistoryView();
                IEnumerable<InfoCardView> infoCardView = null;

                deviceWithNotesAndStatusFlagHistoryView.DeviceId = deviceId;
                var device = this.DevicesDatabaseService.FindActiveDeviceById(context, deviceId);

                // Unlike a missing view, an inactive id is fatal for the whole batch.
                if (device == null)
                {
                    Log.Error("Device {DeviceId} is not active", deviceId);
                    throw new EntityNotFoundException(ErrorCode.EntityNotFound, deviceId, $"Invalid device id '{deviceId}'");
                }

                List<PropertyLiteView> stateProperties = null;
                // Keeps only this device's group memberships. Their group ids are used below to
                // resolve group paths.
                var deviceInDeviceGroupsPerDevice = deviceInDeviceGroups.Where(x => x.Device.Id == device.Id).ToList();
                var deviceType = this.DeviceTypesInMemoryService.FindById(device.DeviceTypeId);
                var deviceProtocol = this.ProtocolAdaptersService.GetProtocolById(device.ProtocolId);
                // IsStatePropertyIncluded drops a synthetic property only when it is in the
                // ignored set and in neither linked set.
                var state = this.ProfileAndStateParserService.GetStateLite(deviceId, IsStatePropertyIncluded);

                if (state != null)
                {
                    if (evaluateHideCondition)
                    {
                        // Filtering happens before both the cards and the property list are built,
                        // so hidden properties are left out of both.
                        state.Properties = this.SemanticEngineService.FilteroutHiddenProperties(deviceType.InternalId, state.Properties, this.conditionsCache, deviceProtocol?.InternalId, out Dictionary<string, IHideCondition> cache);
                        // Update cache
                        if (cache != null)
                        {
                            this.conditionsCache[deviceType.InternalId] = cache;
                        }
                    }

                    // A missing view only logs here. infoCardView stays null and becomes an empty
                    // list below, while the property list is still built.
                    if (!this.deviceViews.TryGetValue(deviceType.InternalId, out DeviceView deviceView))
                    {
                        Log.Error(
                        $"Failed to read device view for device type internal id '{deviceType.InternalId}'." +
                        "DeviceView file corresponds to InternalId was removed or DeviceId in ProtocolDefinition file was changed since Device was registered");
                    }
                    else
                    {
                        infoCardView = InfoCardBuilder.CreateInfoCards(deviceView.DevicePanel, state.Properties, this.DeviceTypesInMemoryService);
                    }
                    // stateProperties stays null when the device has no state, and is passed to
                    // the view builder that way.
                    stateProperties = this.DeviceStateProcessingService.GetPropertyLiteViewsFromState(state).ToList();
                }

                // Guarantees a non-null card collection whether the state or the view was missing.
                deviceWithNotesAndStatusFlagHistoryView.InfoCardViews = infoCardView ?? new List<InfoCardView>();

                var adapter = this.ProtocolAdaptersService.GetProtocolAdapterById(device.ProtocolAdapterId);
                var instance = this.ProtocolAdaptersService.GetProtocolInstanceById(device.ProtocolInstanceId);
                // Looks up the device's permissions for normal device actions from the dictionary
                // fetched before the loop.
                var deviceViewPermissions = PermissionTypesHelper.GetDeviceFunctionalPermissions(devicePermDictionary, device.Id, PermissionTypes.DeviceActionNormal, out bool isDeviceViewEmpty);
                // Looks up the certificate generate, deploy or renew permissions. This call
                // rewrites isDeviceViewEmpty, so the check below uses the value it sets.
                var deviceActionsPermissions = PermissionTypesHelper.GetDeviceFunctionalPermissions(devicePermDictionary, device.Id, PermissionTypes.DeviceActionCertificateGenerateDeployOrRenew, out isDeviceViewEmpty);

                if (isDeviceViewEmpty)
                {
                    // A device the caller has no access to ends the whole batch with a Forbidden
                    // error.
                    throw new UnauthorizedAccessException(ErrorCode.Forbidden, $"Device {deviceId} is not accessible");
                }

                // Get group paths
                var groupIds = deviceInDeviceGroupsPerDevice.Select(x => x.DeviceGroupId).ToList();
                // Full paths for this device's groups. Only the values of the returned dictionary
                // are passed to the view builder.
                var groupPaths = DeviceGroupService.GetDeviceGroupFullPaths(groupIds);

                // Get supported protocol names
                var supportedProtocolNames =  this.ProtocolAdaptersService.GetSupportedProtocolNamesForDevice(deviceType, deviceProtocol);

                // Brings together the device, its type, adapter, instance, protocol, state
                // properties, group data and both permission sets into the web device view.
                var result2 = WebEntities.DeviceView.BuildDeviceViewLazyLoadingVulnerable(device, deviceType, adapter, instance, deviceProtocol, stateProperties, deviceInDeviceGroupsPerDevice, deviceViewPermissions, deviceActionsPermissions, groupPaths.Values.ToList(), supportedProtocolNames);

                deviceWithNotesAndStatusFlagHistoryView.DeviceView = result2;

                // GetDeviceStatusFlagHistory
                List<DeviceStatusFlagHistoryView> statusFlagHistoryViews = new List<DeviceStatusFlagHistoryView>();
                // ToList is needed because the histories are enumerated twice: once to collect
                // rule ids and once to build views.
                var statusFlagHistories = DeviceStatusFlagHistoriesDatabaseService.FindByDeviceId(context, deviceId).ToList();
                // Histories without a rule id are skipped here, so only real ids go to the rule
                // lookup.
                var ruleIdList = statusFlagHistories.Select(h => h.RuleId).Where(h => h.HasValue).Select(v => v.Value).ToList();

                // Get all rule names for rule ids from device status flag history entities
                var ruleList = await RulesDatabaseService.FindLightByIdsAsync(context, ruleIdList);

                // The rule name is null when a history has no rule id or its rule was not among
                // those found. One view is still added for every history.
                statusFlagHistories.ForEach(p => { string ruleName = ruleList.FirstOrDefault(r => r.Id == p.RuleId)?.Name; statusFlagHistoryViews.Add(new DeviceStatusFlagHistoryView(p, ruleName)); });
                deviceWithNotesAndStatusFlagHistoryView.DeviceStatusFlagHistoryViews = statusFlagHistoryViews;

                // GetDeviceNoteViews:
                var deviceNotePagination = NotesService.GetDeviceNotes(context, deviceId, query, sortProperty, sortAsc, skip, take);
                // The same query, sort and skip/take window is applied to each device's notes on
                // its own.
                deviceWithNotesAndStatusFlagHistoryView.DeviceNoteViews = deviceNotePagination.Items;
                // The total count lets the caller page through this device's notes beyond the
                // returned items.
                deviceWithNotesAndStatusFlagHistoryView.NotesTotalCount = deviceNotePagination.TotalCount;

                result.Add(deviceWithNotesAndStatusFlagHistoryView);
            }

            // Holds one entry per requested id, in input order.
            return result;
        }

        /// <summary>
        /// Builds a default view from the device type's profile and writes it to path. It returns
        /// false on a null type, a missing profile or a write error.
        /// </summary>
        private bool TryCreateFirstTimeDeviceView(DeviceType type, string path, out DeviceView view)
        {
            // view is null on the early failure paths. After a write error it stays set, but the
            // false return makes LoadDeviceView skip it.
            view = null;
            if (type == null)
            {
                Log.Error("Null device type. Cannot create device view.");
                return false;
            }

            // The profile's property keys become the contents of the generated cards.
            var profile = ProfileAndStateParserService.GetProfile(type);

            if (profile == null)
            {
                Log.Error("Failed to find device profile for type {TypeInternalId}, unable to create device view", type.InternalId);
                return false;
            }

            // One card per property prefix. The title is the text before the first '.', then
            // before the first '#'. For example, "battery#level.value" splits to "battery#level"
            // and then to "battery". Keys that TryGetGroupListId reports as group lists are left
            // out. Conditional exclusions start as an empty list.
            view = new DeviceView
            {
                DevicePanel = new DevicePanel
                {
                    Cards = profile.Properties.Keys
                        .Where(x => !TryGetGroupListId(x, out _)) // Ignore properties within a group list
                        .GroupBy(x => x.Split('.').First().Split(new[] { "#" }, StringSplitOptions.None).First(), x => x)
                        .Select(g => new Card { Title = g.Key, Properties = g.Select(x => new ViewProperty { Id = x }).ToList() }).ToList()
                },
                ConditionalsExclusions = new ConditionalsExclusions { Properties = new List<ViewProperty>() }
            };

            // Uses the same serializer type as LoadDeviceView, so the file written here reads back
            // there.
            XmlSerializer ser = new XmlSerializer(typeof(DeviceView));

            // Serialize the view to the file
            try
            {
                // FileMode.Create overwrites any file already at the path.
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    ser.Serialize(fs, view);
                }
            }
            catch (Exception e)
            {
                // A write failure is logged and reported as false, so LoadDeviceView does not
                // store the view.
                Log.Error(e, "Failed to create first time device view at '{Path}'.", path);
                return false;
            }

            // The file now exists, so later loads take the deserialization branch.
            return true;
        }
        /// <summary>
        /// Gets the profile properties that are excluded from the device view of a device type.
        /// </summary>
        /// <param name="context">DbContext instance</param>
        /// <param name="deviceTypeId">Unique identifier of the device type</param>
        /// <returns>The excluded profile property ids.</returns>
        private IEnumerable<string> GetExcludedDeviceTypeProperties(ApplicationDbContext context, int deviceTypeId)
        {
            // Looks up the type in the in-memory service. An unknown id throws below.
            DeviceType type = this.DeviceTypesInMemoryService.FindById(deviceTypeId);

            if (type == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, deviceTypeId,
                    $"Invalid device type id '{deviceTypeId}'");
            }

            // Get the profile
            var profile = this.ProfileAndStateParserService.GetProfile(type);

            // Check the view has an entry, if not we will have to do without it
            List<string> filteredPropertyIds = new List<string>();

            // A non-abstract type with no loaded view logs an error and returns an empty list. An
            // abstract type without a view still goes on to the else branch with view null.
            if (!this.deviceViews.TryGetValue(type.InternalId, out DeviceView view) && !type.IsAbstract)
            {
                Log.Error("Failed to find device view for device type with internal id '{TypeInternalId}'.", type.InternalId);
            }
            else
            {
                // We add to the excluded list any property whose id contains a   [
                HashSet<string> excludedProperties = new HashSet<string>(profile.Properties.Keys.Where(x => x.Contains("[")));
                // Plus all text properties, integers array, doubles array and the ones related to notifications
                excludedProperties.UnionWith(profile.Properties.Values.Where(x => x.Type != null && (x.Type.Type == PropertyType.TextArray || x.Type.Type == PropertyType.Text ||
                    x.Type.Type == PropertyType.IntegerArray || x.Type.Type == PropertyType.DoubleArray ||
                    x.Type.Type == PropertyType.IntegerNotifCollection)).Select(x => x.Id));

                // The null-conditional chain covers abstract types that reach here without a view,
                // and views whose exclusions are absent.
                if (view?.ConditionalsExclusions?.Properties != null)
                {
                    // Allow for devices to exclude other properties ...
                    excludedProperties.UnionWith(view.ConditionalsExclusions.Properties.Select(x => x.Id));
                }

                // Excluded property add to the collection
                filteredPropertyIds.AddRange(excludedProperties);
            }

            // Empty only when a non-abstract type has no loaded view. Otherwise it holds the
            // bracketed ids, the listed property types and the view's own exclusions.
            return filteredPropertyIds;
        }
        /// <summary>
        /// Determines if the property is in fact a list of object groups
        /// </summary>
        /// <param name="id">Property unique identifier as defined in the profile</param>
        /// <param name="groupListId">Non null base for the object group list?</param>
        /// <returns>True if a group list, false otherwise</returns>
        private bool TryGetGroupListId(string id, out string groupListId)
        {
            // Searches backwards for '[' starting three characters before the end. For example, in
            // "a[0]" (length 4) the search starts at index 1, finds '[' there, and the group list
            // id is the first 3 characters, "a[0".
            int index = id.LastIndexOf("[", id.Length - 3, StringComparison.Ordinal);

            if (index > -1)
            {
                // The result keeps the bracket and the one character after it.
                groupListId = id.Substring(0, index + 2);
                return true;
            }

            // The out value is null whenever the method returns false.
            groupListId = null;
            return false;
        }

        /// <summary>
        /// Determines if a state property is kept; ignored synthetic properties are dropped unless they are linked agent or printer properties
        /// </summary>
        /// <param name="propKey">Property key of the state</param>
        /// <returns>True if the property is kept, false otherwise</returns>
        internal static bool IsStatePropertyIncluded(string propKey)
        {
            // Membership in the linked agent set keeps a synthetic property.
            bool isLinkedAgentProperty = PropertyHelper.LinkedAgentProperties.Contains(propKey);
            // Membership in the linked printer set keeps a synthetic property.
            bool isLinkedPrinterProperty = PropertyHelper.LinkedPrinterProperties.Contains(propKey);
            // Only ids in the ignored set can be dropped, and only when they are synthetic.
            bool isIgnoredSyntheticProperty = PropertyHelper.IgnoredSyntheticPropertyIds.Contains(propKey);

            // Any key that does not start with "synthetic#" is kept. A synthetic key returns false
            // only when it is in the ignored set and in neither linked set. For example, a
            // synthetic key found only in the ignored set is dropped, and one found in no set is
            // kept.
            return !propKey.StartsWith("synthetic#") || isLinkedAgentProperty || isLinkedPrinterProperty || !isIgnoredSyntheticProperty;
        }
    }
}
