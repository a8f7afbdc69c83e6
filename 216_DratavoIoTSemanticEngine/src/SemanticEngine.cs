/*
 * Acts as a facade over a model registry, a conversion engine, an XML include resolver and a
 * firmware interpreter engine. Loading goes resolver, then Domain.Deserialize, then
 * Domain.Initialize, then the registry's AddEntitiesFromDomain; query methods then read entities,
 * nodes, operations and properties back out of that registry, so they only find what earlier loads
 * added. The ToSpecificOperation methods turn an abstract OperationAssignment into a specific one
 * through the entity's operation conversion, feeding each input converter the abstract value named
 * by its first mapping argument. The device-property variant also appends a current device value.
 * Converter, interpreter and firmware calls are passed straight through.
 */
using System.Reflection;
using System.Xml;

using Serilog;
using Serilog.Events;

using Dratavo.IoT.SemanticEngine.Assignments;
using Dratavo.IoT.SemanticEngine.Conversions;
using Dratavo.IoT.SemanticEngine.Conversions.Interpreters;
using Dratavo.IoT.SemanticEngine.Inclusions;
using Dratavo.IoT.SemanticEngine.Model;
using Dratavo.IoT.SemanticEngine.Models;
using Dratavo.IoT.SemanticEngine.Models.Converters;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Operations;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine;

internal class SemanticEngine : ISemanticEngine
{
    /// <summary>
    /// The logger context is taken from the declaring type through reflection, so every event from
    /// this class is tagged with SemanticEngine.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);

    /// <summary>
    /// The registry is the single store shared by all load and query methods; each successful load
    /// adds to it and nothing here removes from it.
    /// </summary>
    private readonly IModelRegistry modelRegistry;
    private readonly IConversionEngine conversionEngine;
    private readonly IXmlIncludeResolver xmlIncludeResolver;
    private readonly IFirmwareInterpreterEngine firmwareInterpreterEngine;

    /// <summary>
    /// Internal, so outside callers obtain instances through SemanticEngineFactory; the
    /// dependencies are stored as given, with no null checks.
    /// </summary>
    internal SemanticEngine(
        IModelRegistry modelRegistry,
        IConversionEngine conversionEngine,
        IXmlIncludeResolver xmlIncludeResolver,
        IFirmwareInterpreterEngine firmwareInterpreterEngine)
    {
        this.modelRegistry = modelRegistry;
        this.conversionEngine = conversionEngine;
        this.xmlIncludeResolver = xmlIncludeResolver;
        this.firmwareInterpreterEngine = firmwareInterpreterEngine;
    }

    /// <summary>
    /// Load the conversions functions in the semantic engine
    /// </summary>
    public bool LoadConverters(string directory)
    {
        return conversionEngine.LoadConverters(directory);
    }

    /// <summary>
    /// Load the conversion in a cs file to the semantic engine
    /// </summary>
    public bool LoadConverter(string file)
    {
        return conversionEngine.LoadConverter(file);
    }

    /// <summary>
    /// Load all the semantic entities from an xml document as a string. The xml contains the semantic definitions.
    /// </summary>
    /// <param name="xml">Xml document as string</param>
    /// <returns>true if success false otherwise</returns>
    public bool TryLoadSemanticModelsFromXmlString(string xml)
    {
        // Includes are resolved before deserialization; if resolution fails, nothing reaches the
        // registry.
        if (!this.xmlIncludeResolver.TryResolveXmlString(xml, out var xmlDocument))
        {
            Log.Error("Failed to resolve xmlIncludes");
            return false;
        }

        // The null-forgiving operator relies on the resolver having returned true, meaning the
        // document was produced.
        return this.TryLoadSemanticModels(xmlDocument!);
    }

    /// <summary>
    /// Load all the semantic entities from an xml file. The xml contains the semantic definitions.
    /// </summary>
    /// <param name="xmlFilePath">Path to an xml file</param>
    /// <returns>true if success false otherwise</returns>
    public bool TryLoadSemanticModelsFromXmlFile(string xmlFilePath)
    {
        if (!this.xmlIncludeResolver.TryResolveXmlFile(xmlFilePath, out var xmlDocument))
        {
            Log.Error("Failed to resolve xmlIncludes");
            return false;
        }

        return this.TryLoadSemanticModels(xmlDocument!);
    }

    /// <summary>
    /// Load all the semantic entities from an xml file and returns a domain of the entities. The xml contains the semantic definitions.
    /// </summary>
    /// <param name="xmlFilePath">Path to an xml file</param>
    /// <param name="domain">Returns the domain created from the xml file</param>
    /// <returns>true if success false otherwise</returns>
    public bool TryLoadSemanticModelsFromXmlFile(string xmlFilePath, out Domain domain)
    {
        // Assigned first so the out value is defined on the early return; once deserialization
        // succeeds, domain can be non-null even when false is returned.
        domain = null;
        
        if (!this.xmlIncludeResolver.TryResolveXmlFile(xmlFilePath, out var xmlDocument))
        {
            Log.Error("Failed to resolve xmlIncludes");
            return false;
        }

        return this.TryLoadSemanticModels(xmlDocument!, out domain);
    }

    /// <summary>
    /// Load all the semantic entities from an directory which contains xml files. Each xml contains one or more semantic definition.
    /// </summary>
    /// <param name="xmlDirectory">Path to an xml files directory</param>
    /// <param name="extension">Extension of the files. example *.xml</param>
    /// <returns>true if all definitions are loaded false otherwise</returns>
    public bool TryLoadSemanticModelsFromDirectory(string xmlDirectory, string extension, SearchOption option)
    {
        // Catches exceptions thrown while enumerating the directory, turning them into false.
        try
        {
            if (Directory.Exists(xmlDirectory))
            {
                // The extension argument is a search pattern such as "*.xml", and option chooses
                // the top directory only or all subdirectories.
                foreach (string file in Directory.GetFiles(xmlDirectory, extension, option))
                {
                    // A failing file is logged and skipped, so the remaining files are still
                    // loaded.
                    if (!this.TryLoadSemanticModelsFromXmlFile(file))
                    {
                        Log.Error("Failed to load semantic model xml: {File}", file);
                    }
                }

                // Reached whenever the directory exists and enumeration did not throw, even if
                // some files failed to load.
                return true;
            }

            Log.Error("{XmlDirectory} is not valid directory!", xmlDirectory);
            return false;

        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to process semantic model definitions.");
            return false;
        }
    }

    /// <summary>
    /// Returns the semantic object with the specified id.
    /// </summary>
    /// <param name="id">Semantic Id</param>
    /// <returns>Return null if the id is not found</returns>
    public ISemanticEntity GetSemanticEntity(string id)
    {
        // Misses return null rather than throwing; the Try-Get helpers further down rely on that
        // null check.
        if (this.modelRegistry.TryGetSemanticEntity(id, out var semanticEntities))
        {
            return semanticEntities!;
        }

        return null!;
    }

    /// <summary>
    /// Returns all the semantic entities.
    /// </summary>
    public IEnumerable<ISemanticEntity> GetSemanticEntities()
    {
        return this.modelRegistry.GetSemanticEntities();
    }

    /// <summary>
    /// Returns all the semantic operations by semantic entity.
    /// </summary>
    public IEnumerable<ISemanticEntityOperation> GetSemanticOperations(string semanticId)
    {
        // FirstOrDefault yields null for an unknown id, which returns an empty list.
        return this.modelRegistry.GetSemanticEntities().FirstOrDefault(x => x.Id == semanticId)?.GetOperations()
            ?? Enumerable.Empty<ISemanticEntityOperation>();
    }

    /// <summary>
    /// Returns one semantic operation by Operation Id.
    /// </summary>
    public ISemanticOperation GetOperation(string operationId)
    {
        // The boolean result is ignored, and whatever the registry wrote to the out value is
        // returned as is.
        this.modelRegistry.TryGetSemanticOperation(operationId, out var operation);
        return operation!;
    }

    /// <summary>
    /// Returns the semantic property with the specified id.
    /// </summary>
    public ISemanticProperty GetProperty(string propertyId)
    {
        this.modelRegistry.TryGetSemanticProperty(propertyId, out var property);

        return property!;
    }

    /// <inheritdoc/>
    public IEnumerable<ISemanticEntity> GetAllDerivedEntities(string entityId)
    {
        // Descendants are read from the registry's node graph, whereas ancestors below come from
        // the entity object itself.
        if (!this.modelRegistry.TryGetSemanticNode(entityId, out var node))
        {
            Log.Error("Semantic entity id not found: {EntityId}", entityId);
            return new List<ISemanticEntity>();
        }

        // ToList builds a new list, so the result does not change if the node graph changes later.
        return node!.GetAllChildNodes().Select(child => child.Entity).ToList();
    }

    /// <inheritdoc/>
    public IEnumerable<ISemanticEntity> GetAllAncestorEntities(string entityId)
    {
        if (!this.modelRegistry.TryGetSemanticEntity(entityId, out var entity))
        {
            Log.Error("Semantic entity id not found: {EntityId}", entityId);
            return new List<ISemanticEntity>();
        }

        return entity!.GetAllAncestorEntities();
    }

    /// <inheritdoc/>
    public IEnumerable<ISemanticEntity> GetParentEntities(string entityId)
    {
        if (!this.modelRegistry.TryGetSemanticNode(entityId, out var node))
        {
            Log.Error("Semantic node id not found: {EntityId}", entityId);
            return new List<ISemanticEntity>();
        }

        // Not materialized: the Select runs each time the caller enumerates it.
        return node!.Parents.Select(x => x.Entity);
    }

    /// <inheritdoc/>
    public bool TryGetSpecificOperationId(string entityId, string inheritedOperationId, out string specificActionId)
    {
        // On failure the out value is the empty string, not null.
        specificActionId = string.Empty;
        // Both the entity lookup and the entity's conversion of the inherited operation must
        // succeed; the && stops at the first failure.
        if (this.modelRegistry.TryGetSemanticEntity(entityId, out var entity) &&
            entity!.TryGetOperationConversion(inheritedOperationId, out var specificOperation))
        {
            specificActionId = specificOperation!.Operation.Id;
            return true;
        }

        return false;
    }

    /// <inheritdoc/>
    public IEnumerable<string> GetConversionAbstractPropertyIds(string semanticEntityId, List<string> fromPropertyIds)
    {
        if (!this.modelRegistry.TryGetSemanticEntity(semanticEntityId, out var entity))
        {
            Log.Error("Semantic entity id not found: {SemanticEntityId}", semanticEntityId);
            return new List<string>();
        }

        // Lazy projection to the target property ids of the converters the entity selects for the
        // given source ids.
        return entity!.GetPropertyConvertersByFromPropertyIds(fromPropertyIds).Select(x => x.ToPropertyId);
    }

    /// <inheritdoc/>
    public IEnumerable<PropertyAssignment> ExecutePropertyConversions(
        string semanticEntityId,
        List<string> updatedPropertyIds,
        Dictionary<string, string> propertyAssignment)
    {
        var result = new List<PropertyAssignment>();
        if (!this.modelRegistry.TryGetSemanticEntity(semanticEntityId, out var entity))
        {
            Log.Error("Semantic entity id not found: {SemanticEntityId}", semanticEntityId);
            return result;
        }

        // For each converter, values are collected in FromPropertyIds order from
        // propertyAssignment. For example, a converter from [a, b] to c with assignment {a: "1"}
        // stops at b, collects one value against two needed, and is skipped.
        foreach (var propertyConvertor in entity!.GetPropertyConvertersByFromPropertyIds(updatedPropertyIds))
        {
            Log.Debug("Try get abstract property value for {PropertyConverterToPropertyId}", propertyConvertor.ToPropertyId);
            var conversionInputs = new List<string>();
            foreach (var fromPropertyId in propertyConvertor.FromPropertyIds)
            {
                if (!propertyAssignment.TryGetValue(fromPropertyId, out var value))
                {
                    Log.Error("Cannot execute property conversion with to-property {PropertyConverterToPropertyId} in semantic entity with id {SemanticEntityId}; the from-property {FromPropertyId} does not exist.",
                        propertyConvertor.ToPropertyId,
                        semanticEntityId,
                        fromPropertyId);
                    // Leaving early keeps conversionInputs shorter than FromPropertyIds, which the
                    // count check below uses to skip this converter.
                    break;
                }

                conversionInputs.Add(value!);
            }

            if (conversionInputs.Count == propertyConvertor.FromPropertyIds.Count)
            {
                // Inputs are passed positionally in FromPropertyIds order.
                var convertedValue = this.conversionEngine.ExecuteFunction(propertyConvertor.Converter.Converter, conversionInputs.ToArray());
                result.Add(new PropertyAssignment
                {
                    Key = propertyConvertor.ToPropertyId,
                    Value = convertedValue
                });
            }
        }
        // Only converters whose every source value was present produce an entry; the rest leave
        // only a log line.
        return result;
    }

    /// <inheritdoc/>
    public OperationAssignment ToSpecificOperation(
        string semanticEntityId,
        OperationAssignment abstractOperation,
        out ISemanticEntityOperation specificOperation)
    {
        // Set first so the out value is defined when the null abstract operation case
        // short-circuits.
        specificOperation = null;

        // A null abstract operation, an unknown entity or a missing conversion all end in the null
        // return at the bottom.
        if (abstractOperation != null &&
            this.modelRegistry.TryGetSemanticEntity(semanticEntityId, out var entity) &&
            entity!.TryGetOperationConversion(abstractOperation.Key, out specificOperation))
        {
            var assignment = new OperationAssignment
            {
                Key = specificOperation!.Operation.Id
            };

            // Inputs with no converter mapped for this abstract operation key are left out of the
            // assignment.
            foreach (var input in specificOperation.InputsDict.Values)
            {
                if (input.InheritedOperationIdAndConverterMap != null &&
                    input.InheritedOperationIdAndConverterMap.TryGetValue(abstractOperation.Key, out var operationArgConverter))
                {
                    // GetArgConversionInputs yields at most one value, so the count check below
                    // passes only for a converter with exactly one mapping argument whose value
                    // was supplied. For example, a converter with two arguments gives 1 against 2.
                    var conversionInputs = this.GetArgConversionInputs(abstractOperation, operationArgConverter!);
                    if (conversionInputs.Count == operationArgConverter!.MappingFunctionArguments.Count)
                    {
                        var convertedValue = this.conversionEngine.ExecuteFunction(operationArgConverter.Converter, conversionInputs.ToArray());
                        assignment.Inputs.Add(input.Input.Name, convertedValue);
                    }
                    else if (!input.Input.Optional)
                    {
                        // A single required input that cannot be converted discards the whole
                        // assignment.
                        return null;
                    }
                }
            }

            return assignment;
        }

        return null;
    }

    /// <summary>
    /// Differs from ToSpecificOperation in three ways: an unsupplied first argument skips the input
    /// even if it is required, extra mapping arguments are filled from deviceProperties, and a null
    /// converter result falls back to the raw value.
    /// </summary>
    public OperationAssignment ToSpecificOperationUsingDeviceProperty(string semanticEntityId, OperationAssignment abstractOperation, Dictionary<string, string> deviceProperties, out ISemanticEntityOperation specificOperation)
    {
        specificOperation = null;
        if (abstractOperation != null &&
            this.modelRegistry.TryGetSemanticEntity(semanticEntityId, out var entity) &&
            entity!.TryGetOperationConversion(abstractOperation.Key, out specificOperation))
        {
            var assignment = new OperationAssignment
            {
                Key = specificOperation!.Operation.Id
            };

            foreach (var input in specificOperation.InputsDict.Values)
            {
                if (input.InheritedOperationIdAndConverterMap != null &&
                    input.InheritedOperationIdAndConverterMap.TryGetValue(abstractOperation.Key, out var operationArgConverter))
                {
                    var conversionInputs = this.GetArgConversionInputs(abstractOperation, operationArgConverter!);
                    // An empty list means the abstract operation did not supply the first mapping
                    // argument's value.
                    if (!conversionInputs.Any())
                    {
                        continue;
                    }

                    // Null here means a required input whose named-argument count did not match.
                    // Exceptions thrown by the helper for a missing device property propagate to
                    // the caller.
                    conversionInputs = GetConverterInputsUsingDeviceState(conversionInputs, operationArgConverter, input, deviceProperties);
                    if (conversionInputs == null)
                    {
                        return null;
                    }

                    var convertedValue = conversionEngine.ExecuteFunction(operationArgConverter.Converter, conversionInputs.ToArray());
                    if (convertedValue == null)
                    {
                        // When conversion yields null, the first raw value is passed through
                        // unchanged, or "" if that value is null.
                        assignment.Inputs.Add(input.Input.Name, conversionInputs.First() ?? "");
                    }
                    else
                    {
                        assignment.Inputs.Add(input.Input.Name, convertedValue);
                    }
                }
            }

            return assignment;
        }

        return null;
    }

    /// <summary>
    /// Receives the single value from GetArgConversionInputs. For example, with arguments [{Name:
    /// "level"}, {Name: "", DatapointReference: "brightness"}] and input ["50"], the named count is
    /// 1, so "brightness" is looked up and the result is ["50", "80"] when the device reports 80.
    /// </summary>
    private List<string> GetConverterInputsUsingDeviceState(
        List<string> conversionInputs, 
        IOperationConverter operationConverter, 
        IEntityOperationInput input, 
        Dictionary<string, string> deviceProperties)
    {
        // With one input in hand, this passes only when exactly one mapping argument has a
        // non-empty name; otherwise optional inputs keep the single value and required ones return
        // null.
        if (conversionInputs.Count != operationConverter.MappingFunctionArguments.Where(x => !string.IsNullOrEmpty(x.Name)).Count())
        {
            return input.Input.Optional
                ? conversionInputs
                : null;
        }

        // A single argument needs no device state.
        if (operationConverter.MappingFunctionArguments.Count <= 1)
        {
            return conversionInputs;
        }

        // Only the last argument is read from device state, so with three arguments the list ends
        // up with two values.
        var property = operationConverter.MappingFunctionArguments.Last();
        if(property == null)
        {
            Log.Error("Tried to find property {OperationInput} in argument converter but failed: using provided value", property);
            throw new Exception($"Tried to find property {property} in argument converter but failed: using provided value");
        }

        // Keyed by the argument's DatapointReference; a missing device value throws instead of
        // returning null.
        if (!deviceProperties.TryGetValue(property.DatapointReference, out var value))
        {
            Log.Error("Tried to find property {OperationInput} in argument converter but failed", property);
            throw new Exception($"Tried to find property {property} in argument converter but failed");
        }

        try
        {
            conversionInputs.Add(value);
        }
        catch
        {
            Log.Error("Failed to add converter for {OperationInput}", property);
            throw new Exception($"Failed to add converter for {property}");
        }
        
        // The same list instance passed in is extended and returned.
        return conversionInputs;
    }

    /// <summary>
    /// Returns all the Hide Operations in a semantic entity
    /// </summary>
    public bool TryGetHideOperations(string semanticEntityId, out IEnumerable<ISemanticOperation> operations)
    {
        // Relies on GetSemanticEntity returning null for an unknown id.
        var entity = GetSemanticEntity(semanticEntityId);
        if (entity == null)
        {
            Log.Error("Semantic entity id not found: {SemanticEntityId}", semanticEntityId);
            operations = null!;
            return false;
        }

        // Lazy query: the HideCondition filter runs when the caller enumerates it, not here.
        operations = entity
            .GetOperations()
            .Select(o => o.Operation)
            .Where(o => o.HideCondition != null);

        return true;
    }

    /// <summary>
    /// Returns all the Hide Properties in a semantic entity
    /// </summary>
    public bool TryGetHideProperties(string semanticEntityId, out IEnumerable<ISemanticProperty> properties)
    {
        var entity = GetSemanticEntity(semanticEntityId);
        if (entity == null)
        {
            Log.Error("Semantic entity id not found: {SemanticEntityId}", semanticEntityId);
            properties = null!;
            return false;
        }

        properties = entity
            .GetProperties()
            .Select(o => (o.Property))
            .Where(o => o.HideCondition != null);

        return true;
    }

    public bool TryGetSemanticTypeProperties(string semanticEntityId, out IEnumerable<ISemanticProperty> properties)
    {
        var entity = GetSemanticEntity(semanticEntityId);
        if (entity == null)
        {
            Log.Error("Semantic entity id not found: {SemanticEntityId}", semanticEntityId);
            properties = null!;
            return false;
        }

        // Keeps only properties whose SemanticType is something other than None.
        properties = entity
            .GetProperties()
            .Select(o => (o.Property))
            .Where(o => o.SemanticType != SemanticType.None);

        return true;
    }

    /// <summary>
    /// returns a bool on whether a semantic entity has an xml path that is valid
    /// </summary>
    public bool TryGetSemanticObjectFromXmlPath(string xmlFilePath)
    {
        // Same steps as TryLoadSemanticModelsFromXmlFile, so a successful call also adds the
        // file's entities to the registry.
        if (!this.xmlIncludeResolver.TryResolveXmlFile(xmlFilePath, out var xmlDocument))
        {
            Log.Error("Failed to resolve xmlIncludes");
            return false;
        }

        return this.TryLoadSemanticModels(xmlDocument!);
    }

    /// <summary>
    /// Returns list of device properties required when no arguments are provided during ToSpecificOperation {specific:operation:id}
    /// </summary>
    public IEnumerable<string> GetConversionInputsUsingDeviceProperties(string entityId, OperationAssignment operation, IEnumerable<string> providedArguments)
    {
        var deviceProperties = new List<string>();
        var specificOperation = GetSemanticEntity(entityId);
        // The boolean result and the entity lookup are not checked before use.
        specificOperation!.TryGetOperationConversion(operation.Key, out var entityOperation);

        // Device property ids are gathered only when the entity operation reports that the
        // provided arguments use device state.
        if (entityOperation!.AnyArgsUsingDeviceStatePropertyForConversions(providedArguments))
        {
            foreach (var input in entityOperation.InputsDict.Values)
            {
                if (input.InheritedOperationIdAndConverterMap == null)
                {
                    continue;
                }

                foreach (var inheritedOperationIdAndConverterKVPair in input.InheritedOperationIdAndConverterMap)
                {
                    var operationInput = inheritedOperationIdAndConverterKVPair.Value;
                    // Skip(1) drops the first mapping argument, whose value comes from the
                    // abstract operation's inputs. Every inherited operation in the map
                    // contributes, not only operation.Key, and duplicates are kept.
                    deviceProperties.AddRange(operationInput.MappingFunctionArguments.Skip(1).Select(x => x.DatapointReference));
                }
            }
        }

        return deviceProperties;
    }

    /// <summary>
    /// Loads Firmware Interpreters from directory
    /// </summary>
    public bool LoadInterpreters(string directory)
    {
        // Passed straight to the firmware interpreter engine; its result is returned unchanged.
        return this.firmwareInterpreterEngine.LoadDirectory(directory);
    }

    /// <summary>
    /// Use the loaded Firmware Interpreters to Interpret a firmware file and get metadata
    /// </summary>
    public FirmwareMetadata InterpretFirmware(string fileName, byte[] fileBytes)
    {
        return this.firmwareInterpreterEngine.InterpretFirmware(fileName, fileBytes);
    }

    /// <summary>
    /// Validates a version using the version regular expression of a firmware interpreter
    /// </summary>
    public bool ValidateFirmwareVersion(string version, string interpreterName)
    {
        return this.firmwareInterpreterEngine.ValidateFirmwareVersion(version, interpreterName);
    }
    
    /// <summary>
    /// Compares to versions using a firmware interpreter
    /// </summary>
    public int CompareFirmwareVersions(string deviceStateFirmwareVersion, string firmwareFileVersion, IFirmwareInterpreter interpreter)
    {
        // The returned integer is whatever the interpreter engine's comparison produces.
        return this.firmwareInterpreterEngine.CompareFirmwareVersions(deviceStateFirmwareVersion, firmwareFileVersion, interpreter);
    }

    /// <summary>
    /// Returns zero or one value: the abstract input named by the converter's first mapping
    /// argument. First throws if the converter has no mapping arguments.
    /// </summary>
    private List<string> GetArgConversionInputs(OperationAssignment abstractOperation, IOperationConverter operationConverter)
    {
        var conversionInputs = new List<string>();

        if (!abstractOperation.Inputs.TryGetValue(operationConverter.MappingFunctionArguments.First().Name, out var value))
        {
            Log.Warning("Failed to find value for input:{Name} for operation:{AbstractOperationKey}", operationConverter.MappingFunctionArguments.First().Name, abstractOperation.Key);
            // An empty list signals the missing value; ToSpecificOperation treats it by the
            // input's Optional flag, while the device-property variant skips the input.
            return conversionInputs;
        }

        conversionInputs.Add(value!);

        return conversionInputs;
    }

    /// <summary>
    /// Load all the semantic entities from an xml document. The xml contains the semantic definitions.
    /// </summary>
    /// <returns>true if success false otherwise</returns>
    private bool TryLoadSemanticModels(XmlDocument xmlDocument)
    {
        // Discards the domain for callers that only need success or failure.
        return this.TryLoadSemanticModels(xmlDocument, out _);
    }

    /// <summary>
    /// Load all the semantic entities from an xml document and create a domain. The xml contains the semantic definitions.
    /// </summary>
    /// <returns>true if success false otherwise</returns>
    private bool TryLoadSemanticModels(XmlDocument xmlDocument, out Domain domain)
    {
        domain = null;
        // The resolved document is turned back into text through OuterXml, because
        // Domain.Deserialize takes a string.
        if (!Domain.Deserialize(xmlDocument.OuterXml, out domain, out var ex))
        {
            Log.Error(ex, "Failed to deserialize semantic model xml");
            return false;
        }

        // Initialization runs after deserialization; failing here returns false before the
        // registry is touched.
        if (!domain.Initialize())
        {
            Log.Error("Failed to parse semantic model: ");
            return false;
        }

        try
        {
            // Both engines are handed to the registry along with the domain; any exception becomes
            // false, logged with the domain id.
            this.modelRegistry.AddEntitiesFromDomain(this.conversionEngine, this.firmwareInterpreterEngine, domain);
        }
        catch (Exception ex2)
        {
            Log.Error(ex2, "Failed to load Semantic Entities from domain:{DomainId}", domain.id);
            return false;
        }

        return true;
    }
}
