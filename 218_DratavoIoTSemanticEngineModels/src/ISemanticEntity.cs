/*
 * Contract for a semantic entity: its identity, fingerprint, flags, remote control and firmware
 * details, and supported protocols. It also offers lookups over the entity's operations,
 * properties, ancestor entities, and the converters that link specific members to inherited ones.
 */
using System.Collections.Generic;
using Dratavo.IoT.SemanticEngine.Models.Converters;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Operations;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models
{
    public interface ISemanticEntity
    {
        string Id { get; }

        string Name { get; }

        string DomainId { get; }

        IFingerprint Fingerprint { get; }

        bool IsAbstract { get; }

        bool Hide { get; }

        string OemGroup { get; }

        DeviceRemoteControlCapability RemoteControlCapability { get; }

        string RemoteControlTemplate { get; }

        IFirmwareTracker FirmwareTracker { get; }

        ISupportedProtocolsList SupportedProtocolsList { get; }

        bool IsAgent { get; }

        bool IsLinkedPrinter { get; }

        IEnumerable<string> GetOperationIDs();

        IEnumerable<ISemanticEntityOperation> GetOperations();

        Dictionary<string, ISemanticEntityOperation> GetOperationConversions();

        bool TryGetOperation(string operationId, out ISemanticEntityOperation operation);

        IEnumerable<ISemanticEntityProperty> GetProperties();

        IEnumerable<IPropertyConverter> GetPropertyConverters();

        /// <summary>
        /// Selects converters by source property ids, the same ids that PropertyConverter exposes
        /// as FromPropertyIds.
        /// </summary>
        IEnumerable<IPropertyConverter> GetPropertyConvertersByFromPropertyIds(List<string> fromPropertyIds);

        bool TryGetProperty(string propertyId, out ISemanticEntityProperty property);

        /// <summary>
        /// Takes an abstract operation id and returns the specific operation that converts to it.
        /// </summary>
        bool TryGetOperationConversion(string absractOperationId,
            out ISemanticEntityOperation specificOperation);

        /// <summary>
        /// Takes an abstract property id and reports whether a conversion exists for it.
        /// </summary>
        bool InheritedPropertyHasConversion(string absractPropertyId);

        IEnumerable<ISemanticEntity> GetAllAncestorEntities();

        bool IsInheritedProperty(string propertyId);

        bool IsInheritedOperation(string operationId);

        bool PropertyHasConversion(string propertyId);

        bool OperationHasConversion(string operationId);

        bool IsActionHidden(string actionId);

        /// <summary>
        /// Hiding can be checked for a whole action or for one argument of an action.
        /// </summary>
        bool IsActionArgHidden(string actionId, string argId);
    }
}
