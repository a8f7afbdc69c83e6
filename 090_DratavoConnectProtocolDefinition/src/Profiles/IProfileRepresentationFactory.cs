/*
 * Declares a factory that builds a profile representation of a semantic entity for a protocol id
 * and a list of API type ids.
 */
using System.Collections.Generic;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Models.Data;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles
{
    public interface IProfileRepresentationFactory
    {
        ProfileRepresentation Create(string protocolId, List<string> apiTypeIds, ISemanticEntity semanticEntity);
    }
}
