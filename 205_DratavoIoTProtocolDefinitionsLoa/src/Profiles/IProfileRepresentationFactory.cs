/*
 * Declares how a ProfileRepresentation is built from a protocol id, API type ids and a semantic
 * entity.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.SemanticEngine.Models;
using System.Collections.Generic;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
{
    public interface IProfileRepresentationFactory
    {
        ProfileRepresentation Create(string protocolId, List<string> apiTypeIds, ISemanticEntity semanticEntity);
    }
}
