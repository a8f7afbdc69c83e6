using Dratavo.Connect.SemanticEngine.Assignments;
using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Conversions.Interpreters;
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Operations;
using Dratavo.Connect.SemanticEngine.Parser;
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Connect.SemanticEngine
{
    /// <summary>
    /// Public entry point for loading models, converters and firmware interpreters and for querying
    /// and converting entities.
    /// </summary>
    public interface ISemanticEngine
    {
        /// <summary>
        /// Loads assemblies with the .dll extension from a specified directory
        /// containing classes with injected conversion logic.
        /// </summary>
        bool LoadConverters(string directory);

        /// <summary>
        /// Loads an assembly from a given file path containing
        /// classes with injected conversion logic.
        /// </summary>
        bool LoadConverter(string file);

        /// <summary>
        /// Load an XML for semantic models from string.
        /// </summary>
        /// <param name="xml">XML-formatted string to load</param>
        /// <returns>True if xml string is successfully loaded.False when there was a parsing error.</returns>
        bool TryLoadSemanticModelsFromXmlString(string xml);

        /// <summary>
        /// Load an XML file for the semantic models from a provided path.
        /// Typically, semantic XML files have the .dsp extension.
        /// </summary>
        /// <param name="xmlFilePath">Path to the file</param>
        /// <returns>True if file successfully loaded. False when there was a parsing error.</returns>
        bool TryLoadSemanticModelsFromXmlFile(string xmlFilePath);

        /// <summary>
        /// Load an XML file for the semantic models from a provided path.
        /// Typically, semantic XML files have the .dsp extension.
        /// </summary>
        /// <param name="xmlFilePath">Path to the file</param>
        /// <param name="domain">When the method succeeds, contains the loaded domain information from the input file.</param>
        /// <returns>True if file successfully loaded. False when there was a parsing error.</returns>
        bool TryLoadSemanticModelsFromXmlFile(string xmlFilePath, out Domain domain);

        /// <summary>
        /// Load an XML file for the semantic models from a provided path.
        /// Typically, semantic XML files have the ".dsp" extension.
        /// </summary>
        /// <param name="xmlDirectory">Directory containing files to process. For example: @"c:\dir"</param>
        /// <param name="extension">OPTIONAL. Specific file extension to search for in xml directory. For example: ".txt"  Default value is: ".dsp".</param>
        /// <param name="option">
        /// one of the enumeration values that specifies whether the operation should
        /// include only the current directory or should include all subdirectories.The default value is
        /// System.IO.SearchOption.TopDirectoryOnly.
        /// </param>
        /// <returns>True if xml file content successfully loaded to the semantic engine </returns>
        bool TryLoadSemanticModelsFromDirectory(string xmlDirectory, string extension, SearchOption option);

        /// <summary>
        /// Get semantic entity with given id.
        /// </summary>
        /// <param name="id">Id of a semantic entity</param>
        /// <returns>Semantic Entity with the given id. Null if given id is not defined. </returns>
        ISemanticEntity GetSemanticEntity(string id);

        /// <summary>
        /// Get all semantic entities.
        /// </summary>
        IEnumerable<ISemanticEntity> GetSemanticEntities();

        /// <summary>
        /// Get all operations for a given semantic entity.
        /// </summary>
        IEnumerable<ISemanticEntityOperation> GetSemanticOperations(string id);

        /// <summary>
        /// Get semantic operation whose id is defined as <paramref name="operationId"/>.
        /// </summary>
        /// <returns>Semantic operation corresponding to the provided id. Null if given id is not defined.</returns>
        ISemanticOperation GetOperation(string operationId);

        /// <summary>
        /// Get domain property whose id is defined as <paramref name="propertyId"/>
        /// </summary>
        /// <returns>Semantic property corresponding to the provided id. Null if given id is not defined.</returns>
        ISemanticProperty GetProperty(string propertyId);

        /// <summary>
        /// Get all entities that are derived by <paramref name="entityId"/>
        /// </summary>
        /// <param name="entityId">Id of an entity to query derived entities</param>
        /// <returns>All descendants of the given entity, including itself.</returns>
        IEnumerable<ISemanticEntity> GetAllDerivedEntities(string entityId);

        /// <summary>
        /// Get all entities that derive <paramref name="entityId"/>
        /// </summary>
        /// <param name="entityId">Id of an entity to query ancestry entities</param>
        /// <returns>All ancestors of the given entity.</returns>
        IEnumerable<ISemanticEntity> GetAllAncestorEntities(string entityId);

        /// <summary>
        /// Get all parents entities that are defined directly derived by <paramref name="entityId"/>
        /// </summary>
        /// <param name="entityId">Id of the entity to query parent entities</param>
        /// <returns>All immediate parents of the given entity.</returns>
        IEnumerable<ISemanticEntity> GetParentEntities(string entityId);

        /// <summary>
        /// Get all converted properties using <paramref name="updatedPropertyIds"/> and <paramref name="propertyAssignment"/>.
        /// </summary>
        /// <param name="semanticEntityId">
        /// Semantic entity id
        /// This semantic entity can have implementation of one ore more conversions (declared as conversions) with
        /// abstract or device specific property ids, which will be invoked depending on param: updatedPropertyIds.
        /// </param>
        /// <param name="updatedPropertyIds">updated abstract or device specific property ids to reevaluate conversions</param>
        /// <param name="propertyAssignment">
        /// Collection of property with value to be used for conversion implementations.
        /// Key: PropertyId, Value: Property value
        /// </param>
        IEnumerable<PropertyAssignment> ExecutePropertyConversions(string semanticEntityId, List<string> updatedPropertyIds, Dictionary<string, string> propertyAssignment);

        /// <summary>
        /// Get a device specific operation from an abstract operation.
        /// </summary>
        /// <param name="semanticEntityId">
        /// Semantic entity id
        /// This semantic entity can have implementation of one ore more conversions (declared as "conversions") with
        /// abstract or device specific property ids.
        /// </param>
        /// <param name="abstractOperation">
        /// The inherited operation assignment which will be used to find out its device specific operation assignment.
        /// </param>
        /// <param name="specificOperation">
        /// Out parameter containing a device specific semantic operation.
        /// Null if entity does not have any operation with abstract operation id.
        /// </param>
        OperationAssignment ToSpecificOperation(string semanticEntityId, OperationAssignment abstractOperation, out ISemanticEntityOperation specificOperation);

        /// <summary>
        /// Get a device specific operation from an abstract operation, using the device properties as the operation inputs.
        /// </summary>
        /// <param name="semanticEntityId">
        /// Semantic entity id.
        /// This semantic entity can have implementation of one ore more conversions (declared as "conversions") with
        /// abstract or device specific property ids.
        /// </param>
        /// <param name="abstractOperation">
        /// The inherited operation assignment which will be used to find out its device specific operation assignment.
        /// </param>
        /// <param name="deviceProperties">
        /// Device specific properties as input containing property values. Key: Property Id, Value: Property Value.
        /// </param>
        /// <param name="specificOperation">
        /// Out parameter containing a device specific semantic operation.
        /// Null if entity does not have any operation with abstract operation id and cannot be mapped with the given assignments.
        /// </param>
        OperationAssignment ToSpecificOperationUsingDeviceProperty(string semanticEntityId, OperationAssignment abstractOperation, Dictionary<string, string> deviceProperties, out ISemanticEntityOperation specificOperation);

        /// <summary>
        /// Given a converted operation id from an abstract operation, try get device specific operation id.
        /// </summary>
        /// <param name="entityId">Semantic entity id</param>
        /// <param name="inheritedOperationId">Operation id that will be evaluated to a specific operation id</param>
        /// <param name="specificActionId">Contains the specific operation id if any</param>
        /// <returns>False if the entity does not have the given inheritedOperationId or entity has no specialized version / false if specialized action was found</returns>
        bool TryGetSpecificOperationId(string entityId, string inheritedOperationId, out string specificActionId);

        /// <summary>
        /// Given device specific property ids, get all conversion derived from abstract properties for each entity conversion.
        /// </summary>
        /// <param name="semanticEntityId">Entity id to get its conversions</param>
        /// <param name="fromPropertyIds">List of device specific property ids to compare against entity.conversion.FromProperty</param>
        /// <returns>
        /// Collection of Property IDs or, Operation id if a conversion entity contains an operation in the "from" field
        /// </returns>
        IEnumerable<string> GetConversionAbstractPropertyIds(string semanticEntityId, List<string> fromPropertyIds);

        /// <summary>
        /// Using the String from the text field, originally from the XML file loaded into the engine
        /// Create a semantic object from this text, an example of this is derived_operations
        /// </summary>
        /// <param name="xmlString">xmlString to parse a semantic object from</param>
        /// <returns>True if object has been added</returns>
        bool TryGetSemanticObjectFromXmlPath(string xmlString);

        /// <summary>
        /// Get operations in a semantic entity which has "hide" attribute, or includes "ishidden" in the conversion logic
        /// </summary>
        /// <param name="semanticEntityId">Semantic entity id to check for hidden operations</param>
        /// <param name="operations">Collection of semantic operations which has "hide" or "ishidden" criteria</param>
        /// <returns>true if any of the operation in the collection has hide criteria</returns>
        bool TryGetHideOperations(string semanticEntityId, out IEnumerable<ISemanticOperation> operations);

        /// <summary>
        /// Get properties that has hidden criteria
        /// </summary>
        /// <param name="semanticEntityId">Semantic entity id to check for hidden properties</param>
        /// <param name="properties">Collection of semantic properties which has "hide" or "ishidden" criteria</param>
        /// <returns>true if any of the property in the collection has hide criteria</returns>
        bool TryGetHideProperties(string semanticEntityId, out IEnumerable<ISemanticProperty> properties);

        /// <summary>
        /// Get properties that has only "type" attribute.
        /// Type attribute occurs in SemanticEntity.AbstractDataPoint and SemanticEntity.DomainDataPoint
        /// </summary>
        /// <param name="semanticEntityId">Semantic entity id to check for type properties</param>
        /// <param name="properties">Collection of semantic properties which has "type" attribute only to it</param>
        /// <returns>true if any of the property in the collection has attribute type only</returns>
        bool TryGetSemanticTypeProperties(string semanticEntityId, out IEnumerable<ISemanticProperty> properties);

        /// <summary>
        /// Gets the input ids in conversion when the operation is to be executed.
        /// </summary>
        /// <param name="entityId">Semantic entity id to get conversion</param>
        /// <param name="operation">The abstract operation with arguments</param>
        /// <param name="providedArguments">Properties that are required when executing operation</param>
        /// <returns>A list of conversion Ids to that will be used</returns>
        IEnumerable<string> GetConversionInputsUsingDeviceProperties(string entityId, OperationAssignment operation, IEnumerable<string> providedArguments);

        /// <summary>
        /// Loads the interpreters located in the path provided.
        /// </summary>
        /// <param name="directory">The directory where the interpreters are located.</param>
        /// <returns>true if the interpreters has been successfully loaded.</returns>
        bool LoadInterpreters(string directory);

        /// <summary>
        /// Interpret firmware via the interpreter loaded into the semantic engine.
        /// </summary>
        /// <param name="fileName">Firmware file path.</param>
        /// <param name="fileBytes">Firmware file byte data.</param>
        /// <returns><see cref="FirmwareMetadata"/> with the interpreted firmware file if it passes validation, otherwise an empty instance of <see cref="FirmwareMetadata"/>.</returns>
        FirmwareMetadata InterpretFirmware(string fileName, byte[] fileBytes);

        /// <summary>
        /// Validates the firmware version by validating against a specific regexes. 
        /// </summary>
        /// <param name="version">Firmware version.</param>
        /// <param name="interpreterName">Name of the <see cref="IFirmwareInterpreter"/>.</param>
        /// <returns>True if the firmware version is valid.</returns>
        bool ValidateFirmwareVersion(string version, string interpreterName);

        /// <summary>
        /// Compare the firmware version from the device state with the interpreted firmware version.
        /// </summary>
        /// <param name="deviceStateFirmwareVersion">Firmare version from the device state.</param>
        /// <param name="firmwareFileVersion">Firmware version from the firmware file.</param>
        /// <param name="interpreter"><see cref="IFirmwareInterpreter"/> used to interpret the firmware file.</param>
        /// <returns>
        /// 0   -> Versions are identical
        /// 1   -> FirmwareInterpreterMetadata version is greater than the device version
        /// -1  -> FirmwareInterpreterMetadata version is less than the device version.
        /// </returns>
        int CompareFirmwareVersions(string deviceStateFirmwareVersion, string firmwareFileVersion, IFirmwareInterpreter interpreter);
    }
}
