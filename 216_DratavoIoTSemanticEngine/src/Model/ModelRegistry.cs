/*
 * Keeps in-memory maps of semantic entities, inheritance nodes, operations and properties, each
 * keyed by id, and fills them from parsed domains. Loading a domain loads its imports first,
 * recursively. Then, for each device not yet known, it registers the device's data points as
 * properties and its actions and events as operations, builds the entity from the registry's own
 * maps, and links the entity's node under the nodes of the devices it extends. An id that is
 * already registered keeps its first definition. A later one is skipped, with a debug log only
 * when it comes from a different domain.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Dratavo.IoT.SemanticEngine.Conversions;
using Dratavo.IoT.SemanticEngine.Conversions.Interpreters;
using Dratavo.IoT.SemanticEngine.Models;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Operations;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Model;

internal sealed class ModelRegistry : IModelRegistry
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Entities and nodes are added under entity.Id but looked up by the device id. Operations and
    /// properties are keyed by the LongId of the action, event or data point.
    /// </summary>
    private readonly Dictionary<string, ISemanticEntity> entities = new();
    private readonly Dictionary<string, ISemanticNode> nodes = new();
    private readonly Dictionary<string, ISemanticOperation> operations = new();
    private readonly Dictionary<string, ISemanticProperty> properties = new();

    public void AddEntitiesFromDomain(IConversionEngine conversionEngine, IFirmwareInterpreterEngine firmwareInterpreterEngine, Domain domain)
    {
        // Only the conversion engine and the domain are checked. The firmware interpreter engine
        // is passed on as given, even when null.
        if (conversionEngine == null || domain == null) { throw new ArgumentNullException(); }

        // Imports are loaded depth first, so their entities exist before this domain's devices are
        // checked, and an id defined in both places keeps the imported version. An import reached
        // twice is walked again, but its ids are already registered and are skipped.
        domain.Imports.ForEach(x => AddEntitiesFromDomain(conversionEngine, firmwareInterpreterEngine, x));

        foreach (Parser.Device d in domain.Devices)
        {
            // A repeat from the same domain is skipped silently; only a clash with another domain
            // is logged.
            if (entities.TryGetValue(d.id, out var existingEntity))
            {
                if (existingEntity.DomainId != domain.id)
                {
                    Log.Debug("Entity with id:{DeviceId} is already defined in domain:{EntityDomainId}. Ignoring new definition.", d.id, existingEntity.DomainId);
                }
            }
            else
            {
                // Properties and operations are registered before the entity is built. Each one is
                // skipped on its own if its id already exists, so a new device can reuse ones
                // first defined by another device.
                AddPropertiesFromDevice(d, domain.id);
                AddOperationsFromDevice(d, domain.id);

                var entity = new SemanticEntity(conversionEngine,
                                                firmwareInterpreterEngine,
                                                entities,
                                                operations,
                                                properties,
                                                d,
                                                domain.id);
                entities.Add(entity.Id, entity);

                var node = new SemanticNode(entity);
                nodes.Add(entity.Id, node);

                // Update any parent ancestor to have a reference to this child descendant entity.
                foreach (Parser.ExtendsDevice ancestorDevice in d.Extensions)
                {
                    // A parent must already be registered, either from an import or from a device
                    // earlier in this domain's list. Otherwise loading stops with
                    // KeyNotFoundException, and the entity and node added just above stay in
                    // place.
                    if (nodes.TryGetValue(ancestorDevice.ExtendsFrom.id, out var ancestorEntity) == false)
                    {
                        throw new KeyNotFoundException("Failed to find Semantic Node for device:" + ancestorDevice.ExtendsFrom.id);
                    }
                    // AddChild also records the parent on the new node, so this one call links
                    // both directions.
                    ancestorEntity.AddChild(node);
                }
            }
        }
    }

    /// <summary>
    /// Returns the dictionary's live Values view, not a copy.
    /// </summary>
    public IEnumerable<ISemanticEntity> GetSemanticEntities() => entities.Values;

    /// <summary>
    /// On a miss the out value is the default null, which is why the null-forgiving operator is
    /// used.
    /// </summary>
    public bool TryGetSemanticEntity(string id, out ISemanticEntity entity) => entities.TryGetValue(id, out entity!);

    public bool TryGetSemanticNode(string id, out ISemanticNode node) => nodes.TryGetValue(id, out node!);

    public bool TryGetSemanticOperation(string id, out ISemanticOperation operation) => operations.TryGetValue(id, out operation!);

    public bool TryGetSemanticProperty(string id, out ISemanticProperty property) => properties.TryGetValue(id, out property!);

    private void AddPropertiesFromDevice(Parser.Device device, string domainId)
    {
        foreach (DataPoint dataPointV1 in device.DataPointsMap.Values)
        {
            if (properties.TryGetValue(dataPointV1.LongId, out var existingProperty))
            {
                if (existingProperty.DomainId != domainId)
                {
                    Log.Debug("Property with id:{PropertyId} is already defined in domain:{PropertyDomainId}. Ignoring new definition.", existingProperty.Id, existingProperty.DomainId);
                }
            }
            else
            {
                // A property takes its abstract flag from its own data point.
                var property = new SemanticProperty(dataPointV1, domainId, dataPointV1.isAbstract);
                properties.Add(property.Id, property);
            }
        }
    }

    private void AddOperationsFromDevice(Parser.Device device, string domainId)
    {
        foreach (Parser.Action action in device.ActionsMap.Values)
        {
            if (operations.TryGetValue(action.LongId, out var existingOperation))
            {
                if (existingOperation.DomainId != domainId)
                {
                    Log.Debug("Operation with id:{OperationId} is already defined in domain:{OperationDomainId}. Ignoring new definition.", existingOperation.Id, existingOperation.DomainId);
                }
            }
            else
            {
                // An operation takes its abstract flag from the device that first defines it, not
                // from the action itself.
                var operation = new SemanticOperation(action, domainId, device.@abstract);
                operations.Add(operation.Id, operation);
            }
        }

        // Events share the operations map with actions, and a device's actions are added first. So
        // if an event and an action have the same LongId, the action is kept.
        foreach (Parser.Event eventv1 in device.EventsMap.Values)
        {
            if (operations.TryGetValue(eventv1.LongId, out var existingOperation))
            {
                if (existingOperation.DomainId != domainId)
                {
                    Log.Debug("Operation with id:{OperationId} is already defined in domain:{OperationDomainId}. Ignoring new definition.", existingOperation.Id, existingOperation.DomainId);
                }
            }
            else
            {
                var operation = new SemanticOperation(eventv1, domainId, device.@abstract);
                operations.Add(operation.Id, operation);
            }
        }
    }
}
