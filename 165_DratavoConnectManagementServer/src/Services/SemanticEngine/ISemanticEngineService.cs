using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.DeviceFirmware;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine;
using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Conversions.Interpreters;
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Hide;
using Dratavo.Connect.SemanticEngine.Models.Operations;
using Dratavo.Connect.SemanticEngine.Parser;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.SemanticEngine
{
    /// <summary>
    /// Semantic model lookups, inherited action conversion, hide conditions and firmware
    /// interpretation for device types.
    /// </summary>
    public interface ISemanticEngineService
    {
        /// <summary>
        /// Gets derived Entity IDs.
        /// </summary>
        /// <param name="semanticEntityId">Semantic Entity ID.</param>
        /// <returns>Enumerable of Derived Entity IDs.</returns>
        IEnumerable<string> GetDerivedEntityIds(string semanticEntityId);

        /// <summary>
        /// Gets parent entity IDs.
        /// </summary>
        /// <param name="semanticEntityId">Semantic entity ID.</param>
        /// <returns>Enumerable of parent entity IDs.</returns>
        IEnumerable<string> GetParentEntityIds(string semanticEntityId);

        /// <summary>
        /// Gets a single
        /// </summary>
        ISemanticEntity GetSemanticEntity(string id);

        /// <summary>
        /// Returns whether the Action with ID actionInEntityId has SemanticSourceAction.
        /// </summary>
        bool ActionUseDevicePropertyConversion(string entityId, string semanticActionId);

        /// <summary>
        /// Tries to convert inherited action
        /// </summary>
        /// <param name="semanticEntityId">Semantic Entity inheriting the action.</param>
        /// <param name="action">Action To Convert.</param>
        /// <param name="profileAction">Profile Action to build from.</param>
        /// <param name="convertedAction">Converted action.</param>
        bool                                 TryConvertInheritedAction(string semanticEntityId, Action action, Action profileAction, out Action convertedAction);
        /// <summary>
        /// Like TryConvertInheritedAction, but the conversion may read the device's current
        /// property values passed in inputs.
        /// </summary>
        bool TryConvertInheritedActionBasedOnDeviceProperties(string semanticEntityId, Dictionary<string, string> inputs, Action action, Action profileAction, out Action convertedAction);

        /// <summary>
        /// Returns pairs of property ids and values to write when inherited properties change,
        /// using the profile to resolve them.
        /// </summary>
        List<Tuple<string, string>> GetUpdatedInheritedProperties( string semanticEntityId,
                                                                   Dictionary<string, string> updatedProperties,
                                                                   Dictionary<string, string> currentProperties,
                                                                   ProfileRepresentation profile);

        /// <summary>
        /// Must run before any lookup that depends on loaded converters or semantic models.
        /// </summary>
        void LoadConvertersAndSemanticModels();
        /// <summary>
        /// Persists device profiles into the database, so the semantic models should already be
        /// loaded.
        /// </summary>
        Task LoadDeviceProfilesIntoDatabaseAsync();

        /// <summary>
        ///  Gets the semantic action ID based on conversion mappings.
        /// </summary>
        /// <param name="semanticEntityId">Semantic Entity ID </param>
        /// <param name="inheritedActionId">Semantic inherited action id.</param>
        /// <returns>Inherited action ID.</returns>
        bool TryGetSpecificActionId(string semanticEntityId, string inheritedActionId, out string specificActionId);
        /// <summary>
        /// Returns database ids of the parent types of the given device type.
        /// </summary>
        List<int> GetParentTypeIds(ApplicationDbContext context, DeviceType type);

        /// <summary>
        ///  This method will load the semantic models from a base directory
        /// </summary>
        bool LoadSemanticModelsFromXmlPath(string directoryPath, string convertersDirPath, string interpretersDirPath, string searchPattern, SearchOption searchOption, ISemanticEngine semanticEngine);
        /// <summary>
        /// Lists every entity known to the given engine instance, not only the default one.
        /// </summary>
        IEnumerable<ISemanticEntity> GetSemanticEntities(ISemanticEngine semanticEngine);
        /// <summary>
        /// Checks the action's hide conditions against the device's current state and protocol.
        /// </summary>
        bool CanActionBeRunForDevice(Action action, Dictionary<string, string> stateProperties, string deviceTypeInternalId, string protocolDefinitionId);
        /// <summary>
        /// Returns only the profile actions whose hide conditions do not apply for the given state.
        /// </summary>
        IEnumerable<Action> FilteroutHiddenActions(string semanticEntityId, Dictionary<string, string> stateProperties, IEnumerable<Action> profileActions, string protocolDefinitionId);

        /// <summary>
        /// conditionsCache is keyed by entity id; conditions not yet cached come back in
        /// newConditions for the caller to store.
        /// </summary>
        Dictionary<string, string> FilteroutHiddenProperties(
            string semanticEntityId,
            Dictionary<string, string> stateProperties,
            Dictionary<string, Dictionary<string, IHideCondition>> conditionsCache,
            string protocolDefinitionId,
            out Dictionary<string, IHideCondition> newConditions);
        
        /// <summary>
        /// Maps a displayed enum label back to its stored value for a semantic property.
        /// </summary>
        string GetEnumValueFromLabelInSemanticProperty(string propertyId, string labelValue);

        // This method handles the fetching of the input defitions of an action
        IReadOnlyDictionary<string, IOperationInput> GetInputDictionaryForSemanticOperation(string actionId);

        // This method fetches the enum values from labels for the input mutivalued operations
        string GetEnumValueFromLabelInSemanticOperation(
            IReadOnlyDictionary<string, IOperationInput> operationInputDictionary,
            string actionInputId,
            string labelValue
        );

        /// <summary>
        /// Lists the semantic operations defined for the given device type id.
        /// </summary>
        IEnumerable<ISemanticEntityOperation> GetSemanticOperationsFromDeviceTypeId(string id);
        /// <summary>
        /// Maps each property id of the entity to its semantic data type.
        /// </summary>
        IDictionary<string, DataPointSemanticType> GetPropertySemanticTypeDictionary(string entityId);
        /// <summary>
        /// Removes device types from the database whose semantic entity is not in the given id
        /// list.
        /// </summary>
        void RemoveDeviceTypeNotInSemanticEntity(IEnumerable<string> semanticEntityIds, ApplicationDbContext context);
        /// <summary>
        /// Outputs the device property ids an inherited action's argument conversion needs as
        /// inputs.
        /// </summary>
        public bool TryGetDevicePropertyArgConversionInputs(string semanticEntityId, string inheritedActionId, Action action, out IEnumerable<string> propertyIds);
        /// <summary>
        /// Hide conditions keyed by operation id for the entity.
        /// </summary>
        IDictionary<string, IHideCondition> GetOperationHideConditions(string entityId);
        /// <summary>
        /// Reads firmware metadata from the file name and raw bytes.
        /// </summary>
        FirmwareMetadata InterpretFirmware(string fileName, byte[] fileBytes);
        /// <summary>
        /// Returns ids of cached firmwares whose version the interpreter ranks above the device's
        /// current version.
        /// </summary>
        IEnumerable<int> GetFirmwaresNewerThanVersion(string deviceStateFwVersion, IFirmwareInterpreter interpreter, IEnumerable<CachedFirmwareMetadata> firmwares);
        /// <summary>
        /// Checks the version string against the format of the named interpreter.
        /// </summary>
        bool ValidateFirmwareVersion(string version, string interpreterName);
        /// <summary>
        /// False when no firmware tracker exists for the device type.
        /// </summary>
        bool TryGetFirmwareTracker(string deviceTypeId, out IFirmwareTracker interpreter);
        /// <summary>
        /// Null when the answer cannot be determined for the action and protocol.
        /// </summary>
        bool? UsesOperationId(string actionId, string protocolId);
    }
}
