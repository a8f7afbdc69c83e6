using Dratavo.IoT.SemanticEngine.Assignments;
using Dratavo.IoT.SemanticEngine.Conversions.Interpreters;
using Dratavo.IoT.SemanticEngine.Models;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Operations;
using Dratavo.IoT.SemanticEngine.Parser;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dratavo.IoT.SemanticEngine;

/// <summary>
/// This interface enables loading of semantic entities from xml to evaluate semantic entity hierarchy,
/// retrieve operations and their inputs, retrieve properties and make conversions on them.
/// </summary>
public interface ISemanticEngine
{
    /// <summary>
    /// Load all converters from a directory, the pdl conversion function library should be in the given directory.
    /// </summary>
    bool LoadConverters(string directory);

    /// <summary>
    /// Load converters from a given file path only
    /// </summary>
    /// <param name="file">File path for converter</param>
    bool LoadConverter(string file);

    /// <summary>
    /// Try to generate the models once a string is received.
    /// </summary>
    /// <returns>'true' if successfully generated the models</returns>
    bool TryLoadSemanticModelsFromXmlString(string xml);

    /// <summary>
    /// Try to generate the models once given a specific xml file.
    /// </summary>
    /// <param name="xmlFilePath">The relative (absolute) file path for the manifest.</param>
    /// <returns>'true' if successfully generated the models</returns>
    bool TryLoadSemanticModelsFromXmlFile(string xmlFilePath);

    /// <summary>
    /// Try to generate the model from a domain given a specific xml metadata file.
    /// </summary>
    /// <param name="xmlFilePath">The relative (absolute) file path for the domain metadata file.</param>
    /// <param name="domain">Generated domain on success.</param>
    /// <returns>'true' if successfully generated the domain.</returns>
    bool TryLoadSemanticModelsFromXmlFile(string xmlFilePath, out Domain domain);

    /// <summary>
    /// Try to generate the models once given a specific xml file.
    /// </summary>
    /// <param name="xmlDirectory">The directory to search for, in order to load semantic models.</param>
    /// <param name="extension">The xml extension of the metadata file to load.</param>
    /// <param name="option">Should we search directories only, or sub directories as well.</param>
    /// <returns>'true' if successfully generated the models</returns>
    bool TryLoadSemanticModelsFromDirectory(string xmlDirectory, string extension, SearchOption option);

    /// <summary>
    /// Gets the semantic entity using the id.
    /// </summary>
    /// <param name="id">The semantic entity id (device id new in PDL V2)</param>
    /// <returns>'null' if not found, otherwise return the semantic model</returns>
    ISemanticEntity GetSemanticEntity(string id);

    /// <summary>
    /// Get all available Semantic Entities.
    /// </summary>
    /// <returns>The list of all semantic entities.</returns>
    IEnumerable<ISemanticEntity> GetSemanticEntities();

    /// <summary>
    /// Retrieve the merged semantic operations of the entity. This means that
    /// if ISemanticEntity is a Laptop with ID of Laptop and it has an ancestor
    /// Device with ID of Device, then it will contain all operations from both
    /// Device and Laptop but will prioritize the operations from Laptop.
    /// </summary>
    IEnumerable<ISemanticEntityOperation> GetSemanticOperations(string id);

    /// <summary>
    /// Retrieve an operation from the semantic cache.
    /// </summary>
    /// <param name="operationId">The operation to retrieve.</param>
    /// <returns>An operation instance, otherwise null.</returns>
    ISemanticOperation GetOperation(string operationId);

    /// <summary>
    /// Retrieve a property from the semantic cache.
    /// </summary>
    /// <param name="propertyId">The property to retrieve.</param>
    /// <returns>A property instance, otherwise null.</returns>
    ISemanticProperty GetProperty(string propertyId);

    /// <summary>
    /// Retrieve the derived entities using the name as id.
    /// </summary>
    /// <example>
    /// If ISemanticEntity is a Laptop with ID of Laptop and we call GetAllDerivedEntities("Device")
    /// then we will get all entities that is derived from Device that would include Laptop because Laptop is derived from Device.
    /// </example>
    /// <returns>'null' if not found, otherwise returns all the semantic entities</returns>
    IEnumerable<ISemanticEntity> GetAllDerivedEntities(string entityId);

    /// <summary>
    /// Retrieve the ancestor entities using the device Id as id.
    /// </summary>
    /// <example>
    /// If ISemanticEntity is a Laptop and we call GetAllAncestorEntities("Device) then
    /// we will get all entities that is ancestor of the ISemanticEntity (in this case Device)
    /// </example>
    /// <returns>'null' if not found, otherwise returns all the semantic entities</returns>
    IEnumerable<ISemanticEntity> GetAllAncestorEntities(string entityId);

    /// <summary>
    /// Retrieves the parent entities for the ISemanticEntity given Id.
    /// </summary>
    IEnumerable<ISemanticEntity> GetParentEntities(string entityId);

    /// <summary>
    /// Execute the Value in PropertyAssignment list
    /// </summary>
    /// <param name="semanticEntityId">The semantic entity id</param>
    /// <param name="updatedPropertyIds">PropertyId that we are updating currently</param>
    /// <param name="propertyAssignment">List of already converted data points</param>
    /// <returns>List of PropertyAssignment which have ConvertedValue filled after conversions</returns>
    IEnumerable<PropertyAssignment> ExecutePropertyConversions(string semanticEntityId, List<string> updatedPropertyIds, Dictionary<string, string> propertyAssignment);

    /// <summary>
    /// Converts an abstract operation to a specific operation (commonly realized as strategy design pattern)
    /// </summary>
    /// <example>
    /// For example given HP Elite x2 Laptop, ClearDeviceData is an abstract operation implemented by multiple parent entities.
    /// Abstract operation has inputs Retain Applications (bool), Automated (bool), ConfirmationCode (string).
    /// The realizing specific operation is HP ClearDeviceData with inputs called InputRetentionOptions (string), Automated (bool), ConfirmationCode (string).
    /// For such we can see conversions exist such as the abstract operation Retain Applications (bool) -> HP ClearDeviceData InputRetentionOptions (int)
    /// using custom conversion functions loaded from PDL. These conversions are not provided in the Semantic Data Model XML, which leaves them to the PDL module.
    /// </example>
    OperationAssignment ToSpecificOperation(string semanticEntityId, OperationAssignment abstractOperation, out ISemanticEntityOperation specificOperation);

    /// <summary>
    /// Given a semantic entity id, abstract operation Id, and a dictionary of a device context (where entity id is a "developer model" and not a semantic model id!)
    /// make the correct conversions and return 
    /// </summary>
    OperationAssignment ToSpecificOperationUsingDeviceProperty(string semanticEntityId, OperationAssignment abstractOperation, Dictionary<string, string> deviceProperties, out ISemanticEntityOperation specificOperation);

    /// <summary>
    /// Given a semantic entity and an inherited operation, find the specific operation entity operation that the entity can invoke.
    /// </summary>
    bool TryGetSpecificOperationId(string entityId, string inheritedOperationId, out string specificActionId);

    /// <summary>
    /// Given an entity that exists in the semantic model, and the properties that have been updated for this entity (for example the from property array)
    /// return all related abstract properties that we should subscribe to, note that these are not all abstract property that exists in this entity,
    /// only the ones that depends on the properties from the property array, for example, if property v1 is updated and this entity has v1 -> v2, v2 -> v3
    /// only v2 will be returned
    /// </summary>
    IEnumerable<string> GetConversionAbstractPropertyIds(string semanticEntityId, List<string> fromPropertyIds);


    /// <summary>
    /// Try to generate the model once given an xml path (that points to XML string with [contentType]semanticObject[/contentType] [contentValue] [/contentValue]).
    /// This will responsible to unwrap the xml first.
    /// </summary>
    /// <param name="xmlString">The relative (absolute) file path for the manifest.</param>
    /// <returns>'true' if successfully generated the models</returns>
    bool TryGetSemanticObjectFromXmlPath(string xmlString);

    /// <summary>
    /// Get the set of operations that should be hidden from the caller given a semantic entity.
    /// </summary>
    /// <param name="semanticEntityId">The entity to retrieve hidden operations for.</param>
    /// <param name="operations">All operations that should be hidden from this entity.</param>
    /// <returns>False if the entity id cannot be found, otherwise true.</returns>
    bool TryGetHideOperations(string semanticEntityId, out IEnumerable<ISemanticOperation> operations);

    /// <summary>
    /// Get the set of semantic properties that should be hidden from the caller given a semantic entity.
    /// </summary>
    /// <param name="semanticEntityId">The entity to retrieve hidden properties for.</param>
    /// <param name="properties">All properties that should be hidden from this entity.</param>
    /// <returns>False if the entity id cannot be found, otherwise true.</returns>
    bool TryGetHideProperties(string semanticEntityId, out IEnumerable<ISemanticProperty> properties);

    /// <summary>
    /// Get the set of semantic properties that exist on an entity using its semantic id.
    /// </summary>
    /// <param name="semanticEntityId">The entity to retrieve properties for.</param>
    /// <param name="properties">All operations that belong to this entity.</param>
    /// <returns>False if the entity id cannot be found, otherwise true.</returns>
    bool TryGetSemanticTypeProperties(string semanticEntityId, out IEnumerable<ISemanticProperty> properties);

    /// <summary>
    /// Given an entity, property ids and a list of already instantiated properties, return a mapping of the edge conversion from
    /// source to destination.
    /// </summary>
    IEnumerable<string> GetConversionInputsUsingDeviceProperties(string entityId, OperationAssignment operation, IEnumerable<string> providedArguments);

    #region Plug-in Interpreters

    /// <summary>
    /// Load interpreters from a given directory.
    /// </summary>
    /// <param name="directory">Directory containing interpreters</param>
    bool LoadInterpreters(string directory);

    /// <summary>
    /// Use an appropriate firmware interpreter for given firmware file.
    /// </summary>
    /// <param name="fileName">Firmware file name</param>
    /// <param name="fileBytes">Firmware bytes</param>
    /// <returns>Interpreted firmware metadata.</returns>
    /// <exception cref="FileFormatException">No appropriate firmware interpreter exist for this firmware file</exception>
    FirmwareMetadata InterpretFirmware(string fileName, byte[] fileBytes);

    /// <summary>
    /// Given a version, validate it using a specific interpreter.
    /// </summary>
    /// <param name="version">Version to be validated</param>
    /// <param name="interpreterName">Validate using this interpreter</param>
    /// <returns><see langword="true"/> if the version is valid, otherwise <see langword="false"/></returns>
    bool ValidateFirmwareVersion(string version, string interpreterName);

    /// <summary>
    /// Compare two given versions using the firmware interpreter.
    /// </summary>
    /// <param name="deviceStateFirmwareVersion">First firmware version. Mostly coming from e.g. GetDevices API when the device sends its state.</param>
    /// <param name="firmwareFileVersion">Second firmware version. Mostly coming from the firmware file (package).</param>
    /// <param name="interpreter">Firmware interpreter to be used for comparison.</param>
    /// <returns>
    /// <list type="bullet">
    /// <item><see langword="-1"/> when the first version is smaller than the second version;</item>
    /// <item><see langword="0"/> when the versions are equal;</item>
    /// <item><see langword="1"/> when the first version is greater than the second version.</item>
    /// </list>
    /// </returns>
    int CompareFirmwareVersions(string deviceStateFirmwareVersion, string firmwareFileVersion, IFirmwareInterpreter interpreter);

    #endregion
}
