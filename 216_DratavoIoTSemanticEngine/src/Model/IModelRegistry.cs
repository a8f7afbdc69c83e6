/*
 * Internal contract for the registry that builds semantic entities from parsed domains and serves
 * them by id. Lookups follow the Try pattern and return false for an unknown id. Nodes expose the
 * inheritance graph alongside the entities.
 */
using System.Collections.Generic;
using Dratavo.IoT.SemanticEngine.Conversions;
using Dratavo.IoT.SemanticEngine.Conversions.Interpreters;
using Dratavo.IoT.SemanticEngine.Models;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Operations;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Model;

internal interface IModelRegistry
{
    void AddEntitiesFromDomain(IConversionEngine conversionEngine, IFirmwareInterpreterEngine firmwareInterpreterEngine, Domain domain);
    IEnumerable<ISemanticEntity> GetSemanticEntities();
    bool TryGetSemanticEntity(string id, out ISemanticEntity entity);
    bool TryGetSemanticNode(string id, out ISemanticNode node);
    bool TryGetSemanticOperation(string id, out ISemanticOperation operation);
    bool TryGetSemanticProperty(string id, out ISemanticProperty property);
}
