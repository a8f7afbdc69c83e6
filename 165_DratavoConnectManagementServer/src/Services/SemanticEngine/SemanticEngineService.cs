/*
 * Bridges the management server and the semantic engine. It loads converters, interpreters and
 * semantic models, copies the engine's semantic entities into the device-type tables, and converts
 * inherited properties and actions into entity-specific ones. It also filters actions and
 * properties by hide conditions, maps enum labels to values, and compares firmware versions. Most
 * methods delegate to the injected ISemanticEngine and translate between its assignments and the
 * profile Action and ProfileRepresentation types. LoadDeviceProfilesIntoDatabaseAsync writes
 * whatever entities that engine holds at the time it runs, so the models must be loaded first to
 * decide what gets stored.
 */
using static Dratavo.Connect.Common.Constants;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DeviceFirmware;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine;
using Dratavo.Connect.SemanticEngine.Assignments;
using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Conversions.Interpreters;
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Converters;
using Dratavo.Connect.SemanticEngine.Models.Hide;
using Dratavo.Connect.SemanticEngine.Models.Operations;
using Dratavo.Connect.SemanticEngine.Parser;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using ActionInput = Dratavo.Connect.ProtocolDefinitions.Models.Actions.ActionInput;
using Enum = System.Enum;
using Dratavo.Connect.ProtocolDefinitions.Loader.Profiles;

namespace Dratavo.Connect.ManagementServer.Services.SemanticEngine;

public class SemanticEngineService : ISemanticEngineService
{
    /// <summary>
    /// One logger for the whole class, tagged with the declaring type so entries can be filtered by
    /// source.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Every collaborator is injected except the profile representation factory, which is created
    /// here and used only when writing device types to the database.
    /// </summary>
    public SemanticEngineService(
        IMsDbContextFactory factory,
        IDeviceTypesDatabaseService deviceTypesDatabaseService,
        ISemanticEngine semanticEngine,
        IUserRolesFilteringHelper userRolesFilteringHelper)
    {
        DbContextFactory = factory;
        ProfileRepresentationFactory = new ProfileRepresentationFactory();
        DeviceTypesDatabaseService = deviceTypesDatabaseService;
        SemanticEngine = semanticEngine;
        UserRolesFilteringHelper = userRolesFilteringHelper;
    }

    private ISemanticEngine SemanticEngine { get; }
    private IMsDbContextFactory DbContextFactory { get; }
    private IDeviceTypesDatabaseService DeviceTypesDatabaseService { get; }
    private IProfileRepresentationFactory ProfileRepresentationFactory { get; }
    private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

    /// <summary>
    /// The result is materialized with ToList, so enumerating it later does not query the engine
    /// again.
    /// </summary>
    public IEnumerable<string> GetDerivedEntityIds(string semanticEntityId)
    {
        return SemanticEngine.GetAllDerivedEntities(semanticEntityId).Select(c => c.Id).ToList();
    }

    public IEnumerable<string> GetParentEntityIds(string semanticEntityId)
    {
        return SemanticEngine.GetAllAncestorEntities(semanticEntityId).Select(c => c.Id).ToList();
    }

    /// <summary>
    /// Returns property/value pairs for an entity after an update. Updated keys are split into
    /// changed keys (new, or with a value that differs from the current one) and unchanged keys.
    /// Changed keys are run through the engine's conversions. Unchanged keys pass through their
    /// current values, and NoConversion targets are recomputed from their inputs. For example,
    /// updated {a:1,b:2} and current {a:1,c:3} give changed [b] and unchanged [a].
    /// </summary>
    public List<Tuple<string, string>> GetUpdatedInheritedProperties(
        string semanticEntityId, Dictionary<string, string>? updatedProperties, Dictionary<string, string>? currentProperties, ProfileRepresentation profile)
    {
        // The profile is checked before the entity id, so when both are missing the exception
        // names the profile.
        if (profile?.Properties == null)
        {
            Log.Error("Input profile or its properties is null.");
            throw new ArgumentNullException(nameof(profile));
        }
        if (string.IsNullOrWhiteSpace(semanticEntityId))
        {
            Log.Error("semantic entity Id is null.");
            throw new ArgumentNullException(nameof(semanticEntityId));
        }

        var res = new List<Tuple<string, string>>();

        // With no current properties, every updated key counts as changed. A key also counts when
        // it is absent from current or its value differs by ordinal string equality.
        var addInheritedProperties = currentProperties == null ? updatedProperties?.Select(c => c.Key).ToList() :
                                    updatedProperties?.Where(c => !currentProperties.ContainsKey(c.Key) || !c.Value.Equals(currentProperties[c.Key])).Select(c => c.Key).ToList();

        // The unchanged keys are the updated keys minus the changed ones. When currentProperties
        // is null this list is empty, so the branch below runs only with non-null current
        // properties.
        var changeInheritedProperties = updatedProperties?.Select(x => x.Key).Except(addInheritedProperties!).ToList();

        if (addInheritedProperties is { Count: > 0 })
        {
            // Conversions see the updated values, with the current values filling any keys the
            // update lacks.
            Dictionary<string, string> propertyValues = GetCombinedPropertyAssignments(updatedProperties!, currentProperties!);

            res.AddRange(ExecutePropertyConversions(semanticEntityId, addInheritedProperties, propertyValues, profile));
        }

        if (changeInheritedProperties is { Count: > 0 })
        {
            // The engine maps the unchanged keys to the abstract property ids whose conversions
            // depend on them. Only these ids are carried forward below.
            var notChangedInheritedIds = SemanticEngine.GetConversionAbstractPropertyIds(semanticEntityId, changeInheritedProperties);

            //some null properties may have NoConversion, then we need to convert from the input properties
            var nullPropertiesWithConverter = notChangedInheritedIds.Where(x => !currentProperties!.Keys.Contains(x)).ToList();
            if (nullPropertiesWithConverter.Count > 0)
            {
                // Find the input properties of the property converter applied to the null properties
                var affectedAbstractPropertiesNames = SemanticEngine.GetSemanticEntity(semanticEntityId)
                    .GetPropertyConverters().Where(x => nullPropertiesWithConverter.Contains(x.ToPropertyId) && x.Converter.Converter.Name == "NoConversion")
                    .SelectMany(x => x.FromPropertyIds).Select(x => x).ToList();

                // These conversions use only the current values, not the combined set used for
                // changed keys.
                res.AddRange(ExecutePropertyConversions(semanticEntityId, affectedAbstractPropertiesNames, currentProperties!, profile));
            }

            // Carried values keep the key exactly as it appears in currentProperties. Unlike the
            // conversion results, they are not remapped through the profile.
            foreach (var assignment in currentProperties!.Where(x => notChangedInheritedIds.Contains(x.Key)))
            {
                res.Add(new Tuple<string, string>(assignment.Key, assignment.Value));
            }
        }

        // The order is: changed-key conversions, then NoConversion recomputations, then carried
        // values. No deduplication is done, so a key can appear more than once.
        return res;
    }

    /// <summary>
    /// Runs the engine's conversions for the given keys and keeps only results whose key exists in
    /// profile.Properties. Each kept result is emitted under that profile property's Id. Results
    /// with no matching profile property are logged as warnings and dropped.
    /// </summary>
    private List<Tuple<string, string>> ExecutePropertyConversions(string semanticEntityId, List<string> changedProperties,
                                                                   Dictionary<string, string> properties, ProfileRepresentation profile)
    {
        var newBindings = new List<Tuple<string, string>>();

        var walkUpResult = SemanticEngine.ExecutePropertyConversions(semanticEntityId, changedProperties, properties);

        foreach (PropertyAssignment keyValuePair in walkUpResult)
        {
            if (profile.Properties.TryGetValue(keyValuePair.Key, out var profileProperty))
            {
                newBindings.Add(new Tuple<string, string>(profileProperty.Id, keyValuePair.Value));
            }
            else
            {
                Log.Warning("Up conversion property {PropertyAssignmentKey} is not found in profile.", keyValuePair.Key);
            }
        }

        return newBindings;
    }

    /// <summary>
    /// Converters and interpreters come from a "Scripts" subfolder of their configured base
    /// directories. Models are read only from the top level of the model directory, filtered by the
    /// configured extension, and loaded after the scripts.
    /// </summary>
    public void LoadConvertersAndSemanticModels()
    {
        SemanticEngine.LoadConverters(Path.Combine(MSParameterInfo.SemanticConvertersBaseDir, "Scripts"));
        SemanticEngine.LoadInterpreters(Path.Combine(MSParameterInfo.SemanticInterpretersBaseDir, "Scripts"));
        SemanticEngine.TryLoadSemanticModelsFromDirectory(MSParameterInfo.SemanticModelBaseDir, MSParameterInfo.SemanticModelFileExtension, SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// One database context serves the whole pass. First every entity is inserted or updated. Then
    /// parent links are set, once every entity's row has been written, so a parent listed after its
    /// child already exists. Next, device types missing from the engine are removed. Finally the
    /// closure table is rebuilt.
    /// </summary>
    public async Task LoadDeviceProfilesIntoDatabaseAsync()
    {
        var context = DbContextFactory.CreateNewApplicationDbContext();

        // Load all semanticEntities into the database
        var semanticEntities = SemanticEngine.GetSemanticEntities().ToList();
        
        foreach (var semanticEntity in semanticEntities)
        {
            LoadDeviceProfileIntoDatabase(semanticEntity, context);
        }

        // Part of the load are the relationships defined by parent nodes, set this up here
        foreach (var entity in semanticEntities)
        {
            var parents = SemanticEngine.GetParentEntities(entity.Id).ToList();

            if (parents.Count > 0)
            {
                // Only the first parent the engine reports is stored; any further parents are not
                // recorded here.
                await DeviceTypesDatabaseService.SetParentAsync(context, entity.Id, parents[0].Id).ConfigureAwait(false);
            }
        }

        // Removal runs after the upserts, so it compares the database against the complete set of
        // entity ids from this load.
        RemoveDeviceTypeNotInSemanticEntity(semanticEntities.Select(x => x.Id), context);

        // Write to the materialized view table
        await DeviceTypesDatabaseService.EnsureDeviceTypeClosure(context).ConfigureAwait(false);

        context.Dispose();
    }

    public IEnumerable<ISemanticEntity> GetSemanticEntities(ISemanticEngine? semanticEngine)
    {
        // A null argument falls back to the injected engine. This lets callers read entities from
        // a separately loaded engine.
        return semanticEngine == null ? SemanticEngine.GetSemanticEntities() : semanticEngine.GetSemanticEntities();
    }

    public bool TryGetSpecificActionId(string semanticEntityId, string inheritedActionId, out string specificActionId)
    {
        return SemanticEngine.TryGetSpecificOperationId(semanticEntityId, inheritedActionId, out specificActionId);
    }

    /// <summary>
    /// Turns a profile action into an assignment using the first value of each input. The engine
    /// maps that assignment to the entity's specific operation, and the result is rebuilt into an
    /// Action. It returns false when the engine finds no operation or the rebuild fails.
    /// </summary>
    public bool TryConvertInheritedAction(
        string semanticEntityId, Action action, Action profileAction, out Action? convertedAction)
    {
        var inputAssignmentRequest = CreateOperationAssignmentFromAction(action);

        var operationAssignment = SemanticEngine.ToSpecificOperation(semanticEntityId, inputAssignmentRequest, out var operation);

        return CreateActionFromOperationAndAssignment(semanticEntityId, operation, operationAssignment, profileAction, out convertedAction);
    }

    /// <summary>
    /// Same path as TryConvertInheritedAction, except the engine also receives device property
    /// values for conversions that depend on them.
    /// </summary>
    public bool TryConvertInheritedActionBasedOnDeviceProperties(string semanticEntityId, Dictionary<string, string> inputs,
        Action action, Action profileAction, out Action? convertedAction)
    {
        var inputAssignmentRequest = CreateOperationAssignmentFromAction(action);

        var operationAssignment = SemanticEngine.ToSpecificOperationUsingDeviceProperty(semanticEntityId, inputAssignmentRequest, inputs, out var operation);

        return CreateActionFromOperationAndAssignment(semanticEntityId, operation, operationAssignment, profileAction, out convertedAction);
    }

    public bool ActionUseDevicePropertyConversion(string entityId, string semanticActionId)
    {
        // Returns false when the entity has no operation with this id, not only when that
        // operation avoids device properties.
        var operation = SemanticEngine.GetSemanticOperations(entityId).FirstOrDefault(x => x.Operation.Id == semanticActionId);

        return operation != null && operation.UsesDevicePropertyInConversion;
    }

    public List<int> GetParentTypeIds(ApplicationDbContext context, DeviceType type)
    {
        // Collects ancestor internal ids and then selects the database primary keys of the device
        // types with those internal ids. Ancestors with no device type row are silently left out.
        var parentTypeInternalIds = GetParentEntityIds(type.InternalId).Distinct().ToHashSet();
        return context.DeviceTypes
            .Where(t => parentTypeInternalIds.Contains(t.InternalId))
            .Select(x => x.Id)
            .ToList();
    }

    /// <summary>
    /// Loads scripts and models into the given engine, not the injected one. Because All stops at
    /// the first file that fails, later files are not loaded. An empty directory returns true.
    /// </summary>
    public bool LoadSemanticModelsFromXmlPath(string directoryPath, string convertersDirPath,
        string interpretersDirPath, string searchPattern, SearchOption searchOption, ISemanticEngine semanticEngine)
    {
        semanticEngine.LoadConverters(Path.Combine(convertersDirPath, "Scripts"));
        semanticEngine.LoadInterpreters(Path.Combine(interpretersDirPath, "Scripts"));

        // Logs the failing file before reporting failure, so the file that stopped the load is
        // named in the log.
        bool AllGood(string f)
        {
            if (semanticEngine.TryGetSemanticObjectFromXmlPath(f)) return true;
            Log.Error("Invalid semantic model files provided in DTD zip upload ::{File}", f);
            return false;
        }

        return Directory.GetFiles(directoryPath, searchPattern, searchOption)
            .All(AllGood);
    }

    public bool CanActionBeRunForDevice(Action action, Dictionary<string, string>? stateProperties, string deviceTypeInternalId, string protocolDefinitionId)
    {
        // The device type's internal id doubles as the semantic entity id. An unknown id makes
        // GetOperationHideConditions throw EntityNotFoundException.
        var semanticEntityId = deviceTypeInternalId;
        var conditions = GetOperationHideConditions(semanticEntityId);
        if (conditions != null && conditions.Count == 0)
        {
            return true;
        }

        // A missing state dictionary is replaced by an empty one, so conditions are evaluated as
        // if no state properties were present.
        return !EvaluateConditionToRemove(conditions, stateProperties ?? new Dictionary<string, string>(0), actionOrPropertyOrArgId: action.Id, semanticEntityId, protocolDefinitionId);
    }

    /// <summary>
    /// Works in two stages. The first pass drops actions whose own hide condition applies. It also
    /// hands a shared set to HideEvaluator.ShouldHide for parent operation ids. The second pass
    /// then removes actions whose ids ended up in that set.
    /// </summary>
    public IEnumerable<Action> FilteroutHiddenActions(
        string semanticEntityId, Dictionary<string, string> stateProperties,
        IEnumerable<Action> profileActions, string protocolDefinitionId)
    {
        var conditions = GetOperationHideConditions(semanticEntityId);

        if (conditions.Count == 0)
        {
            return profileActions;
        }

        Log.Information("Found hide conditions in the actions for the semantic entity: {SemanticEntityId}", semanticEntityId);
        var parentOperationsToFilter = new HashSet<string>();

        // ToList forces every condition to be evaluated before the set of parent operations is
        // read below. Without it, the set would be read before it was filled.
        var result = profileActions.Where(a => !EvaluateConditionToRemove(conditions, stateProperties, actionOrPropertyOrArgId: a.Id, semanticEntityId, protocolDefinitionId, parentOperationsToFilter)).ToList();

        return result.Where(a => !parentOperationsToFilter.Contains(a.Id));
    }

    /// <summary>
    /// Looks up the entity's property hide conditions in the caller's cache. On a miss it computes
    /// them, uses them, and returns them through newConditions. It does not add them to the cache.
    /// newConditions stays null on a cache hit. An unknown entity throws EntityNotFoundException.
    /// </summary>
    public Dictionary<string, string> FilteroutHiddenProperties(string semanticEntityId,
        Dictionary<string, string> stateProperties, Dictionary<string, Dictionary<string, IHideCondition>> conditionsCache, string protocolDefinitionId, out Dictionary<string, IHideCondition>? newConditions)
    {
        newConditions = null;
        if (!conditionsCache.TryGetValue(semanticEntityId, out var conditions))
        {
            newConditions = GetPropertyHideConditions(semanticEntityId);
            conditions = newConditions;
            Log.Information("Found hide conditions in the actions for the semantic entity: {SemanticEntityId}", semanticEntityId);
        }

        if (conditions.Count == 0)
        {
            return stateProperties;
        }

        // Each property is judged against the full, unfiltered state dictionary, so removing one
        // property does not affect conditions that read another.
        return stateProperties
            .Where(p => !EvaluateConditionToRemove(conditions: conditions, stateProperties: stateProperties, actionOrPropertyOrArgId: p.Key, semanticEntityId: semanticEntityId, protocolDefinitionId)).ToDictionary(p => p.Key, p => p.Value);
    }

    /// <summary>
    /// Maps an enum label to its value by position. For example, labels [Off, On] with values [0,
    /// 1] turn "On" into index 1 and return "1". It returns null for an unknown property, a
    /// non-simple or non-enum type, empty labels, missing values, or a label that is not found.
    /// </summary>
    public string? GetEnumValueFromLabelInSemanticProperty(string propertyId, string? labelValue)
    {
        var propertyDataType = SemanticEngine.GetProperty(propertyId)?.DataType;
        if (propertyDataType is not ISimpleDataType simpleType)
        {
            return null;
        }
        if (simpleType.SimpleTypeConstraint is not ISimpleTypeEnumConstraint enumConstraint)
        {
            return null;
        }
        var availableLabels = enumConstraint.AvailableLabels?.ToList();
        if (availableLabels == null || availableLabels.Count == 0)
        {
            return null;
        }
        var availableValues = enumConstraint.AvailableValues?.ToList();
        if (availableValues == null)
        {
            return null;
        }

        var labelIndex = availableLabels.IndexOf(labelValue!);
        if (labelIndex == -1)
        {
            return null;
        }
        return availableValues.ElementAt(labelIndex);
    }

    /// <summary>
    /// Returns null when the engine has no operation with this id.
    /// </summary>
    public IReadOnlyDictionary<string, IOperationInput>? GetInputDictionaryForSemanticOperation(string actionId)
    {
        return SemanticEngine.GetOperation(actionId)?.InputsDict;
    }

    /// <summary>
    /// Same label-to-value mapping as for semantic properties, applied to one input of an
    /// operation. An input id missing from the dictionary returns null.
    /// </summary>
    public string? GetEnumValueFromLabelInSemanticOperation(IReadOnlyDictionary<string, IOperationInput> operationInputDictionary, string actionInputId, string? labelValue)
    {
        operationInputDictionary.TryGetValue(actionInputId, out var actionInput);
        if (actionInput?.DataType is not ISimpleDataType simpleType)
        {
            return null;
        }
        if (simpleType.SimpleTypeConstraint is not ISimpleTypeEnumConstraint enumConstraint)
        {
            return null;
        }
        var availableLabels = enumConstraint.AvailableLabels?.ToList();
        if (availableLabels == null || availableLabels.Count == 0)
        {
            return null;
        }
        var availableValues = enumConstraint.AvailableValues?.ToList();
        if (availableValues == null)
        {
            return null;
        }

        var labelIndex = availableLabels.IndexOf(labelValue!);
        if (labelIndex == -1)
        {
            return null;
        }
        return availableValues.ElementAt(labelIndex);
    }

    /// <summary>
    /// Three outcomes: null when the operation is unknown (logged as an error). True when
    /// protocolId appears in the operation's UseOperationId list, ignoring case. False otherwise,
    /// including when the list or the ConnectionDependantExecution is absent.
    /// </summary>
    public bool? UsesOperationId(string actionId, string protocolId)
    {
        var operation = SemanticEngine.GetOperation(actionId);
        if (operation == null)
        {
            Log.Error("Operation with ID {ActionId} not found", actionId);
            return null;
        }
        var connectionDependantExecution = operation.ConnectionDependantExecution;
        if (connectionDependantExecution?.UseOperationId != null)
        {
            return connectionDependantExecution.UseOperationId.Any(x => string.Equals(x, protocolId, StringComparison.OrdinalIgnoreCase));
        }
        return false; // Default to false if no specific operations are defined
    }

    public IEnumerable<ISemanticEntityOperation> GetSemanticOperationsFromDeviceTypeId(string id)
    {
        return SemanticEngine.GetSemanticOperations(id);
    }
    public ISemanticEntity? GetSemanticEntity(string id)
    {
        return SemanticEngine.GetSemanticEntity(id);
    }

    public IDictionary<string, DataPointSemanticType>? GetPropertySemanticTypeDictionary(string entityId)
    {
        // Returns null when the engine cannot supply semantic-typed properties for the entity.
        // Otherwise it returns a map from property id to semantic type.
        return SemanticEngine.TryGetSemanticTypeProperties(entityId, out var semanticProperties)
            ? semanticProperties.ToDictionary(x => x.Id, x => x.SemanticType)
            : null;
    }

    /// <summary>
    /// Returns true when the item should be removed. Items with no hide condition are always kept.
    /// The operation is looked up only when the condition has its protocol flag set and the given
    /// protocol is in the condition's protocol list; otherwise null is passed. The final decision
    /// is left to HideEvaluator.ShouldHide.
    /// </summary>
    private bool EvaluateConditionToRemove(IDictionary<string, IHideCondition> conditions, Dictionary<string, string> stateProperties, string actionOrPropertyOrArgId, string semanticEntityId, string protocolDefinitionId,
        HashSet<string>? parentOperationsToFilter = null)
    {
        if (!conditions.TryGetValue(actionOrPropertyOrArgId, out var condition))
        {
            return false;
        }

        ISemanticOperation? semanticOperation = null;
        if (
            condition.HideProtocolFlag && !string.IsNullOrEmpty(protocolDefinitionId) &&
            condition.HideProtocolConditions.Contains(protocolDefinitionId))
        {
            semanticOperation = SemanticEngine.GetOperation(actionOrPropertyOrArgId);
        }
        return HideEvaluator.ShouldHide(condition,
                stateProperties, semanticEntityId, protocolDefinitionId, parentOperationsToFilter, semanticOperation);

    }

    /// <summary>
    /// Keys the hide conditions by operation id. It throws EntityNotFoundException with
    /// NotFoundDeviceType when the engine does not know the entity.
    /// </summary>
    public IDictionary<string, IHideCondition> GetOperationHideConditions(string entityId)
    {
        if (!SemanticEngine.TryGetHideOperations(entityId, out var operations))
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, $"Can not found semantic entity for '{entityId}'.");
        }

        return operations.ToDictionary(o => o.Id, o => o.HideCondition);
    }

    public FirmwareMetadata InterpretFirmware(string fileName, byte[] fileBytes)
    {
        return SemanticEngine.InterpretFirmware(fileName, fileBytes);
    }

    public bool ValidateFirmwareVersion(string version, string interpreterName)
    {
        return SemanticEngine.ValidateFirmwareVersion(version, interpreterName);
    }

    /// <summary>
    /// A lazy iterator: comparisons run only when the result is enumerated, and again on each
    /// enumeration. It yields the id of each firmware for which comparing the device version with
    /// the file version gives a negative result. A comparison that throws is logged and that
    /// firmware is skipped rather than ending the sequence.
    /// </summary>
    public IEnumerable<int> GetFirmwaresNewerThanVersion(string deviceStateFwVersion,
        IFirmwareInterpreter interpreter, IEnumerable<CachedFirmwareMetadata> firmwares)
    {
        foreach (var firmwareMetadata in firmwares)
        {
            int res;
            try
            {
                res = SemanticEngine.CompareFirmwareVersions(deviceStateFwVersion, firmwareMetadata.Version, interpreter);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to compare version using interpreter {InterpreterName}. Device version is {DeviceStateFwVersion}. Firmware file version is {FirmwareVersion}",
                    interpreter.Name, deviceStateFwVersion, firmwareMetadata.Version);
                continue;
            }

            if (res < 0)
            {
                yield return firmwareMetadata.Id;
            }
        }
    }

    /// <summary>
    /// The tracker is returned through the out parameter, named interpreter. The result is true
    /// only when the entity has one.
    /// </summary>
    public bool TryGetFirmwareTracker(string deviceTypeId, out IFirmwareTracker? interpreter)
    {
        var semanticEntity = SemanticEngine.GetSemanticEntity(deviceTypeId);

        interpreter = semanticEntity.FirmwareTracker;
        return semanticEntity.FirmwareTracker != null;
    }

    /// <summary>
    /// The property counterpart of GetOperationHideConditions: keyed by property id, and throws
    /// EntityNotFoundException for an unknown entity.
    /// </summary>
    private Dictionary<string, IHideCondition> GetPropertyHideConditions(string entityId)
    {
        if (!SemanticEngine.TryGetHideProperties(entityId, out var properties))
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, $"Can not found semantic entity for '{entityId}'.");
        }

        return properties.ToDictionary(p => p.Id, p => p.HideCondition);
    }

    /// <summary>
    /// Merges two dictionaries with updated values taking precedence. For example, updated {a:2}
    /// and current {a:1,b:5} give {a:2,b:5}. Either argument may be null.
    /// </summary>
    private Dictionary<string, string> GetCombinedPropertyAssignments(
        Dictionary<string, string> updatedProperties, Dictionary<string, string> currentProperties)
    {
        var res = new Dictionary<string, string>();

        if (updatedProperties != null)
        {
            foreach (var kvp in updatedProperties)
            {
                res.Add(kvp.Key, kvp.Value);
            }
        }

        if (currentProperties != null)
        {
            foreach (var kvp in currentProperties)
            {
                if (!res.ContainsKey(kvp.Key))
                {
                    res.Add(kvp.Key, kvp.Value);
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Builds an Action from the engine's operation and fills its inputs from the assignment. It
    /// fails when either is null, when the assignment key differs from the built action's id, or
    /// when a required input has no value. Optional inputs without a value are skipped. After a
    /// failure past construction, outAction still holds the partly filled action.
    /// </summary>
    private bool CreateActionFromOperationAndAssignment(
        string semanticEntityId,
        ISemanticEntityOperation? operation,
        OperationAssignment? operationAssignment,
        Action profileAction,
        out Action? outAction)
    {
        outAction = null;

        if (operation == null || operationAssignment == null)
        {
            return false;
        }

        var entity = SemanticEngine.GetSemanticEntity(semanticEntityId);
        var isInheritedAction = entity.IsInheritedOperation(operation.Operation.Id);

        var hasConversion = entity.OperationHasConversion(operation.Operation.Id);
        // The inherited and has-conversion flags are read from the entity before the action is
        // built and passed to ActionFactory.
        outAction = new ActionFactory().Create(operation.Operation, isInheritedAction, hasConversion);

        if (!outAction.Id.Equals(operationAssignment.Key))
        {
            Log.Error("The given operation assignment with key {OperationAssignmentKey} does not match to given operation with id {OperationId}",
                operationAssignment.Key, operation.Operation.Id);
            return false;
        }

        foreach (var kvp in outAction.Inputs)
        {
            if (operationAssignment.Inputs.TryGetValue(kvp.Key, out var val))
            {
                kvp.Value.Values.Value.Add(val);
            }
            else
            {
                if (kvp.Value.Optional)
                {
                    continue;
                }

                // A required input missing from the assignment falls back to the profile action's
                // first default value. This applies only when the built action has the same id as
                // the profile action and that action defines the input.
                if (outAction.Id.Equals(profileAction.Id) &&
                    profileAction.Inputs.TryGetValue(kvp.Key, out var input))
                {
                    kvp.Value.Values.Value.Add(input.Type.DefaultValue.FirstOrDefault());
                }
                else
                {
                    Log.Error("Cannot find input {ActionInputKey} from {OperationAssignmentName} or {ProfileActionName}'s input dictionary.",
                        kvp.Key, nameof(operationAssignment), nameof(profileAction));
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Keys the assignment by action id and takes only the first value of each input. An input with
    /// no values is added with a null value.
    /// </summary>
    private OperationAssignment CreateOperationAssignmentFromAction(Action action)
    {
        var assignment = new OperationAssignment
        {
            Key = action.Id
        };

        foreach (var kvp in action.Inputs)
        {
            assignment.Inputs.Add(kvp.Key, kvp.Value.Values.Value.FirstOrDefault()!);
        }

        return assignment;
    }

    private void LoadDeviceProfileIntoDatabase(ISemanticEntity semanticEntity, ApplicationDbContext context)
    {
        // Builds the profile representation from the entity alone, then updates the device type
        // with this internal id if one exists, or adds a new one.
        var representation = ProfileRepresentationFactory.Create(null, null, semanticEntity);
        var deviceType = DeviceTypesDatabaseService.FindByInternalId(context, semanticEntity.Id);

        var capability = MapRemoteControlCapability(semanticEntity.RemoteControlCapability);

        if (deviceType != null)
        {
            DeviceTypesDatabaseService.UpdateDeviceType(context, deviceType.Id, representation, semanticEntity.IsAbstract, capability,
                semanticEntity.RemoteControlTemplate);
        }
        else
        {
            DeviceTypesDatabaseService.AddDeviceType(context, representation, semanticEntity.IsAbstract, capability, semanticEntity.RemoteControlTemplate);
        }
    }

    /// <summary>
    /// Deletes every stored device type whose InternalId is not among the given entity ids.
    /// Protocol links are removed before the device types themselves. Nothing is written when every
    /// stored type is still present.
    /// </summary>
    public void RemoveDeviceTypeNotInSemanticEntity(IEnumerable<string> semanticEntityIds, ApplicationDbContext context)
    {
        var idsToRemove = DeviceTypesDatabaseService.GetAllDeviceTypes(context)
            .Where(x => !semanticEntityIds.Contains(x.InternalId))
            .Select(x => x.Id).ToList();

        if (idsToRemove.Any())
        {
            Log.Warning("Some of device types are removed from the device type definition files. These device types will be removed: {Join}", string.Join(",", idsToRemove));
            DeviceTypesDatabaseService.RemoveProtocolToDeviceType(context, idsToRemove);
            DeviceTypesDatabaseService.RemoveDeviceType(context, idsToRemove);
        }
    }

    /// <summary>
    /// Maps between the two capability enums by member name. A name missing from
    /// RemoteControlCapability is logged as a warning and becomes None.
    /// </summary>
    private static RemoteControlCapability MapRemoteControlCapability(DeviceRemoteControlCapability deviceCapability)
    {
        if (!Enum.TryParse<RemoteControlCapability>(deviceCapability.ToString(), out var capability))
        {
            Log.Warning("Unrecognized DeviceRemoteControlCapability: {DeviceRemoteControlCapability}", deviceCapability);
            return RemoteControlCapability.None;
        }

        return capability;
    }

    /// <summary>
    /// Asks the engine which device property ids feed the conversion of this action's arguments. It
    /// returns false when there are none. propertyIds is always assigned, even when the result is
    /// false.
    /// </summary>
    public bool TryGetDevicePropertyArgConversionInputs(string semanticEntityId, string inheritedActionId, Action action, out IEnumerable<string> propertyIds)
    {
        var inputAssignmentRequest = CreateOperationAssignmentFromAction(action);

        propertyIds = SemanticEngine.GetConversionInputsUsingDeviceProperties(semanticEntityId, inputAssignmentRequest, action.Inputs.Keys);

        if (propertyIds.Count() == 0)
        {
            return false;
        }

        return true;
    }
}
