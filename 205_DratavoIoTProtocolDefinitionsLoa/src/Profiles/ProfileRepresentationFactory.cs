/*
 * Builds a ProfileRepresentation for one semantic entity. Identity and flag fields are copied
 * first. Every property then goes through ProfilePropertyFactory and every operation through
 * ActionFactory, each tagged with whether the entity reports it as inherited and as having a
 * conversion. Both factories are settable properties with concrete defaults, so another
 * implementation can be set before Create is called.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.SemanticEngine.Models;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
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

            foreach (var property in semanticEntity.GetProperties().ToList())
            {
                bool isInherited = semanticEntity.IsInheritedProperty(property.Property.Id);

                bool hasConversion = semanticEntity.PropertyHasConversion(property.Property.Id);

                var profileProperty = ProfilePropertyFactory.Create(property.Property, isInherited, hasConversion);

                // Stored under the built property's Id, which Create copies from the semantic
                // property.
                profileRepresentation.Properties[profileProperty.Id] = profileProperty;
            }

            foreach (string operationId in semanticEntity.GetOperationIDs())
            {
                semanticEntity.TryGetOperation(operationId, out var semanticOperation);

                bool isInherited = semanticEntity.IsInheritedOperation(operationId);

                bool hasConversion = semanticEntity.OperationHasConversion(operationId);

                var action = ActionFactory.Create(semanticOperation.Operation, isInherited, hasConversion);

                // Actions are keyed by operation id and added with Add, unlike properties, which
                // are assigned by index.
                profileRepresentation.Actions.Add(operationId, action);
            }

            return profileRepresentation;
        }
    }
}
