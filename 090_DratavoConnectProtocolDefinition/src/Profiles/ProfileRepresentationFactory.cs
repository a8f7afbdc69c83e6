/*
 * Builds a profile representation of a semantic entity. Entity-level fields are copied, each
 * property is converted through ProfilePropertyFactory and stored under its Id, and each operation
 * is converted through ActionFactory and stored under its operation id. Both factories are public
 * settable properties that default to concrete implementations, so callers can replace them before
 * calling Create.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Models.Data;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles
{
    public class ProfileRepresentationFactory : IProfileRepresentationFactory
    {
        public ProfileRepresentationFactory()
        {
            ProfilePropertyFactory = new ProfilePropertyFactory();
            ActionFactory = new ActionFactory();
        }
        public IProfilePropertyFactory ProfilePropertyFactory { get; set; }
        public IActionFactory ActionFactory { get; set; }

        public ProfileRepresentation Create(string protocolId, List<string> apiTypeIds, ISemanticEntity semanticEntity)
        {
            var profileRepresentation = new ProfileRepresentation
            {
                ProtocolId = protocolId,
                Id = semanticEntity.Id,
                ApiTypeIds = apiTypeIds,
                Name = semanticEntity.Name,
                Fingerprint = semanticEntity.Fingerprint,
                OemGroup = semanticEntity.OemGroup,
                Hide = semanticEntity.Hide,
                SupportedProtocols = semanticEntity.SupportedProtocolsList?.GetSupportedProtocols(),
                IsAgent = semanticEntity.IsAgent,
                IsLinkedPrinter = semanticEntity.IsLinkedPrinter
            };
            // The inherited and conversion flags are looked up on the entity for each property id
            // and handed to the property factory.
            foreach (var semanticEntityProperty in semanticEntity.GetProperties().ToList())
            {
                var isInherited = semanticEntity.IsInheritedProperty(semanticEntityProperty.Property.Id);
                var hasConversion = semanticEntity.PropertyHasConversion(semanticEntityProperty.Property.Id);
                var profileProperty = ProfilePropertyFactory.Create(semanticEntityProperty.Property, isInherited, hasConversion);
                // Properties are stored under the Id of the built profile property, which is
                // copied from the semantic property.
                profileRepresentation.Properties[profileProperty.Id] = profileProperty;
            }

            var operationIds = semanticEntity.GetOperationIDs();
            foreach (var operationId in operationIds)
            {
                // Each id listed by the entity is looked up to get the operation that the action
                // factory converts.
                semanticEntity.TryGetOperation(operationId, out var operation);
                var isInherited = semanticEntity.IsInheritedOperation(operationId);
                var hasConversion = semanticEntity.OperationHasConversion(operationId);
                var action = ActionFactory.Create(operation.Operation, isInherited, hasConversion);
                profileRepresentation.Actions.Add(operationId, action);
            }

            return profileRepresentation;
        }
    }
}
