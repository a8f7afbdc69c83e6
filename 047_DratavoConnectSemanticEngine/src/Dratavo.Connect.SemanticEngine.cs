/*
 * Wraps a model registry, a conversion engine, an XML include resolver and a firmware interpreter
 * engine behind one facade. Model XML enters through the load methods. They resolve includes
 * first, then deserialize, initialize and register a Domain in the registry. The query and
 * conversion methods then read entities, operations and properties back from that registry.
 * Conversion methods turn abstract property and operation assignments into specific ones by
 * passing input values to converter functions run by the conversion engine. When an id is not
 * found, most methods log an error and return null, false or an empty sequence; the device-state
 * conversion path can throw instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Serilog;
using Dratavo.Connect.SemanticEngine.Assignments;
using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Conversions.Interpreters;
using Dratavo.Connect.SemanticEngine.Inclusions;
using Dratavo.Connect.SemanticEngine.Model;
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Models.Converters;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Operations;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine;

/// <summary>
/// Holds no model state of its own: every loaded entity lives in the injected registry, so all
/// instances sharing a registry see the same models.
/// </summary>
internal class SemanticEngine : ISemanticEngine
{
    private readonly IModelRegistry modelRegistry;

    private readonly IConversionEngine conversionEngine;

    private readonly IXmlIncludeResolver xmlIncludeResolver;

    private readonly IFirmwareInterpreterEngine firmwareInterpreterEngine;

    /// <summary>
    /// Internal, so callers outside the assembly get instances through SemanticEngineFactory, which
    /// wires the shared collaborators.
    /// </summary>
    internal SemanticEngine(IModelRegistry modelRegistry,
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
    /// The logger is tagged with the declaring type, found through reflection on the static
    /// initializer, so every log entry from this class carries that source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()
        .DeclaringType);

    public bool LoadConverters(string directory)
    {
        return conversionEngine.LoadConverters(directory);
    }

    public bool LoadConverter(string file)
    {
        return conversionEngine.LoadConverter(file);
    }

    /// <summary>
    /// Include resolution must succeed before deserialization, because the model loader only
    /// receives the fully merged XmlDocument.
    /// </summary>
    public bool TryLoadSemanticModelsFromXmlString(string xml)
    {
        bool success = xmlIncludeResolver.TryResolveXmlString(xml, out var xmlDocument);

        if (!success)
        {
            Log.Error("Failed to resolve xmlIncludes");
            return false;
        }

        return TryLoadSemanticModels(xmlDocument);
    }

    public bool TryLoadSemanticModelsFromXmlFile(string xmlFilePath)
    {
        bool success = xmlIncludeResolver.TryResolveXmlFile(xmlFilePath, out var xmlDocument);

        if (!success)
        {
            Log.Error("Failed to resolve xmlIncludes");
            return false;
        }

        return TryLoadSemanticModels(xmlDocument);
    }

    /// <summary>
    /// Same path as the single-argument overload, but also hands back the Domain that was
    /// deserialized, so the caller can inspect it.
    /// </summary>
    public bool TryLoadSemanticModelsFromXmlFile(string xmlFilePath, out Domain domain)
    {
        domain = null;
        bool success = xmlIncludeResolver.TryResolveXmlFile(xmlFilePath, out var xmlDocument);

        if (!success)
        {
            Log.Error("Failed to resolve xmlIncludes");
            return false;
        }

        return TryLoadSemanticModels(xmlDocument, out domain);
    }

    /// <summary>
    /// Each matching file is loaded independently. A file that fails is logged and skipped, and the
    /// loop continues, so true means the directory was enumerated, not that every file loaded.
    /// False comes only from a missing directory or an exception during enumeration.
    /// </summary>
    public bool TryLoadSemanticModelsFromDirectory(string xmlDirectory, string extension, SearchOption option)
    {
        try
        {
            if (!Directory.Exists(xmlDirectory))
            {
                Log.Error("{XmlDirectory} is not valid directory!", xmlDirectory);
                return false;
            }

            foreach (string file in Directory.GetFiles(xmlDirectory, extension, option))
            {
                bool success = TryLoadSemanticModelsFromXmlFile(file);

                if (!success)
                {
                    Log.Error("Failed to load semantic model xml: {File}", file);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to process semantic model definitions.");
            return false;
        }
    }

    /// <summary>
    /// Turns the registry's Try pattern into a nullable result; the Try* methods below that need an
    /// entity test for null through this method.
    /// </summary>
    public ISemanticEntity GetSemanticEntity(string id)
    {
        bool found = modelRegistry.TryGetSemanticEntity(id, out var entity);

        if (!found)
        {
            return null;
        }

        return entity;
    }

    public IEnumerable<ISemanticEntity> GetSemanticEntities()
    {
        return modelRegistry.GetSemanticEntities();
    }

    public IEnumerable<ISemanticEntityOperation> GetSemanticOperations(string semanticId)
    {
        // Returns an empty sequence when no entity has this id.
        return GetSemanticEntities().FirstOrDefault(x => x.Id == semanticId)?.GetOperations() ??
               Enumerable.Empty<ISemanticEntityOperation>();
    }

    public ISemanticOperation GetOperation(string operationId)
    {
        // The success flag is ignored, so the caller gets whatever the registry writes to the out
        // value when the id is unknown.
        modelRegistry.TryGetSemanticOperation(operationId, out var operation);
        return operation;
    }

    public ISemanticProperty GetProperty(string propertyId)
    {
        modelRegistry.TryGetSemanticProperty(propertyId, out var property);
        return property;
    }

    /// <summary>
    /// The child walk is materialized with ToList, so later registry changes do not alter the
    /// returned list.
    /// </summary>
    public IEnumerable<ISemanticEntity> GetAllDerivedEntities(string entityId)
    {
        if (!modelRegistry.TryGetSemanticNode(entityId, out var node))
        {
            Log.Error("Semantic entity id not found: {EntityId}", entityId);
            return new List<ISemanticEntity>();
        }

        // Gets all derived entities of the provided node
        IEnumerable<ISemanticEntity> derivedEntities =
            SemanticNode.GetAllChildNodes(node).Select(child => child.Entity).ToList();

        return derivedEntities;
    }

    /// <summary>
    /// Ancestors come from the entity object itself, while derived and parent entities below come
    /// from the registry's node graph.
    /// </summary>
    public IEnumerable<ISemanticEntity> GetAllAncestorEntities(string entityId)
    {
        if (!modelRegistry.TryGetSemanticEntity(entityId, out var entity))
        {
            Log.Error("Semantic entity id not found: {EntityId}", entityId);
            return new List<ISemanticEntity>();
        }

        IEnumerable<ISemanticEntity> result = entity.GetAllAncestorEntities();

        return result;
    }

    public IEnumerable<ISemanticEntity> GetParentEntities(string entityId)
    {
        if (!modelRegistry.TryGetSemanticNode(entityId, out var node))
        {
            Log.Error("Semantic node id not found: {EntityId}", entityId);
            return new List<ISemanticEntity>();
        }

        // This Select is lazy: Parents is read when the caller enumerates the result, not at this
        // point.
        IEnumerable<ISemanticEntity> parentEntities = node.Parents.Select(x => x.Entity);

        return parentEntities;
    }

    public bool TryGetSpecificOperationId(string entityId, string inheritedOperationId, out string specificActionId)
    {
        // On any miss the out value stays string.Empty, never null.
        specificActionId = string.Empty;

        bool found = modelRegistry.TryGetSemanticEntity(entityId, out var entity);

        // The entity's operation conversion maps an inherited (abstract) operation id to the
        // entity's own specific operation.
        if (found && entity.TryGetOperationConversion(inheritedOperationId, out var specificOperation))
        {
            specificActionId = specificOperation.Operation.Id;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the to-property ids of every converter whose inputs include any of the given
    /// from-property ids; the sequence is evaluated lazily on enumeration.
    /// </summary>
    public IEnumerable<string> GetConversionAbstractPropertyIds(string semanticEntityId, List<string> fromPropertyIds)
    {
        bool found = modelRegistry.TryGetSemanticEntity(semanticEntityId, out var semanticEntity);

        if (!found)
        {
            Log.Error("Semantic entity id not found: {SemanticEntityId}", semanticEntityId);
            return new List<string>();
        }

        return semanticEntity.GetPropertyConvertersByFromPropertyIds(fromPropertyIds)
            .Select(x => x.ToPropertyId);
    }

    public IEnumerable<PropertyAssignment> ExecutePropertyConversions(string semanticEntityId,
        List<string> updatedPropertyIds,
        Dictionary<string, string> propertyAssignment)
    {
        var result = new List<PropertyAssignment>();
        bool found = modelRegistry.TryGetSemanticEntity(semanticEntityId, out var semanticEntity);

        if (!found)
        {
            Log.Error("Semantic entity id not found: {SemanticEntityId}", semanticEntityId);
            return result;
        }

        // A converter runs only when every one of its from-properties has a value in
        // propertyAssignment. The value does not have to be among updatedPropertyIds.
        foreach (var propertyConverter in semanticEntity.GetPropertyConvertersByFromPropertyIds(updatedPropertyIds))
        {
            Log.Debug("Try get abstract property value for {PropertyConverterToPropertyId}",
                propertyConverter.ToPropertyId);

            var inputValues = new List<string>();

            foreach (string fromPropertyId in propertyConverter.FromPropertyIds)
            {
                bool inputExists = propertyAssignment.TryGetValue(fromPropertyId, out var input);

                if (!inputExists)
                {
                    Log.Error(
                        "Cannot execute property conversion with to-property {PropertyConverterToPropertyId} in semantic entity with id {SemanticEntityId}; the from-property {FromPropertyId} does not exist.",
                        propertyConverter.ToPropertyId,
                        semanticEntityId,
                        fromPropertyId);

                    // Stopping at the first missing input leaves inputValues shorter than
                    // FromPropertyIds, and the count check below then skips this converter.
                    // Example: FromPropertyIds [A, B] with only A assigned gives one value against
                    // two, so no assignment is produced.
                    break;
                }

                inputValues.Add(input);
            }

            // Transform the Property value
            if (inputValues.Count == propertyConverter.FromPropertyIds.Count)
            {
                // Inputs are passed in FromPropertyIds order, which matches the argument order the
                // converter function receives.
                string propertyValue = conversionEngine.ExecuteFunction(propertyConverter.Converter.Converter,
                    inputValues.ToArray());

                var propertyAssignmentFromConverter = new PropertyAssignment
                {
                    Key = propertyConverter.ToPropertyId,
                    Value = propertyValue
                };

                result.Add(propertyAssignmentFromConverter);
            }
        }

        return result;
    }

    /// <summary>
    /// Builds the entity's specific operation from an abstract one. The abstract Key selects the
    /// conversion, and each specific input that has a converter for that key gets its value by
    /// running that converter. A null return means the abstract operation, the entity or the
    /// conversion is missing, or a required input could not be filled.
    /// </summary>
    public OperationAssignment ToSpecificOperation(string semanticEntityId,
        OperationAssignment abstractOperation,
        out ISemanticEntityOperation specificOperation)
    {
        specificOperation = null;

        if (abstractOperation == null)
        {
            return null;
        }

        bool found = modelRegistry.TryGetSemanticEntity(semanticEntityId, out var semanticEntity);

        if (!found)
        {
            return null;
        }

        bool exist = semanticEntity.TryGetOperationConversion(abstractOperation.Key, out specificOperation);

        if (!exist)
        {
            return null;
        }

        var result = new OperationAssignment
        {
            Key = specificOperation.Operation.Id
        };

        // Inputs without a converter for this abstract key are left out of result.Inputs entirely;
        // they are not set to a default.
        foreach (var input in specificOperation.InputsDict.Values)
        {
            IOperationConverter operationConverter = null;
            bool hasConverter = input.InheritedOperationIdAndConverterMap != null &&
                input.InheritedOperationIdAndConverterMap.TryGetValue(abstractOperation.Key, out operationConverter);

            if (!hasConverter)
            {
                continue;
            }

            // GetArgConversionInputs yields at most one value, taken from the first mapping
            // argument. A converter with two mapping arguments therefore gets a count of 1 against
            // 2. That input is skipped if it is optional, and the whole conversion fails if it is
            // required.
            var conversionInputs = GetArgConversionInputs(abstractOperation, operationConverter);

            if (conversionInputs.Count != operationConverter.MappingFunctionArguments.Count)
            {
                if (!input.Input.Optional)
                {
                    return null;
                }

                continue;
            }

            string inputValue = conversionEngine.ExecuteFunction(operationConverter.Converter, conversionInputs.ToArray());

            result.Inputs.Add(input.Input.Name, inputValue);
        }

        return result;
    }

    /// <summary>
    /// Same mapping as ToSpecificOperation, except that converters with further arguments get them
    /// from deviceProperties. It can throw when a device property is missing.
    /// </summary>
    public OperationAssignment ToSpecificOperationUsingDeviceProperty(
        string semanticEntityId,
        OperationAssignment abstractOperation,
        Dictionary<string, string> deviceProperties,
        out ISemanticEntityOperation specificOperation)
    {
        specificOperation = null;

        if (abstractOperation == null)
        {
            return null;
        }

        bool found = modelRegistry.TryGetSemanticEntity(semanticEntityId, out var semanticEntity);

        if (!found)
        {
            return null;
        }

        bool exist = semanticEntity.TryGetOperationConversion(abstractOperation.Key, out specificOperation);

        if (!exist)
        {
            return null;
        }

        var result = new OperationAssignment
        {
            Key = specificOperation.Operation.Id
        };

        foreach (var input in specificOperation.InputsDict.Values)
        {
            IOperationConverter operationConverter = null;
            bool hasConverter = input.InheritedOperationIdAndConverterMap != null &&
                input.InheritedOperationIdAndConverterMap.TryGetValue(abstractOperation.Key, out operationConverter);

            if (!hasConverter)
            {
                continue;
            }

            var conversionInputs = GetArgConversionInputs(abstractOperation, operationConverter);

            // An input whose first mapping argument has no value in the abstract operation is
            // skipped, whether or not it is optional.
            if (!conversionInputs.Any())
            {
                continue;
            }

            // This can return null when required arguments are missing. The method then returns
            // null.
            conversionInputs =
                GetConverterInputsUsingDeviceState(conversionInputs, operationConverter, input, deviceProperties);

            if (conversionInputs == null)
            {
                return null;
            }

            string argResult =
                conversionEngine.ExecuteFunction(operationConverter.Converter, conversionInputs.ToArray());

            // When the converter yields null, the raw first input is used instead, or an empty
            // string if that is null too. Example: input "50" with a null converter result stores
            // "50".
            if (argResult == null)
            {
                result.Inputs.Add(input.Input.Name, conversionInputs.First() ?? "");
            }
            else
            {
                result.Inputs.Add(input.Input.Name, argResult);
            }
        }

        return result;
    }

    /// <summary>
    /// The first value comes from the abstract operation. Only the last mapping argument is then
    /// read from device state, through its DatapointReference, and appended. Example: arguments
    /// [{Name: level}, {DatapointReference: dp1}], level=50, dp1=10 gives ["50", "10"].
    /// </summary>
    private List<string> GetConverterInputsUsingDeviceState(List<string> conversionInputs,
        IOperationConverter operationConverter,
        IEntityOperationInput input,
        Dictionary<string, string> deviceProperties)
    {
        // Only named arguments are counted, because arguments that refer to device datapoints
        // carry no name. They are expected to match the single value already collected.
        bool argsPresent = operationConverter.MappingFunctionArguments.Where(x => !string.IsNullOrEmpty(x.Name))
            .Count() == conversionInputs.Count; // with API args can be null
        // An optional input whose named arguments do not line up is passed through with the values
        // it has. A required one makes the caller return null.
        if (!argsPresent && input.Input.Optional)
        {
            return conversionInputs;
        }

        if (!argsPresent)
        {
            return null;
        }
        
        // With one or no mapping argument there is nothing to fetch from device state.
        if (operationConverter.MappingFunctionArguments.Count <= 1)
        {
            return conversionInputs;
        }

        var lastArg = operationConverter.MappingFunctionArguments.Last();

        if (lastArg == null)
        {
            Log.Error(
                "Tried to find property {OperationInput} in argument converter but failed: using provided value",
                lastArg);
            throw new Exception($"Tried to find property {lastArg} in argument converter but failed: using provided value");
        }

        // Unlike the null returns above, a datapoint reference that is missing from
        // deviceProperties throws, and the exception propagates out of
        // ToSpecificOperationUsingDeviceProperty.
        bool found = deviceProperties.TryGetValue(lastArg.DatapointReference, out string result);
        if (!found)
        {
            Log.Error("Tried to find property {OperationInput} in argument converter but failed", lastArg);
            throw new Exception($"Tried to find property {lastArg} in argument converter but failed");
        }

        try
        {
            conversionInputs.Add(result);
        }
        catch
        {
            Log.Error("Failed to add converter for {OperationInput}", lastArg);
            throw new Exception($"Failed to add converter for {lastArg}");
        }

        return conversionInputs;
    }

    public bool TryGetHideOperations(string semanticEntityId, out IEnumerable<ISemanticOperation> operations)
    {
        var semanticEntity = GetSemanticEntity(semanticEntityId);
        if (semanticEntity == null)
        {
            Log.Error("Semantic entity id not found: {SemanticEntityId}", semanticEntityId);
            operations = null;
            return false;
        }

        // Lazy filter over the entity's operations, keeping only those with a HideCondition; it is
        // evaluated on enumeration.
        operations = semanticEntity.GetOperations().Select(o => o.Operation)
            .Where(o => o.HideCondition != null);
        return true;
    }

    public bool TryGetHideProperties(string semanticEntityId, out IEnumerable<ISemanticProperty> properties)
    {
        var semanticEntity = GetSemanticEntity(semanticEntityId);
        if (semanticEntity == null)
        {
            Log.Error("Semantic entity id not found: {SemanticEntityId}", semanticEntityId);
            properties = null;
            return false;
        }

        properties = semanticEntity.GetProperties().Select(o => o.Property)
            .Where(o => o.HideCondition != null);
        return true;
    }

    public bool TryGetSemanticTypeProperties(string semanticEntityId, out IEnumerable<ISemanticProperty> properties)
    {
        var semanticEntity = GetSemanticEntity(semanticEntityId);
        if (semanticEntity == null)
        {
            Log.Error("Semantic entity id not found: {SemanticEntityId}", semanticEntityId);
            properties = null;
            return false;
        }

        // Keeps only properties whose SemanticType is non-zero.
        properties = semanticEntity.GetProperties().Select(o => o.Property)
            .Where(o => o.SemanticType != 0);
        return true;
    }

    /// <summary>
    /// Performs the same steps as the single-argument TryLoadSemanticModelsFromXmlFile: resolve
    /// includes, then load into the registry.
    /// </summary>
    public bool TryGetSemanticObjectFromXmlPath(string xmlFilePath)
    {
        bool resolved = xmlIncludeResolver.TryResolveXmlFile(xmlFilePath, out var xmlDocument);

        if (!resolved)
        {
            Log.Error("Failed to resolve xmlIncludes");
            return false;
        }

        return TryLoadSemanticModels(xmlDocument);
    }

    /// <summary>
    /// Returns the datapoint references of every mapping argument after the first, across all
    /// inputs, or nothing when no provided argument needs device state. Returns nothing when the
    /// entity or its conversion is unknown.
    /// </summary>
    public IEnumerable<string> GetConversionInputsUsingDeviceProperties(string entityId,
        OperationAssignment operation,
        IEnumerable<string> providedArguments)
    {
        // Every early exit returns the same empty list, so callers cannot tell an unknown entity
        // from a conversion that needs no device state.
        var results = new List<string>();
        var entity = GetSemanticEntity(entityId);
        if (entity == null || !entity.TryGetOperationConversion(operation.Key, out var conversionSemantic))
        {
            return results;
        }

        // Reads references only if at least one provided argument needs a device-state property.
        // The inner loop then collects from every input and every converter, not only from the
        // matching ones.
        if (!conversionSemantic.AnyArgsUsingDeviceStatePropertyForConversions(providedArguments))
        {
            return results;
        }

        foreach (var x in conversionSemantic.InputsDict.Values)
        {
            if (x.InheritedOperationIdAndConverterMap == null)
            {
                continue;
            }

            foreach (var v in x.InheritedOperationIdAndConverterMap.Values)
            {
                // Inputs with a null converter map are skipped above.
                results.AddRange(v.MappingFunctionArguments.Skip(1).Select(x => x.DatapointReference));
            }
        }

        return results;
    }

    public bool LoadInterpreters(string directory)
    {
        return firmwareInterpreterEngine.LoadDirectory(directory);
    }

    public FirmwareMetadata InterpretFirmware(string fileName, byte[] fileBytes)
    {
        return firmwareInterpreterEngine.InterpretFirmware(fileName, fileBytes);
    }

    public bool ValidateFirmwareVersion(string version, string interpreterName)
    {
        return firmwareInterpreterEngine.ValidateFirmwareVersion(version, interpreterName);
    }

    public int CompareFirmwareVersions(string deviceStateFirmwareVersion,
        string firmwareFileVersion,
        IFirmwareInterpreter interpreter)
    {
        return firmwareInterpreterEngine.CompareFirmwareVersions(deviceStateFirmwareVersion, firmwareFileVersion,
            interpreter);
    }

    /// <summary>
    /// Gets the input values used within an operation converters
    /// </summary> 
    private List<string> GetArgConversionInputs(OperationAssignment abstractOperation,
        IOperationConverter operationConverter)
    {
        var argConversionInputs = new List<string>();

        bool found = abstractOperation.Inputs.TryGetValue(
            operationConverter.MappingFunctionArguments.First().Name,
            out var inputValue);

        if (!found)
        {
            Log.Warning("Failed to find value for input:{Name} for operation:{AbstractOperationKey}",
                operationConverter.MappingFunctionArguments.First().Name, abstractOperation.Key);

            return argConversionInputs;
        }

        argConversionInputs.Add(inputValue);

        return argConversionInputs;
    }

    /// <summary>
    /// Discards the Domain so the load paths that return only a flag can share the full loader.
    /// </summary>
    private bool TryLoadSemanticModels(XmlDocument xmlDocument)
    {
        return TryLoadSemanticModels(xmlDocument, out _);
    }

    /// <summary>
    /// Loading runs in three stages: deserialize the merged OuterXml, Initialize the domain, then
    /// register its entities together with the conversion and firmware engines. Each stage must
    /// succeed before the next runs. When a later stage fails, the out domain still holds whatever
    /// Deserialize produced.
    /// </summary>
    private bool TryLoadSemanticModels(XmlDocument xmlDocument, out Domain domain)
    {
        domain = null;
        bool success = Domain.Deserialize(xmlDocument.OuterXml, out domain, out var exception);

        if (!success)
        {
            Log.Error(exception, "Failed to deserialize semantic model xml");
            return false;
        }

        success = domain.Initialize();

        if (!success)
        {
            Log.Error("Failed to parse semantic model: ");
            return false;
        }

        // Registration exceptions are caught and logged here, so callers only see false.
        try
        {
            modelRegistry.AddEntitiesFromDomain(conversionEngine, firmwareInterpreterEngine, domain);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to load Semantic Entities from domain:{DomainId}", domain.id);
            return false;
        }

        return true;
    }
}
