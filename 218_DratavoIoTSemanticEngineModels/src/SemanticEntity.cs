/*
 * Builds the semantic model of one device type from a parsed device definition, merging what
 * ancestor entities define with the device's own events, actions, data points and conversions. The
 * constructor first records which actions and action arguments are hidden for this device type. It
 * then flattens the ancestor chain and fills the converter, operation and property maps in an
 * order where each step reads what an earlier step stored. Inherited entries are copied from
 * ancestors and their ids recorded, so lookups can tell inherited ids from the entity's own.
 * Hidden actions become a shared placeholder operation and hidden arguments are filtered out of
 * operation inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Dratavo.IoT.SemanticEngine.Conversions;
using Dratavo.IoT.SemanticEngine.Conversions.Interpreters;
using Dratavo.IoT.SemanticEngine.Models.Converters;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Operations;
using Dratavo.IoT.SemanticEngine.Parser;
using Serilog;
using Dratavo.IoT.Common.Definitions.ParsingUtilities;

namespace Dratavo.IoT.SemanticEngine.Models
{
    public class SemanticEntity : ISemanticEntity
    {
        /// <summary>
        /// Operations by id. Inherited ones are keyed by their operation's Id and own ones by the
        /// event or action map key.
        /// </summary>
        private readonly Dictionary<string, ISemanticEntityOperation> entityOperations = new Dictionary<string, ISemanticEntityOperation>();
        /// <summary>
        /// Maps an abstract (ancestor) operation id to the entity operation here that implements
        /// it. Entries come from ancestors' maps and from own operations' InheritedOperations.
        /// </summary>
        private readonly Dictionary<string, ISemanticEntityOperation> abstractOperationIdToSpecificOperationMap = new Dictionary<string, ISemanticEntityOperation>();
        private readonly HashSet<string> inheritedOperationIds = new HashSet<string>();

        /// <summary>
        /// Properties by property id, holding both inherited and own properties;
        /// inheritedPropertyIds tells the two apart.
        /// </summary>
        private readonly Dictionary<string, ISemanticEntityProperty> entityProperties = new Dictionary<string, ISemanticEntityProperty>();
        private readonly HashSet<string> inheritedPropertyIds = new HashSet<string>();

        /// <summary>
        /// Holds every ancestor keyed by Id, not just the direct extensions, because each direct
        /// extension's own ancestors are added too.
        /// </summary>
        private readonly Dictionary<string, ISemanticEntity> extensions = new Dictionary<string, ISemanticEntity>();

        /// <summary>
        /// Property converters keyed by ToPropertyId, holding ancestors' converters first and then
        /// the device's own.
        /// </summary>
        private readonly Dictionary<string, IPropertyConverter> abstractPropertyIdToConverterMap = new Dictionary<string, IPropertyConverter>();

        [XmlIgnore]
        private HashSet<string> hiddenActionIds = new HashSet<string>();

        [XmlIgnore]
        private Dictionary<string, HashSet<string>> hiddenArgsInActions = new Dictionary<string, HashSet<string>>();
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);



        private static SemanticOperation PlaceholderSemanticOperation =
            new(id: "none#none", isActionHidden: true);

        /// <summary>
        /// Entity-level counterpart of the placeholder above, built with null engine, device and
        /// entity and no extensions. It is used wherever an inherited hidden action is copied in.
        /// </summary>
        private static SemanticEntityOperation PlaceholderSemanticEntityOperation =
            new(null, new Dictionary<string, ISemanticEntity>(), null, null, PlaceholderSemanticOperation);

        /// <summary>
        /// Used for JSON deserialization. It runs no initialization, so all maps stay empty and the
        /// get-only properties keep their defaults.
        /// </summary>
        [JsonConstructor]
        public SemanticEntity()
        {
        }

        public SemanticEntity(
            IConversionEngine conversionEngine,
            IFirmwareInterpreterEngine firmwareInterpreterEngine,
            IReadOnlyDictionary<string, ISemanticEntity> entities,
            IReadOnlyDictionary<string, ISemanticOperation> operations,
            IReadOnlyDictionary<string, ISemanticProperty> properties,
            Device device,
            string domainId)
        {
            // Must run before filtering and before inheriting operations, since both read the
            // hidden action and argument sets that this call fills.
            InitalizeHides(device);

            var filteredOperations = FilterOutHiddenSemanticOperationsAndInputArguments(operations);

            // Runs before the converter, operation and property steps because each of those
            // iterates the flattened extensions.
            InitializeExtendsFrom(entities, device);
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

            // Id is assigned above this point, so error messages raised by the initialization
            // steps below can include it.
            InitializeFirmwareTracker(device.FirmwareTracker, firmwareInterpreterEngine);
            InitializeSupportedProtocols(device.SupportedProtocols);
            // Converters are built before properties because each own SemanticEntityProperty
            // receives a snapshot of the converter list.
            InitializePropertyConverters(conversionEngine, device);
            InitializeOperations(conversionEngine, device, filteredOperations);
            InitializeProperties(device, properties);

            if (device.DeviceFingerprint != null)
            {
                Fingerprint = new Fingerprint(device.DeviceFingerprint);
            }
        }

        public IFingerprint Fingerprint { get; }

        public string Id { get; }
        public string Name { get; }
        public string DomainId { get; }
        public bool IsAbstract { get; }
        public bool Hide { get; }
        public string OemGroup { get; }
        public DeviceRemoteControlCapability RemoteControlCapability { get; }
        public string RemoteControlTemplate { get; }

        public IFirmwareTracker FirmwareTracker { get; private set; }

        public ISupportedProtocolsList SupportedProtocolsList { get; private set; }

        public bool IsAgent { get; private set; }

        public bool IsLinkedPrinter { get; private set; }

        /// <summary>
        /// Returns a live view of the keys rather than a copy.
        /// </summary>
        public IEnumerable<string> GetOperationIDs()
        {
            return entityOperations.Keys;
        }

        public IEnumerable<ISemanticEntityOperation> GetOperations()
        {
            return entityOperations.Values;
        }

        /// <summary>
        /// Returns the internal dictionary itself, not a copy. Descendants read it in
        /// AddParentOperationConversions.
        /// </summary>
        public Dictionary<string, ISemanticEntityOperation> GetOperationConversions()
        {
            return abstractOperationIdToSpecificOperationMap;
        }

        public bool TryGetOperation(string operationId, out ISemanticEntityOperation operation)
        {
            var success = entityOperations.TryGetValue(operationId, out operation);

            return success;
        }

        public IEnumerable<ISemanticEntityProperty> GetProperties()
        {
            return entityProperties.Values;
        }

        public IEnumerable<IPropertyConverter> GetPropertyConverters()
        {
            // ToList returns a snapshot, so later changes to the map do not show in the result.
            return abstractPropertyIdToConverterMap.Values.ToList();
        }

        /// <summary>
        /// Returns converters whose FromPropertyIds include any requested id, each at most once.
        /// For example, a converter reading from [x, y], queried with [x, y], matches twice but is
        /// added only on the first match. Null or empty input yields an empty list.
        /// </summary>
        public IEnumerable<IPropertyConverter> GetPropertyConvertersByFromPropertyIds(List<string> fromPropertyIds)
        {
            var propertyConvertersDict = new Dictionary<string, IPropertyConverter>();

            if (fromPropertyIds == null || fromPropertyIds.Count <= 0)
            {
                return propertyConvertersDict.Values.ToList();
            }

            foreach (var propertyIdToConverter in abstractPropertyIdToConverterMap)
            {
                foreach (var propertyId in fromPropertyIds)
                {
                    if (propertyIdToConverter.Value.FromPropertyIds.Contains(propertyId) &&
                        !propertyConvertersDict.ContainsKey(propertyIdToConverter.Key))
                    {
                        propertyConvertersDict.Add(propertyIdToConverter.Key, propertyIdToConverter.Value);

                    }
                }
            }

            return propertyConvertersDict.Values.ToList();
        }

        public IEnumerable<ISemanticEntity> GetAllAncestorEntities()
        {
            return extensions.Values.ToList();
        }

        public bool TryGetProperty(string propertyId, out ISemanticEntityProperty property)
        {
            var success = entityProperties.TryGetValue(propertyId, out property);
            return success;
        }

        public bool TryGetOperationConversion(string abstractOperationId, out ISemanticEntityOperation specificOperation)
        {
            return abstractOperationIdToSpecificOperationMap.TryGetValue(abstractOperationId, out specificOperation);
        }

        public bool InheritedPropertyHasConversion(string abstractPropertyId)
        {
            return abstractPropertyIdToConverterMap.ContainsKey(abstractPropertyId);
        }

        public bool IsInheritedProperty(string propertyId)
        {
            return inheritedPropertyIds.Contains(propertyId);
        }

        public bool IsInheritedOperation(string operationId)
        {
            return inheritedOperationIds.Contains(operationId);
        }

        /// <summary>
        /// For an inherited id, the answer comes from the converter map. For an own property, it
        /// comes from the property's HasToInheritedConversion flag. Unknown ids give false.
        /// </summary>
        public bool PropertyHasConversion(string propertyId)
        {
            if (IsInheritedProperty(propertyId))
            {
                return InheritedPropertyHasConversion(propertyId);
            }

            if (entityProperties.TryGetValue(propertyId, out var property) && property.HasToInheritedConversion)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An inherited operation has a conversion only if the abstract-to-specific map has its id.
        /// An own operation has one when it maps to at least one inherited operation.
        /// </summary>
        public bool OperationHasConversion(string operationId)
        {
            //check if the operation is inherited
            if (IsInheritedOperation(operationId))
            {
                return abstractOperationIdToSpecificOperationMap.TryGetValue(operationId, out _);
            }

            if (entityOperations.TryGetValue(operationId, out var operation))
            {
                if (operation?.InheritedOperations != null &&
                    operation.InheritedOperations.Values.ToList().Any())
                {
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Ancestor entities must already exist in entityDictionary. An extension whose id is
        /// missing is skipped without error. Dictionary.Add throws if the same direct extension id
        /// appears twice.
        /// </summary>
        private void InitializeExtendsFrom(IReadOnlyDictionary<string, ISemanticEntity> entityDictionary, Device device)
        {
            foreach (var extensionDevice in device.Extensions)
            {
                if (entityDictionary.TryGetValue(extensionDevice.ExtendsFrom.id, out var device1))
                {
                    extensions.Add(device1.Id, device1);
                    // Pulls in the extension's own flattened ancestors, passing the string "Id" as
                    // the second argument.
                    extensions.TryAddItems(device1.GetAllAncestorEntities().ToList(), nameof(device1.Id));
                }
            }
        }

        /// <summary>
        /// Ancestor converters go in first. An own conversion whose ToPropertyId already exists,
        /// whether from an ancestor or from an earlier own entry, is logged and throws
        /// ArgumentException.
        /// </summary>
        private void InitializePropertyConverters(IConversionEngine conversionEngine, Device device)
        {
            AddParentPropertyConverters();

            if (device.Conversions?.PropertyConversions == null)
            {
                return;
            }

            foreach (var propertyConversion in device.Conversions.PropertyConversions)
            {
                var propertyConverter = new PropertyConverter(propertyConversion, conversionEngine);

                if (abstractPropertyIdToConverterMap.ContainsKey(propertyConverter.ToPropertyId))
                {
                    Log.Error("Entity {S} already has a property conversion with abstract property Id {PropertyConverterToPropertyId}. ", this.Id, propertyConverter.ToPropertyId);
                    throw new ArgumentException($"Entity {Id} already has a property conversion with abstract property Id {propertyConverter.ToPropertyId}. ");
                }

                abstractPropertyIdToConverterMap.Add(propertyConverter.ToPropertyId, propertyConverter);
            }
        }

        /// <summary>
        /// Iterates ancestors in extensions order, passing the string "ToPropertyId" as the second
        /// argument to TryAddItem.
        /// </summary>
        private void AddParentPropertyConverters()
        {
            foreach (var extension in extensions.Values)
            {
                foreach (var converter in extension.GetPropertyConverters())
                {
                    abstractPropertyIdToConverterMap.TryAddItem(converter, nameof(converter.ToPropertyId));
                }
            }
        }

        /// <summary>
        /// Inherited operations and conversions are copied before own events and actions. Own
        /// entries use Dictionary.Add, so an event or action key equal to an already inherited id
        /// throws. Events and actions whose LongId is not in the filtered operations are skipped.
        /// </summary>
        private void InitializeOperations(
            IConversionEngine conversionEngine,
            Device device,
            IReadOnlyDictionary<string, ISemanticOperation> operations)
        {
            foreach (var extension in extensions.Values)
            {
                AddParentOperations(extension, conversionEngine);
                AddParentOperationConversions(extension, conversionEngine);
            }

            foreach (var eventPair in device.EventsMap)
            {
                if (operations.TryGetValue(eventPair.Value.LongId, out var operation))
                {
                    CreateEntityOperation(conversionEngine, device, this, operation, eventPair.Key);
                }
            }

            foreach (var actionPair in device.ActionsMap)
            {
                if (operations.TryGetValue(actionPair.Value.LongId, out var operation))
                {
                    CreateEntityOperation(conversionEngine, device, this, operation, actionPair.Key);
                }
            }
        }

        /// <summary>
        /// The first ancestor that supplies an abstract id wins; later ancestors with the same key
        /// are ignored. Hidden actions are stored as the placeholder, and the rest have their
        /// hidden arguments filtered out.
        /// </summary>
        private void AddParentOperationConversions(ISemanticEntity extension, IConversionEngine conversionEngine)
        {
            foreach (var item in extension.GetOperationConversions())
            {
                if (!abstractOperationIdToSpecificOperationMap.ContainsKey(item.Key))
                {
                    var operationItem = IsActionHidden(item.Key)
                        ? PlaceholderSemanticEntityOperation
                        : FilterSemanticEntityOperationArguments(item.Value, conversionEngine);

                    abstractOperationIdToSpecificOperationMap.Add(item.Key, operationItem);
                }
            }
        }

        /// <summary>
        /// Uses the indexer, so when two ancestors share an operation id the later one overwrites
        /// the earlier. Each copied id is recorded as inherited.
        /// </summary>
        private void AddParentOperations(ISemanticEntity extension, IConversionEngine conversionEngine)
        {
            foreach (var operation in extension.GetOperations())
            {
                var operationDefinition = IsActionHidden(operation.Operation.Id)
                    ? PlaceholderSemanticEntityOperation
                    : FilterSemanticEntityOperationArguments(operation, conversionEngine);

                entityOperations[operation.Operation.Id] = operationDefinition;
                inheritedOperationIds.Add(operation.Operation.Id);
            }
        }

        /// <summary>
        /// Registers the new operation under operationId, then maps each abstract operation it
        /// inherits to it. If an abstract id is already mapped, whether by an ancestor or an
        /// earlier own operation, the error is logged and an ArgumentException is thrown.
        /// </summary>
        private void CreateEntityOperation(
            IConversionEngine conversionEngine, Device device,
            ISemanticEntity? semanticEntity, ISemanticOperation? operation,
            string operationId)
        {
            var newOperation = new SemanticEntityOperation(conversionEngine, extensions, device, semanticEntity, operation);
            entityOperations.Add(operationId, newOperation);

            if (newOperation.InheritedOperations != null)
            {
                foreach (var item in newOperation.InheritedOperations.Values.ToList())
                {
                    if (abstractOperationIdToSpecificOperationMap.ContainsKey(item.Operation.Id))
                    {
                        Log.Error("Entity {S} already has an action conversion with abstract action {OperationId}", this.Id, item.Operation.Id);
                        throw new ArgumentException($"Entity {Id} already has an action conversion with abstract action {item.Operation.Id}");
                    }

                    abstractOperationIdToSpecificOperationMap.Add(item.Operation.Id, newOperation);
                }
            }
        }

        /// <summary>
        /// Inherited properties are copied with the indexer, so the last ancestor wins on a shared
        /// id. Own data points are added with Add, which throws if the property id already exists,
        /// including an inherited one. Data points whose LongId is unknown are skipped.
        /// </summary>
        private void InitializeProperties(
            Device device,
            IReadOnlyDictionary<string, ISemanticProperty> properties)
        {
            foreach (var extension in extensions.Values)
            {
                foreach (var property in extension.GetProperties())
                {
                    entityProperties[property.Property.Id] = property;
                    inheritedPropertyIds.Add(property.Property.Id);
                }
            }

            foreach (var dataPointPair in device.DataPointsMap.Values)
            {
                if (properties.TryGetValue(dataPointPair.LongId, out var property))
                {
                    var newProperty = new SemanticEntityProperty(abstractPropertyIdToConverterMap.Values.ToList(), property);
                    entityProperties.Add(newProperty.Property.Id, newProperty);
                }
            }
        }

        /// <summary>
        /// A null tracker leaves FirmwareTracker null. Each model name is bound to the interpreter
        /// named by its value. An interpreter name the engine does not know is logged and throws.
        /// </summary>
        private void InitializeFirmwareTracker(Parser.FirmwareTracker? firmwareTracker, IFirmwareInterpreterEngine firmwareInterpreterEngine)
        {
            if (firmwareTracker == null)
            {
                return;
            }

            var modelToInterpreterMapCount = firmwareTracker.ModelToInterpreterMap.Count;
            var modelToInterpreterMap = new Dictionary<string, IFirmwareInterpreter>(modelToInterpreterMapCount);

            foreach (var keyValue in firmwareTracker.ModelToInterpreterMap)
            {
                if (!firmwareInterpreterEngine.TryGet(keyValue.Value, out var interpreter))
                {
                    Log.Error("Invalid firmware interpreter {ItemValue}", keyValue.Value);
                    throw new Exception($"Invalid firmware interpreter {keyValue.Value}");
                }

                // Adds the model to the Models collection of the interpreter object returned by
                // the engine.
                interpreter.Models.Add(keyValue.Key);
                modelToInterpreterMap[keyValue.Key] = interpreter;
            }

            FirmwareTracker = new Data.FirmwareTracker(modelToInterpreterMap);
        }

        /// <summary>
        /// A null or empty protocol list leaves SupportedProtocolsList null.
        /// </summary>
        private void InitializeSupportedProtocols(SupportedProtocols? protocols)
        {
            if ((protocols == null) || (protocols.Protocol.Count == 0))
            {
                return;
            }

            SupportedProtocolsList = new SupportedProtocolsList(protocols.Protocol);
        }

        #region Add Hides from Actions list

        /// <summary>
        /// For each action in CompleteActionsMap, a hide naming this device id hides the whole
        /// action, and then its arguments are not examined. Otherwise each argument whose hide
        /// names this device id is recorded as hidden and removed from the matching ActionsMap
        /// entry.
        /// </summary>
        private void InitalizeHides(Device device)
        {
            device.CompleteActionsMap.ToList()
                .ForEach(x =>
                {
                    if (x.Value.Hide != null &&
                    x.Value.Hide.HideDeviceType.Contains(device.id))
                    {
                        AddActionHide(x.Key);
                        Log.Debug("Removed action id {ValueId} from device type {DeviceId} because it contains a device type hide.", x.Value.id, device.id);
                    }
                    else if (x.Value.Args.Any(c => c.Hide != null))
                    {
                        // Where is lazy, so the ToList below is what actually runs the predicate
                        // and records the hides. It also materializes the matches before RemoveArg
                        // changes the argument list being enumerated.
                        x.Value.Args
                            .Where(item =>
                            {
                                if (item.Hide != null &&
                                    item.Hide.HideDeviceType.Contains(device.id))
                                {
                                    AddActionArgHide(x.Key, item.name);
                                    Log.Debug("Removed arg id {ItemName} from action {ObjKey} for device type {DeviceId} because it contains a device type hide.", item.name, x.Key, device.id);
                                    return true;
                                }

                                return false;


                            }).ToList()
                            .ForEach(item =>
                            {
                                // Removal looks up ActionsMap by the action key x.Key.
                                if (device.ActionsMap.TryGetValue(x.Key, out var action))
                                {
                                    action.RemoveArg(item);
                                }

                            });

                    }
                });
        }


        #endregion

        #region Hide functionality

        /// <summary>
        /// Returns the same instance unless at least one input is hidden for operation.Id. For
        /// example, inputs {a, b} with b hidden give a new SemanticOperation with only {a}.
        /// </summary>
        private ISemanticOperation FilterSemanticOperationArguments(ISemanticOperation operation)
        {
            if (operation.InputsDict == null)
            {
                return operation;
            }

            if (operation.InputsDict.Keys.Any(y => IsActionArgHidden(operation.Id, y)))
            {
                var filteredInputs = operation.InputsDict
                    .Where(input => !IsActionArgHidden(operation.Id, input.Key))
                    .ToDictionary();

                return new SemanticOperation(operation, filteredInputs);
            }

            return operation;
        }

        /// <summary>
        /// Checks hidden arguments by operation.Operation.Id. When any match, it builds a copy with
        /// filtered inputs. That copy casts operation to SemanticEntityOperation, so another
        /// implementation would throw InvalidCastException.
        /// </summary>
        private ISemanticEntityOperation FilterSemanticEntityOperationArguments(ISemanticEntityOperation operation, IConversionEngine conversionEngine)
        {
            if (operation.InputsDict == null)
            {
                return operation;
            }

            if (operation.InputsDict.Keys.Any(input => IsActionArgHidden(operation.Operation.Id, input)))
            {
                return new SemanticEntityOperation(
                    (SemanticEntityOperation)operation,
                    FilterSemanticOperationArguments(operation.Operation),
                    conversionEngine,
                    this);
            }

            return operation;
        }

        /// <summary>
        /// First swaps each hidden action's value for the placeholder while keeping its key. Then,
        /// for the remaining entries, it filters inputs whose argument is hidden under the
        /// dictionary key. Entries with no InputsDict pass through unchanged.
        /// </summary>
        private Dictionary<string, ISemanticOperation> FilterOutHiddenSemanticOperationsAndInputArguments(IReadOnlyDictionary<string, ISemanticOperation> operations)
        {
            return operations.Select(x => IsActionHidden(x.Key) ? KeyValuePair.Create<string, ISemanticOperation>(x.Key, PlaceholderSemanticOperation) : x)
                .Select(x =>
                {
                    var actionId = x.Key;
                    var operation = x.Value;

                    if (operation.InputsDict == null)
                    {
                        return x;
                    }

                    if (operation.InputsDict.Keys.Any(y => IsActionArgHidden(actionId, y)))
                    {
                        return KeyValuePair.Create(actionId, FilterSemanticOperationArguments(operation));
                    }

                    return x;
                }).ToDictionary();
        }


        /// <summary>
        /// Hidden sets are only consulted while the constructor builds the maps. Hides added after
        /// construction change this answer but not operations already stored.
        /// </summary>
        public bool IsActionHidden(string actionId)
        {
            return hiddenActionIds.Contains(actionId);
        }

        public void AddActionHide(string actionId)
        {
             hiddenActionIds.Add(actionId);
        }

        /// <summary>
        /// Returns false when the action has no hidden arguments recorded.
        /// </summary>
        public bool IsActionArgHidden(string actionId, string argId)
        {
            if (hiddenArgsInActions.TryGetValue(actionId, out var action))
            {
                return action.Contains(argId);
            }

            return false;
        }

        /// <summary>
        /// Creates the per-action set on first use. Adding the same argument twice is harmless
        /// because it is a set.
        /// </summary>
        public void AddActionArgHide(string actionId, string argId)
        {
            if (hiddenArgsInActions.TryGetValue(actionId, out var action))
            {
                action.Add(argId);
            }
            else
            {
                hiddenArgsInActions.Add(actionId, new HashSet<string> { argId });
            }
        }

        #endregion

    }
}
