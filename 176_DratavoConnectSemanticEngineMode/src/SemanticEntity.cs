/*
 * Builds a device entity's semantic model from a parsed device definition: it resolves the parent
 * entities, merges their properties, operations and converters with the device's own, and serves
 * lookups over the merged maps. The constructor runs a fixed pipeline in which each step reads
 * maps filled by the steps before it. Hide rules are collected first, then the operation catalogue
 * is filtered, ancestors are resolved and scalar fields copied. Converters, operations, properties
 * and constant values are built last. Ancestor contributions are loaded before the device's own
 * and marked as inherited, so conversion queries answer differently for inherited and own members.
 * Conflicting definitions, such as two conversions for one abstract id or an unknown firmware
 * interpreter, abort construction with an exception.
 */
using System.Reflection;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Conversions.Interpreters;
using Dratavo.Connect.SemanticEngine.Models.Converters;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Operations;
using Dratavo.Connect.SemanticEngine.Parser;
using Log = Serilog.Log;

namespace Dratavo.Connect.SemanticEngine.Models;

/// <inheritdoc />
public class SemanticEntity : ISemanticEntity
{
    private static SemanticOperation PlaceholderSemanticOperation = new("none#none", true);

    /// <summary>
    /// Static initializers run in textual order, so this must stay below
    /// PlaceholderSemanticOperation; otherwise it would be built around a null operation. Every
    /// hidden inherited operation or conversion points to this one instance.
    /// </summary>
    private static SemanticEntityOperation PlaceholderSemanticEntityOperation = new(
        null,
        new Dictionary<string, ISemanticEntity>(),
        null,
        null,
        PlaceholderSemanticOperation);

    /// <summary>
    /// Static logger that shadows the Log alias imported above. GetCurrentMethod here is the type
    /// initializer, so DeclaringType tags each entry with this class.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Every ancestor entity keyed by Id: each direct parent named in the definition plus that
    /// parent's own ancestors, flattened so later steps can loop over all of them at once.
    /// </summary>
    private readonly Dictionary<string, ISemanticEntity> extensions = [];
    /// <summary>
    /// Converters keyed by the abstract property id they produce (ToPropertyId). Ancestor
    /// converters are added first, and an own converter for an id that is already present throws.
    /// </summary>
    private readonly Dictionary<string, IPropertyConverter> abstractPropertyIdToConverterMap = [];
    /// <summary>
    /// Operations keyed by operation id. Ancestor entries are written with the indexer, so a later
    /// ancestor overwrites an earlier one; own entries use Add and throw on a repeated id.
    /// </summary>
    private readonly Dictionary<string, ISemanticEntityOperation> entityOperations = [];
    /// <summary>
    /// Maps an abstract (inherited) operation id to the specific operation that implements it for
    /// this entity. It is filled from ancestors first and then from each own operation's
    /// InheritedOperations.
    /// </summary>
    private readonly Dictionary<string, ISemanticEntityOperation> abstractOperationIdToSpecificOperationMap = [];
    /// <summary>
    /// Ids in entityOperations that came from ancestors. IsInheritedOperation and
    /// OperationHasConversion read this set.
    /// </summary>
    private readonly HashSet<string> inheritedOperationIds = [];
    /// <summary>
    /// Properties keyed by property id. Ancestor entries come first, and the device's data points
    /// are added after them.
    /// </summary>
    private readonly Dictionary<string, ISemanticEntityProperty> entityProperties = [];
    /// <summary>
    /// Property id to constant value, filled only for properties whose value condition evaluates
    /// true for this entity's Id.
    /// </summary>
    private readonly Dictionary<string, string> constantProperties = [];
    /// <summary>
    /// Ids in entityProperties that came from ancestors. It lets PropertyHasConversion choose which
    /// map to consult.
    /// </summary>
    private readonly HashSet<string> inheritedPropertyIds = [];

    /// <summary>
    /// Action ids hidden for this device type. InitalizeHides fills it before any other constructor
    /// step reads it.
    /// </summary>
    [XmlIgnore]
    private HashSet<string> hiddenActionIds = [];

    /// <summary>
    /// Action id to the argument names hidden in that action. An action gets an entry only once at
    /// least one argument is hidden.
    /// </summary>
    [XmlIgnore]
    private Dictionary<string, HashSet<string>> hiddenArgsInActions = [];

    /// <summary>
    /// The default constructor for $type{SemanticEntity} for supporting (de)serialization. Preferred method is $see{SemanticEntity_Href_String_String_Boolean}.
    /// </summary>
    [JsonConstructor]
    public SemanticEntity()
    {
    }

    /// <summary>
    /// Initializes a new instance of $type{SemanticEntity}.
    /// </summary>
    /// <param name="conversionEngine">The $see{IConversionEngine} to retrieve the appropriate $see{ConverterBase} to run conversions.</param>
    /// <param name="firmwareInterpreterEngine">The $see{IFirmwareInterpreterEngine} to retrieve the appropriate $see{IFirmwareInterpreter} for the $see{FirmwareTracker}.</param>
    /// <param name="entities">A loaded map of semantic entities from $see{EntitySemanticEngine}.</param>
    /// <param name="operations">A loaded map of semantic entity operations from $see{EntitySemanticEngine}.</param>
    /// <param name="properties">A loaded map of semantic entities from $see{PropertySemanticEngine}.</param>
    /// <param name="device">An $see{DeviceType} value representing a MobiControl entity.</param>
    /// <param name="domainId">A $type{String} value representing the DomainId.</param>
    public SemanticEntity(IConversionEngine conversionEngine, IFirmwareInterpreterEngine firmwareInterpreterEngine, IReadOnlyDictionary<string, ISemanticEntity> entities, IReadOnlyDictionary<string, ISemanticOperation> operations, IReadOnlyDictionary<string, ISemanticProperty> properties, Device device, string? domainId)
    {
        // Must run first. It fills the hide sets that the filtering and every operation step below
        // consult, and it also removes hidden arguments from the device's ActionsMap.
        InitalizeHides(device);

        // Load all semantic operations and arguments and hide if specified
        var semanticOperationsToLoad = FilterOutHiddenSemanticOperationsAndInputArguments(operations);

        // Load extensions, property converters, must be initialized first
        InitializeExtendsFrom(entities, device);

        // Id must be set before the converter, operation and constant steps, which log it, embed
        // it in exception messages and substitute it into constant-value expressions.
        Id = device.id;
        Name = device.name;
        DomainId = domainId;
        IsAbstract = device.@abstract;
        RemoteControlCapability = device.remoteControlCapability;
        RemoteControlTemplate = device.remoteControlTemplate;
        Hide = device.hide;
        OemGroup = device.oemGroup;
        IsAgent = device.isAgent;
        IsLinkedPrinter = device.isLinkedPrinter;

        // Runs after the hide and ancestor steps but does not depend on them. A null tracker or an
        // empty protocol list leaves the matching property null.
        InitializeFirmwareTracker(device.FirmwareTracker, firmwareInterpreterEngine);
        InitializeSupportedProtocols(device.SupportedProtocols);
        // Must follow InitializeExtendsFrom, which supplies the ancestor converters, and precede
        // InitializeProperties, which hands the finished converter map to each own property.
        InitializePropertyConverters(conversionEngine, device);

        // Load all entity operations
        InitializeOperations(conversionEngine, device, semanticOperationsToLoad);

        // Load all entity properties
        InitializeProperties(device, properties);

        // Load all constant property values
        InitializeConstantProperties();

        // The fingerprint is optional. With none in the definition, Fingerprint stays null.
        if (device.DeviceFingerprint != null)
        {
            Fingerprint = new Fingerprint(device.DeviceFingerprint);
        }
    }

    /// <inheritdoc />
    public IFingerprint? Fingerprint { get; }

    /// <inheritdoc />
    public string Id { get; }

    /// <inheritdoc />
    public string Name { get; }

    /// <inheritdoc />
    public string? DomainId { get; }

    /// <inheritdoc />
    public bool IsAbstract { get; }

    /// <inheritdoc />
    public bool Hide { get; }

    /// <inheritdoc />
    public string OemGroup { get; }

    /// <inheritdoc />
    public DeviceRemoteControlCapability RemoteControlCapability { get; }

    /// <inheritdoc />
    public string RemoteControlTemplate { get; }

    /// <inheritdoc />
    public IFirmwareTracker? FirmwareTracker { get; private set; }

    /// <inheritdoc />
    public ISupportedProtocolsList? SupportedProtocolsList { get; private set; }

    /// <inheritdoc />
    public bool IsAgent { get; private set; }

    /// <inheritdoc />
    public bool IsLinkedPrinter { get; private set; }

    /// <inheritdoc />
    public IEnumerable<string> GetOperationIDs() => entityOperations.Keys;

    /// <inheritdoc />
    public IEnumerable<ISemanticEntityOperation> GetOperations() => entityOperations.Values;

    /// <inheritdoc />
    public Dictionary<string, ISemanticEntityOperation> GetOperationConversions() => abstractOperationIdToSpecificOperationMap;

    /// <inheritdoc />
    public bool TryGetOperation(string operationId, out ISemanticEntityOperation? operation) => entityOperations.TryGetValue(operationId, out operation);

    /// <inheritdoc />
    public IEnumerable<ISemanticEntityProperty> GetProperties() => entityProperties.Values;

    /// <inheritdoc />
    public Dictionary<string, string> GetConstantProperties() => constantProperties;

    /// <inheritdoc />
    public IEnumerable<IPropertyConverter> GetPropertyConverters() => abstractPropertyIdToConverterMap.Values.ToList();

    /// <inheritdoc />
    public IEnumerable<IPropertyConverter> GetPropertyConvertersByFromPropertyIds(List<string> fromPropertyIds)
    {
        // Keyed by abstract property id so a converter matched by several of the requested ids is
        // returned only once.
        Dictionary<string, IPropertyConverter> propertyConvertersMap = new();

        // Add converters by from property ids if the property exists and we had not already added the mapping
        if (fromPropertyIds is { Count: > 0 })
        {
            foreach (var abstractPropertyIdToConverter in abstractPropertyIdToConverterMap)
            {
                foreach (var fromPropertyId in fromPropertyIds)
                {
                    if (abstractPropertyIdToConverter.Value.FromPropertyIds.Contains(fromPropertyId) && !propertyConvertersMap.ContainsKey(abstractPropertyIdToConverter.Key))
                    {
                        propertyConvertersMap.Add(abstractPropertyIdToConverter.Key, abstractPropertyIdToConverter.Value);
                    }
                }
            }
        }

        // Return unique converters
        return propertyConvertersMap.Values.ToList();
    }

    /// <inheritdoc />
    public IEnumerable<ISemanticEntity> GetAllAncestorEntities() => extensions.Values.ToList();

    /// <inheritdoc />
    public bool TryGetProperty(string propertyId, out ISemanticEntityProperty? property) => entityProperties.TryGetValue(propertyId, out property);

    /// <inheritdoc />
    public bool TryGetOperationConversion(string abstractOperationId, out ISemanticEntityOperation? specificOperation) => abstractOperationIdToSpecificOperationMap.TryGetValue(abstractOperationId, out specificOperation);

    /// <inheritdoc />
    public bool InheritedPropertyHasConversion(string abstractPropertyId) => abstractPropertyIdToConverterMap.ContainsKey(abstractPropertyId);

    /// <inheritdoc />
    public bool IsInheritedProperty(string propertyId) => inheritedPropertyIds.Contains(propertyId);

    /// <inheritdoc />
    public bool IsInheritedOperation(string operationId) => inheritedOperationIds.Contains(operationId);

    /// <inheritdoc />
    public bool PropertyHasConversion(string propertyId)
    {
        // Inherited properties keep no own conversion flag of interest here, so only the converter
        // map decides. An id that is neither inherited nor known falls through to TryGetValue and
        // yields false.
        if (IsInheritedProperty(propertyId))
        {
            return InheritedPropertyHasConversion(propertyId);
        }

        return entityProperties.TryGetValue(propertyId, out var property) && property.HasToInheritedConversion;
    }

    /// <inheritdoc />
    public bool OperationHasConversion(string operationId)
    {
        // For an inherited operation the answer is whether some specific operation has been mapped
        // to that abstract id.
        if (IsInheritedOperation(operationId))
        {
            return abstractOperationIdToSpecificOperationMap.TryGetValue(operationId, out _);
        }

        var hasConversion = entityOperations.TryGetValue(operationId, out var operation);

        if (hasConversion)
        {
            // An own operation counts as converting only when it implements at least one inherited
            // operation. A known operation with a null or empty InheritedOperations yields false,
            // as does an unknown id.
            return operation?.InheritedOperations != null && operation.InheritedOperations.Values.ToList().Any();
        }

        return false;
    }

    /// <summary>
    /// Reads entityProperties, so it must run after InitializeProperties. Properties without a
    /// ConditionalConstantValue are skipped.
    /// </summary>
    private void InitializeConstantProperties()
    {
        foreach (var keyValuepair in entityProperties)
        {
            var constantValue = keyValuepair.Value.Property.ConditionalConstantValue;

            if (constantValue != null)
            {
                foreach (var value in constantValue.ValueCondition)
                {
                    // A null condition yields a null expression, which returns false, so value is
                    // non-null whenever the line below dereferences it.
                    if (ShouldApplyConstantValue(value?.expression, Id))
                    {
                        Log.Debug("Adding Constant Value for Property:{DataPoint}", keyValuepair.Key);
                        // Add throws if a second condition for the same property also evaluates
                        // true, so at most one condition per property may match this entity.
                        constantProperties.Add(keyValuepair.Key, value!.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// An empty or null expression never applies. A failed evaluation is also treated as false
    /// rather than thrown.
    /// </summary>
    private bool ShouldApplyConstantValue(string? expression, string deviceTypeInternalId)
    {
        if (string.IsNullOrEmpty(expression))
        {
            return false;
        }

        // Every occurrence of the $DeviceType token becomes this entity's Id before evaluation.
        // For example, with Id "abc", "$DeviceType" turns into "abc" wherever it appears in the
        // expression.
        expression = expression.Replace("$DeviceType", deviceTypeInternalId);

        return LogicalExpressionEvaluator.TryEvaluateExpression(expression, out var resultExp) && resultExp;
    }

    private void InitializeExtendsFrom(IReadOnlyDictionary<string, ISemanticEntity> entityDictionary, Device device)
    {
        // Parents whose id is not in the supplied entity map are skipped without logging. Such
        // parents must therefore be constructed earlier and passed in.
        foreach (var item in device.Extensions)
        {
            if (entityDictionary.TryGetValue(item.ExtendsFrom.id, out var semanticEntity))
            {
                // Add throws if the definition names the same parent twice. The parent's ancestors
                // are merged next through TryAddItems, keyed by their Id property.
                this.extensions.Add(semanticEntity.Id, semanticEntity);
                this.extensions.TryAddItems(semanticEntity.GetAllAncestorEntities().ToList(), nameof(ISemanticEntity.Id));
            }
        }
    }

    private void InitializePropertyConverters(IConversionEngine conversionEngine, Device device)
    {
        // Ancestor converters go in first, so the duplicate check below also rejects an own
        // conversion that targets an abstract id an ancestor already converts.
        AddParentPropertyConverters();

        // Without a Conversions section, or with no PropertyConversions in it, the entity keeps
        // only the converters inherited from ancestors.
        if (device.Conversions?.PropertyConversions == null)
        {
            return;
        }

        foreach (var propertyConversion in device.Conversions.PropertyConversions)
        {
            var propertyConverter = new PropertyConverter(propertyConversion, conversionEngine);

            if (abstractPropertyIdToConverterMap.ContainsKey(propertyConverter.ToPropertyId))
            {
                Log.Error("Entity {S} already has a property conversion with abstract property Id {PropertyConverterToPropertyId}. ", Id, propertyConverter.ToPropertyId);
                // The error is logged and thrown so the conflicting definition stops construction
                // of the whole entity.
                throw new ArgumentException($"Entity {Id} already has a property conversion with abstract property Id {propertyConverter.ToPropertyId}. ");
            }

            abstractPropertyIdToConverterMap.Add(propertyConverter.ToPropertyId, propertyConverter);
        }
    }

    private void AddParentPropertyConverters()
    {
        foreach (var ancestor in extensions.Values)
        {
            foreach (var propertyConverter in ancestor.GetPropertyConverters())
            {
                // Converters are keyed by their ToPropertyId. With several ancestors, the loop
                // visits them in the order of extensions.Values.
                abstractPropertyIdToConverterMap.TryAddItem(propertyConverter, nameof(propertyConverter.ToPropertyId));
            }
        }
    }

    private void InitializeOperations(IConversionEngine conversionEngine, Device device, IReadOnlyDictionary<string, ISemanticOperation> operations)
    {
        // Add ancestor operations
        foreach (var extension in extensions.Values)
        {
            // Ancestor operations and their conversions are loaded before the device's own. This
            // lets CreateEntityOperation detect an own operation claiming an abstract id already
            // mapped by an ancestor.
            AddParentOperations(extension, conversionEngine);
            AddParentOperationConversions(extension, conversionEngine);
        }

        // Add event operations
        foreach (var item in device.EventsMap)
        {
            // The catalogue is looked up by the map entry's LongId, but the entity stores the
            // operation under the entry's key. Entries with no catalogue match are skipped, and a
            // hidden one resolves to the placeholder.
            if (operations.TryGetValue(item.Value.LongId, out var operation))
            {
                CreateEntityOperation(conversionEngine, device, this, operation, item.Key);
            }
        }

        // Add action operations
        foreach (var item in device.ActionsMap)
        {
            // Actions go through the same path as events and share the entityOperations map, so an
            // action key equal to an event key makes Add throw.
            if (operations.TryGetValue(item.Value.LongId, out var operation))
            {
                CreateEntityOperation(conversionEngine, device, this, operation, item.Key);
            }
        }
    }

    private void AddParentOperationConversions(ISemanticEntity extension, IConversionEngine conversionEngine)
    {
        foreach (var operationConversion in extension.GetOperationConversions())
        {
            // The first ancestor to map an abstract id wins, and later ancestors cannot replace
            // it.
            if (!abstractOperationIdToSpecificOperationMap.ContainsKey(operationConversion.Key))
            {
                // Hidden abstract ids are kept as keys but point to the shared placeholder.
                // Visible ones have their hidden arguments stripped.
                var filteredOperation = !IsActionHidden(operationConversion.Key)
                                            ? FilterSemanticEntityOperationArguments(operationConversion.Value, conversionEngine)
                                            : PlaceholderSemanticEntityOperation;

                abstractOperationIdToSpecificOperationMap.Add(operationConversion.Key, filteredOperation);
            }
        }
    }

    private void AddParentOperations(ISemanticEntity extension, IConversionEngine conversionEngine)
    {
        foreach (var operation in extension.GetOperations())
        {
            var filteredOperation = !IsActionHidden(operation.Operation.Id)
                                        ? FilterSemanticEntityOperationArguments(operation, conversionEngine)
                                        : PlaceholderSemanticEntityOperation;

            // The indexer lets a later ancestor overwrite an operation from an earlier one without
            // throwing.
            entityOperations[operation.Operation.Id] = filteredOperation;
            inheritedOperationIds.Add(operation.Operation.Id);
        }
    }

    private void CreateEntityOperation(IConversionEngine conversionEngine, Device device, ISemanticEntity semanticEntity, ISemanticOperation operation, string operationId)
    {
        // The new operation receives the flattened ancestors and this entity, from which it
        // derives its InheritedOperations.
        var entityOperation = new SemanticEntityOperation(conversionEngine, extensions, device, semanticEntity, operation);

        entityOperations.Add(operationId, entityOperation);

        // Each abstract operation implemented here is mapped to this specific operation. A second
        // claim on the same abstract id, whether from an ancestor or another own operation,
        // throws.
        if (entityOperation.InheritedOperations != null)
        {
            foreach (var currentOperation in entityOperation.InheritedOperations.Values.ToList())
            {
                if (abstractOperationIdToSpecificOperationMap.ContainsKey(currentOperation.Operation.Id))
                {
                    Log.Error("Entity {S} already has an action conversion with abstract action {OperationId}", Id, currentOperation.Operation.Id);
                    throw new ArgumentException("Entity " + Id + " already has an action conversion with abstract action " + currentOperation.Operation.Id);
                }

                abstractOperationIdToSpecificOperationMap.Add(currentOperation.Operation.Id, entityOperation);
            }
        }
    }

    private void InitializeProperties(Device device, IReadOnlyDictionary<string, ISemanticProperty> properties)
    {
        // Add ancestor properties
        foreach (var extension in extensions.Values)
        {
            foreach (var property in extension.GetProperties())
            {
                // A property already inherited from an earlier ancestor is overwritten by a later
                // one. Each id is recorded as inherited either way.
                entityProperties[property.Property.Id] = property;
                inheritedPropertyIds.Add(property.Property.Id);
            }
        }

        // Add this device's properties
        foreach (var item in device.DataPointsMap.Values)
        {
            // Data points are resolved by LongId against the property catalogue. Unmatched ones
            // are skipped, and Add throws when a data point's property id is already present,
            // including ids inherited above.
            if (properties.TryGetValue(item.LongId, out var property))
            {
                // Every own property receives the full converter list, inherited and own, because
                // the converter map is complete at this point.
                var entityProperty = new SemanticEntityProperty(abstractPropertyIdToConverterMap.Values.ToList(), property);
                entityProperties.Add(entityProperty.Property.Id, entityProperty);
            }
        }
    }

    private void InitializeFirmwareTracker(Parser.FirmwareTracker firmwareTracker, IFirmwareInterpreterEngine firmwareInterpreterEngine)
    {
        if (firmwareTracker == null)
        {
            return;
        }

        // Maps each model key to the interpreter named for it. An interpreter name the engine does
        // not know stops construction with an exception.
        var firmwareInterpreterByPropertyIdMap = new Dictionary<string, IFirmwareInterpreter>(firmwareTracker.ModelToInterpreterMap.Count);
        foreach (var item in firmwareTracker.ModelToInterpreterMap)
        {
            if (!firmwareInterpreterEngine.TryGet(item.Value, out var firmwareInterpreter))
            {
                Log.Error("Invalid firmware interpreter {ItemValue}", item.Value);
                throw new Exception("Invalid firmware interpreter " + item.Value);
            }

            // The model is also appended to the interpreter object returned by the engine.
            firmwareInterpreter.Models.Add(item.Key);
            firmwareInterpreterByPropertyIdMap[item.Key] = firmwareInterpreter;
        }

        FirmwareTracker = new Data.FirmwareTracker(firmwareInterpreterByPropertyIdMap);
    }

    private void InitializeSupportedProtocols(SupportedProtocols protocols)
    {
        // A null section and an empty protocol list are treated alike and leave
        // SupportedProtocolsList null.
        if (protocols == null || protocols.Protocol.Count == 0)
        {
            return;
        }

        SupportedProtocolsList = new SupportedProtocolsList(protocols.Protocol);
    }

    private void InitalizeHides(Device device)
    {
        // We check to see if our hidden properties/args are hidden at this level.
        // If they are, then we want to remove them, and add this to our hidden actions/args
        // as we will need to reference this when getting the filtered entries.
        // This is sadly necessary because cascading is the only way to get action/args hide information.
        device.CompleteActionsMap.ToList()
         .ForEach(x =>
                  {
                      // A whole-action hide takes precedence. When the action is hidden for this
                      // device id, its arguments are not inspected or recorded.
                      if (x.Value.Hide != null && x.Value.Hide.HideDeviceType.Contains(device.id))
                      {
                          AddActionHide(x.Key);
                          Log.Debug("Removed action id {ValueId} from device type {DeviceId} because it contains a device type hide.", x.Value.id, device.id);
                      }
                      else if (x.Value.Args.Any(c => c.Hide != null))
                      {
                          // The predicate records each matching hide as a side effect. ToList
                          // forces it to run for all arguments before any removal begins.
                          x.Value.Args.Where(item =>
                                             {
                                                 if (item.Hide == null || !item.Hide.HideDeviceType.Contains(device.id))
                                                 {
                                                     return false;
                                                 }

                                                 AddActionArgHide(x.Key, item.name);
                                                 Log.Debug("Removed arg id {ItemName} from action {ObjKey} for device type {DeviceId} because it contains a device type hide.", item.name, x.Key, device.id);

                                                 return true;

                                             })
                           .ToList().ForEach(item =>
                                             {
                                                 // Hides are read from CompleteActionsMap, but
                                                 // arguments are removed only from the matching entry
                                                 // in ActionsMap. An action missing there keeps just
                                                 // the recorded hide.
                                                 if (device.ActionsMap.TryGetValue(x.Key, out var action))
                                                 {
                                                     action.RemoveArg(item);
                                                 }
                                             });
                      }
                  });
    }

    /// <summary>
    /// Creates a semantic operation with filtered arguments to only those that are not hidden.
    /// </summary>
    /// <param name="operation">The semantic operation.</param>
    /// <returns>A new <see cref="SemanticOperation"/>.</returns>
    private ISemanticOperation FilterSemanticOperationArguments(ISemanticOperation operation)
    {
        // Returns the same instance when there are no inputs or nothing is hidden. A new object is
        // built only when filtering would change it.
        if (operation.InputsDict == null)
        {
            return operation;
        }

        if (operation.InputsDict.Keys.Any(y => IsActionArgHidden(operation.Id, y)))
        {
            // For inputs a, b and c with b hidden for this operation's Id, the new operation keeps
            // a and c.
            var filteredInputs = operation.InputsDict
             .Where(input => !IsActionArgHidden(operation.Id, input.Key))
             .ToDictionary(input => input.Key, input => input.Value);

            return new SemanticOperation(operation, filteredInputs);
        }

        return operation;
    }

    /// <summary>
    /// Creates a semantic entity operation with filtered arguments to only those that are not hidden.
    /// </summary>
    /// <param name="operation">The semantic entity operation.</param>
    /// <returns>A new <see cref="SemanticEntityOperation"/>.</returns>
    private ISemanticEntityOperation FilterSemanticEntityOperationArguments(ISemanticEntityOperation operation, IConversionEngine conversionEngine)
    {
        if (operation.InputsDict == null)
        {
            return operation;
        }

        // Hidden arguments are looked up under the wrapped operation's Id, not under any map key
        // the entity stores it under.
        if (operation.InputsDict.Keys.Any(input => IsActionArgHidden(operation.Operation.Id, input)))
        {
            // The cast requires a concrete SemanticEntityOperation. The copy wraps the filtered
            // operation and is bound to this entity.
            return new SemanticEntityOperation((SemanticEntityOperation)operation, FilterSemanticOperationArguments(operation.Operation), conversionEngine, this);
        }

        return operation;
    }

    /// <summary>
    /// Filters out the hidden semantic operations and their input arguments.
    /// </summary>
    /// <param name="operations">The complete list of semantic operations to be filtered.</param>
    /// <returns>A dictionary containing the filtered semantic operations, with hidden operations replaced by a placeholder.</returns>
    private Dictionary<string, ISemanticOperation> FilterOutHiddenSemanticOperationsAndInputArguments(IReadOnlyDictionary<string, ISemanticOperation> operations) =>
        operations
           .Select(x => IsActionHidden(x.Key) ? KeyValuePair.Create<string, ISemanticOperation>(x.Key, PlaceholderSemanticOperation) : x)
           .Select(
                         x =>
                         {
                             var actionId = x.Key;
                             var operation = x.Value;
                             if (operation.InputsDict == null)
                             {
                                 return x;
                             }

                             // Hidden arguments are looked up under the catalogue key rather than
                             // the operation's own Id. The nested filter then rechecks them under
                             // operation.Id.
                             if (operation.InputsDict.Keys.Any(y => IsActionArgHidden(actionId, y)))
                             {
                                 return KeyValuePair.Create(actionId, FilterSemanticOperationArguments(operation));
                             }

                             return x;
                         })
           .ToDictionary();

    #region Hide Methods

    /// <summary>
    /// Determines whether the specified action is hidden.
    /// </summary>
    /// <param name="actionId">The action identifier.</param>
    /// <returns><c>true</c> if the specified action is hidden; otherwise, <c>false</c>.</returns>
    public bool IsActionHidden(string actionId)
    {
        // Reflects only hides recorded for this entity's own device id, whether by InitalizeHides
        // or by a later direct call to AddActionHide.
        return hiddenActionIds.Contains(actionId);
    }

    /// <summary>
    /// Adds the action hide.
    /// </summary>
    /// <param name="actionId">The action identifier.</param>
    public void AddActionHide(string actionId)
    {
        // Adding an id that is already hidden has no effect because the store is a set.
        hiddenActionIds.Add(actionId);
    }

    /// <summary>
    /// Determines whether [is action argument hidden] [the specified action identifier].
    /// </summary>
    /// <param name="actionId">The action identifier.</param>
    /// <param name="argId">The argument identifier.</param>
    /// <returns><c>true</c> if [is action argument hidden] [the specified action identifier]; otherwise, <c>false</c>.</returns>
    public bool IsActionArgHidden(string actionId, string argId)
    {
        // An action with no recorded argument hides has no entry, so every argument of it reports
        // visible.
        if (!hiddenArgsInActions.TryGetValue(actionId, out var argIds))
        {
            return false;
        }

        return argIds.Contains(argId);
    }

    /// <summary>
    /// Adds the action argument hide.
    /// </summary>
    /// <param name="actionId">The action identifier.</param>
    /// <param name="argId">The argument identifier.</param>
    public void AddActionArgHide(string actionId, string argId)
    {
        // The set for an action is created on its first hidden argument, and a repeated argument
        // name is ignored.
        if (hiddenArgsInActions.TryGetValue(actionId, out var argIds))
        {
            argIds.Add(argId);
        }
        else
        {
            hiddenArgsInActions.Add(actionId, [argId]);
        }
    }

    #endregion
}
