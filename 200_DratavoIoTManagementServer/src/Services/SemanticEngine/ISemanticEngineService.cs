using System.Collections.Generic;
using Dratavo.IoT.Common;
using Dratavo.IoT.SemanticEngine;
using Dratavo.IoT.SemanticEngine.Models;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Hide;
using Dratavo.IoT.SemanticEngine.Models.Operations;
using Dratavo.IoT.SemanticEngine.Conversions;
using Dratavo.IoT.SemanticEngine.Conversions.Interpreters;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Database;
using System;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Services.DeviceFirmware;
using Dratavo.IoT.SemanticEngine.Parser;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Services.SemanticEngine
{
    /// <summary>
    /// The semantic engine interface.
    /// </summary>
    public interface ISemanticEngineService
    {
        /// <summary>
        /// Gets all the entity ids which inherits from the provided entity id including the implicit base entity id.
        /// </summary>
        /// <param name="semanticEntityId">The semantic entity id.</param>
        /// <returns>Returns a list of derived entity ids.</returns>
        IEnumerable<string> GetDerivedEntityIds(string semanticEntityId);

        /// <summary>
        /// Gets a list of parent entity ids for a provided semantic entity id.
        /// </summary>
        /// <param name="semanticEntityId">The semantic entity id.</param>
        /// <returns>Returns list of parent semantic entity ids</returns>
        IEnumerable<string> GetParentEntityIds(string semanticEntityId);

        /// <summary>
        /// Returns the semantic entity which the provided entity id is associated with.
        /// </summary>
        /// <param name="id">The semantic entity id.</param>
        /// <returns>Returns a semantic entity.</returns>
        ISemanticEntity GetSemanticEntity(string id);

        /// <summary>
        /// Determines whether the action should use device properties for conversions.
        /// For entities with parent which converts properties of its parent to use as the entities properties;
        /// these conversions change parents device_property to device_references thus needed to be converted.
        /// </summary>
        /// <param name="entityId">The semantic entity id.</param>
        /// <param name="semanticActionId">The semantic action id.</param>
        /// <returns></returns>
        bool ActionUseDevicePropertyConversion(string entityId, string semanticActionId);

        /// <summary>
        /// Attempts to convert an inherited action that has no convertors using conversion defined in the parent entity action with the same profile id.
        /// </summary>
        /// <param name="semanticEntityId">The semantic entity id.</param>
        /// <param name="action">The action.</param>
        /// <param name="profileAction">The corresponding profile action of the action.</param>
        /// <param name="convertedAction">The converted action if any.</param>
        /// <returns>Returns true if the conversion is applied otherwise returns false.</returns>
        bool TryConvertInheritedAction(string semanticEntityId, Action action, Action profileAction,
            out Action convertedAction);

        /// <summary>
        /// Attempts to convert an inherited action that has device property conversions defined.
        /// </summary>
        /// <param name="semanticEntityId">The semantic entity id.</param>
        /// <param name="inputs">The input arguments of the action.</param>
        /// <param name="action">The action.</param>
        /// <param name="profileAction">The profile action.</param>
        /// <param name="convertedAction">The converted action.</param>
        /// <returns>Returns true if the conversion is applied otherwise returns false.</returns>
        bool TryConvertInheritedActionBasedOnDeviceProperties(string semanticEntityId,
            Dictionary<string, string> inputs, Action action, Action profileAction, out Action convertedAction);

        /// <summary>
        /// Gets the updated properties by converting the the updatedProperties by the semantic device.
        /// It will also add the inherited value to the selected inherited properties if not found in the update.
        /// </summary>
        /// <param name="semanticEntityId">The semantic entity id.</param>
        /// <param name="updatedProperties">The updated properties.</param>
        /// <param name="currentProperties">The current properties.</param>
        /// <param name="profile">The profile.</param>
        /// <returns>Returns a list of inherited property id and value converted by the semantic conversion mappings.</returns>
        List<Tuple<string, string>> GetUpdatedInheritedProperties(string semanticEntityId, Dictionary<string, string> updatedProperties,
            Dictionary<string, string> currentProperties, ProfileRepresentation profile);

        /// <summary>
        /// Loads the converters and semantic models by calling the corresponding method of semantic device with MSMQ related provided input.
        /// </summary>
        void LoadConvertersAndSemanticModels();

        /// <summary>
        /// Loads the device profiles from the semantic models in the database.
        /// </summary>
        Task LoadDeviceProfilesIntoDatabaseAsync();

        /// <summary>
        /// If the given action is specific to the current entity then specificActionId is same as the inheritedActionId.
        /// If the given action is a inherited one then returns the specificActionId based on the current entity's conversions.
        /// Defaults to inheritedActionId if there are no conversions.
        /// </summary>
        /// <param name="semanticEntityId">The semantic entity identifier.</param>
        /// <param name="inheritedActionId">The inherited action identifier.</param>
        /// <param name="specificActionId">The specific action identifier.</param>
        /// <returns>Returns true if successfully maps inheritedActionId to specificActionId; false otherwise</returns>
        bool TryGetSpecificActionId(string semanticEntityId, string inheritedActionId, out string specificActionId);

        /// <summary>
        /// Gets list of parentTypeIds iteratively from AncestorTypeLineage for given device type.
        /// </summary>
        /// <param name="context">Database context.</param>
        /// <param name="type">Device type to look up.</param>
        /// <returns>List of parentTypeIds.</returns>
        List<int> GetParentTypeIds(ApplicationDbContext context, DeviceType type);

        /// <summary>
        /// Loads the semantic models from xml.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <param name="convertersDirPath">The converters directory path.</param>
        /// <param name="interpretersDirPath">The interpreters directory path.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="searchOption">The search option.</param>
        /// <param name="semanticEngine">The semantic engine.</param>
        bool LoadSemanticModelsFromXmlPath(string directoryPath, string convertersDirPath, string interpretersDirPath, string searchPattern,
            System.IO.SearchOption searchOption, ISemanticEngine semanticEngine);

        /// <summary>
        /// Gets the semantic entities from the semantic engine instance in the semantic device.
        /// </summary>
        /// <param name="semanticEngine">Semantic engine instance.</param>
        /// <returns>Returns the semantic entities of the semantic engine.</returns>
        IEnumerable<ISemanticEntity> GetSemanticEntities(ISemanticEngine semanticEngine);

        /// <summary>
        /// Determines whether the specified action can be run for the device.
        /// A device action is run if it satisfies all the applicable show or hide conditions.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="stateProperties">The state properties. The state properties should be from the corresponding management server land.</param>
        /// <param name="deviceTypeInternalId">The device type internal identifier.</param>
        /// <param name="protocolDefinitionId">The protocol definition identifier. Used to get corresponding device state fields.</param>
        /// <returns></returns>
        bool CanActionBeRunForDevice(Action action, Dictionary<string, string> stateProperties, string deviceTypeInternalId, string protocolDefinitionId);

        /// <summary>
        /// Returns a updated list of profile actions of those that should be shown in the device front-end.
        /// </summary>
        /// <param name="semanticEntityId">The semantic entity identifier.</param>
        /// <param name="stateProperties">The state properties.</param>
        /// <param name="profileActions">The profile actions.</param>
        /// <param name="protocolDefinitionId">The protocol definition identifier.</param>
        /// <returns>Returns a updated list of profile actions of those that should be shown in the device front-end.</returns>
        IEnumerable<Action> FilteroutHiddenActions(string semanticEntityId, Dictionary<string, string> stateProperties,
            IEnumerable<Action> profileActions, string protocolDefinitionId);

        /// <summary>
        /// Returns a updated list of properties to be shown in the device front-end.
        /// </summary>
        /// <param name="semanticEntityId">The semantic entity id.</param>
        /// <param name="stateProperties">The state properties.</param>
        /// <param name="conditionsCache">The conditions cache.</param>
        /// <param name="protocolDefinitionId">The protocol definition identifier.</param>
        /// <param name="newConditions">The new conditions.</param>
        /// <returns>Returns a updated list of properties of those that should be shown in the device front-end.</returns>
        Dictionary<string, string> FilteroutHiddenProperties(string semanticEntityId,
            Dictionary<string, string> stateProperties,
            Dictionary<string, Dictionary<string, IHideCondition>> conditionsCache,
            string protocolDefinitionId,
            out Dictionary<string, IHideCondition> newConditions);

        /// <summary>
        /// Gets the enumerator value for Label values using the xml interpretation in a Semantic property.
        /// </summary>
        /// <param name="propertyId">The property id.</param>
        /// <param name="labelValue">The label value of the enum input.</param>
        /// <returns>Enum value.</returns>
        string GetEnumValueFromLabelInSemanticProperty(string propertyId, string labelValue);

        /// <summary>
        /// Gets the enumerator value for Label values using the xml interpretation in a Semantic operation.
        /// </summary>
        /// <param name="operationInputDictionary">The dictionary of operation inputs of the corresponding semantic operation.</param>
        /// <param name="actionInputId">The id of the input argument for which the interpretation is sought.</param>
        /// <param name="labelValue">The label value of the enum input.</param>
        /// <returns>Enum value.</returns>
        string GetEnumValueFromLabelInSemanticOperation(IReadOnlyDictionary<string, IOperationInput> operationInputDictionary, string actionInputId, string labelValue);

        /// <summary>
        /// Gets the input dictionary for semantic operation.
        /// </summary>
        /// <param name="actionId">The action id.</param>
        /// <returns>Returns the dictionary of operation inputs.</returns>
        IReadOnlyDictionary<string, IOperationInput> GetInputDictionaryForSemanticOperation(string actionId);

        /// <summary>
        /// Get's the operations of the entity type and all types it inherits.
        /// </summary>
        /// <param name="id">The id representing the semantic device type.</param>
        /// <returns>Returns the semantic entity operation.</returns>
        IEnumerable<ISemanticEntityOperation> GetSemanticOperationsFromDeviceTypeId(string id);

        /// <summary>
        /// Gets the property semantic type dictionary.
        /// </summary>
        /// <param name="entityId">The entity id.</param>
        /// <returns>Returns dictionary of propertyIds and the corresponding semantic types.</returns>
        IDictionary<string, DataPointSemanticType> GetPropertySemanticTypeDictionary(string entityId);

        /// <summary>
        /// The method will remove the device types that are in database but not in the given semantic entity ids.
        /// </summary>
        /// <param name="semanticEntityIds">The semantic entity ids.</param>
        /// <param name="context">The database context.</param>
        void RemoveDeviceTypeNotInSemanticEntity(IEnumerable<string> semanticEntityIds, ApplicationDbContext context);

        /// <summary>
        /// Attempts to get the device properties that can be used for device property arg conversions for inherited actions from the semantic device.
        /// </summary>
        /// <param name="semanticEntityId">The semantic entity id.</param>
        /// <param name="inheritedActionId">The inherited action id.</param>
        /// <param name="action">The action.</param>
        /// <param name="propertyIds">The property ids.</param>
        /// <returns>Returns true if the property ids are successfully retrieved false otherwise.</returns>
        bool TryGetDevicePropertyArgConversionInputs(string semanticEntityId, string inheritedActionId, Action action,
           out IEnumerable<string> propertyIds);

        /// <summary>
        /// Gets the hide conditions of all the inherited operations of an entity.
        /// </summary>
        /// <param name="entityId">The entity id.</param>
        /// <returns>Returns a dictionary containing all hides conditions of the inherited operations of an entity.</returns>
        IDictionary<string, IHideCondition> GetOperationHideConditions(string entityId);

        /// <summary>
        /// Attempts to interpret firmware metadata using the associated interpreters of the device types using the xml defined in the semantic devices.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="fileBytes">The file bytes.</param>
        /// <returns>Returns firmware metadata iif the interpretation was successful, otherwise null.</returns>
        FirmwareMetadata InterpretFirmware(string fileName, byte[] fileBytes);

        /// <summary>
        /// Gets the list of firmeware ids that are newer than current fw version of the device.
        /// </summary>
        /// <param name="deviceStateFwVersion">The device state firmware version.</param>
        /// <param name="interpreter">The interpreter.</param>
        /// <param name="firmwares">The firmwares.</param>
        /// <returns>Returns the list of firmeware ids that are newer than current fw version of the device.</returns>
        IEnumerable<int> GetFirmwaresNewerThanVersion(string deviceStateFwVersion, IFirmwareInterpreter interpreter,
            IEnumerable<CachedFirmwareMetadata> firmwares);

        /// <summary>
        /// Determines whether the firmware version validates against a firmware validator.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="interpreterName">Name of the interpreter.</param>
        /// <returns>Returns true if the version validates against a firmware validator.</returns>
        bool ValidateFirmwareVersion(string version, string interpreterName);

        /// <summary>
        /// Tries to get the associated firmware tracker of the device type.
        /// </summary>
        /// <param name="deviceTypeId">The device type id.</param>
        /// <param name="interpreter">The tracker.</param>
        /// <returns>Returns true if a tracker is found for the device type otherwise returns false.</returns>
        bool TryGetFirmwareTracker(string deviceTypeId, out IFirmwareTracker interpreter);

        /// <summary>
        /// Gets a value indicating whether a device command operation uses the operation id instead of name.
        /// </summary>
        /// <param name="actionId">The action id.</param>
        /// <param name="protocolId">Protocol Id.</param>
        /// <returns>Returns true if the protocol xml defines to use operation id.</returns>
        bool? UsesOperationId(string actionId, string protocolId);
    }
}
