using System.Collections.Generic;
using Dratavo.Connect.SemanticEngine.Models.Converters;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Operations;

namespace Dratavo.Connect.SemanticEngine.Models
{
    /// <summary>
    /// A device definition entity, with its properties, operations, converters, inheritance and
    /// hide rules.
    /// </summary>
    public interface ISemanticEntity
    {
        /// <summary>
        ///     Gets the identifier of the SemanticEntity.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        string Id { get; }

        /// <summary>
        ///     Gets the name of the SemanticEntity.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        string Name { get; }

        /// <summary>
        /// The domain this entity belongs to.
        /// </summary>
        string DomainId { get; }

        /// <summary>
        ///     Gets the fingerprint of the device.
        /// </summary>
        /// <value>
        ///     The fingerprint.
        /// </value>
        IFingerprint Fingerprint { get; }

        /// <summary>
        ///     Returns whether the entity is abstract or not.
        /// </summary>
        /// <value>
        ///     The is abstract.
        /// </value>
        bool IsAbstract { get; }

        /// <summary>
        /// Whether the entity as a whole is hidden.
        /// </summary>
        bool Hide { get; }

        /// <summary>
        /// The OEM group of the entity.
        /// </summary>
        string OemGroup { get; }

        /// <summary>
        /// The entity's remote control capability as parsed from the definition.
        /// </summary>
        Parser.DeviceRemoteControlCapability RemoteControlCapability { get; }

        /// <summary>
        /// The remote control template of the entity.
        /// </summary>
        string RemoteControlTemplate { get; }

        /// <summary>
        /// Maps device models to the interpreters used for their firmware.
        /// </summary>
        IFirmwareTracker FirmwareTracker { get; }
        
        /// <summary>
        /// The protocols this entity supports. Per the implementation this is never null.
        /// </summary>
        ISupportedProtocolsList SupportedProtocolsList { get; }

        /// <summary>
        /// Whether the entity is an agent.
        /// </summary>
        bool IsAgent { get; }
        /// <summary>
        /// Whether the entity is a linked printer.
        /// </summary>
        bool IsLinkedPrinter { get; }


        /// <summary>
        ///     Gets the operation Ids.
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetOperationIDs();

        /// <summary>
        ///     Gets the process.
        /// </summary>
        /// <returns></returns>
        IEnumerable<ISemanticEntityOperation> GetOperations();

        /// <summary>
        /// Keyed by abstract operation id, with the specific operation that implements it as the
        /// value.
        /// </summary>
        Dictionary<string, ISemanticEntityOperation> GetOperationConversions();

        /// <summary>
        ///     Gets the constants used in metadata.
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetConstantProperties();

        /// <summary>
        ///     Determines whether the specified process includes the process.
        /// </summary>
        /// <param name="operationId">The process identifier</param>
        /// <param name="operation">The process</param>
        /// <returns>
        ///     <c>true</c> if the specified process has the process; otherwise, <c>false</c>.
        /// </returns>
        bool TryGetOperation(string operationId, out ISemanticEntityOperation operation);

        /// <summary>
        ///     Gets the properties.
        /// </summary>
        /// <returns></returns>
        IEnumerable<ISemanticEntityProperty> GetProperties();

        /// <summary>
        ///     protocol Converters
        /// </summary>
        /// <returns></returns>
        IEnumerable<IPropertyConverter> GetPropertyConverters();

        /// <summary>
        /// Returns the converters whose source ids match the given ones.
        /// </summary>
        IEnumerable<IPropertyConverter> GetPropertyConvertersByFromPropertyIds(List<string> fromPropertyIds);

        /// <summary>
        ///     Determines whether the specified parameter is property.
        /// </summary>
        /// <param name="propertyId">The property.</param>
        /// <param name="property">The Datapoint</param>
        /// <returns>
        ///     <c>true</c> if the specified parameter is property; otherwise, <c>false</c>.
        /// </returns>
        bool TryGetProperty(string propertyId, out ISemanticEntityProperty property);

        /// <summary>
        ///     Gets the process to protocol conversion.
        /// </summary>
        /// <param name="absractOperationId">The absract process identifier.</param>
        /// <param name="specificOperation">The specific process.</param>
        /// <returns></returns>
        bool TryGetOperationConversion(string absractOperationId, out ISemanticEntityOperation specificOperation);

        /// <summary>
        ///     Determines whether [has to overrides specific property conversion] [the specified absract property identifier].
        /// </summary>
        /// <param name="absractPropertyId">The absract property identifier.</param>
        /// <returns>
        ///     <c>true</c> if [has to overrides specific property conversion] [the specified absract property identifier];
        ///     otherwise, <c>false</c>.
        /// </returns>
        bool InheritedPropertyHasConversion(string absractPropertyId);

        /// <summary>
        ///     Gets the all ancestor entities.
        /// </summary>
        /// <returns></returns>
        IEnumerable<ISemanticEntity> GetAllAncestorEntities();

        /// <summary>
        /// True when the property comes from an ancestor entity.
        /// </summary>
        bool IsInheritedProperty(string propertyId);

        /// <summary>
        /// True when the operation comes from an ancestor entity.
        /// </summary>
        bool IsInheritedOperation(string operationId);

        /// <summary>
        /// True when the property takes part in a conversion.
        /// </summary>
        bool PropertyHasConversion(string propertyId);

        /// <summary>
        /// True when the operation has a conversion.
        /// </summary>
        bool OperationHasConversion(string operationId);

        /// <summary>
        /// True when the action is hidden for this entity.
        /// </summary>
        bool IsActionHidden(string actionId);

        /// <summary>
        /// True when the given argument of the action is hidden.
        /// </summary>
        bool IsActionArgHidden(string actionId, string argId);
    }
}
