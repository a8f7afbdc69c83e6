/*
 * Builds and holds the in-memory catalogue of semantic entities, operations and properties, plus a
 * graph of entity nodes, each keyed by id. AddEntitiesFromDomain walks a parsed Domain, imports
 * first, and registers each new device's properties and operations before creating its
 * SemanticEntity. Each entity is handed the registry's own dictionaries. Every new device then
 * gets a SemanticNode linked under the nodes of the devices it extends. For every id the first
 * definition wins and later ones are ignored. The Try methods are plain dictionary lookups.
 */
using Serilog;
using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Conversions.Interpreters;
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Operations;
using Dratavo.Connect.SemanticEngine.Parser;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Connect.SemanticEngine.Model
{
    internal interface IModelRegistry
    {
        void AddEntitiesFromDomain(IConversionEngine conversionEngine, IFirmwareInterpreterEngine firmwareInterpreterEngine, Domain domain);

        IEnumerable<ISemanticEntity> GetSemanticEntities();

        bool TryGetSemanticEntity(string id, out ISemanticEntity entity);

        bool TryGetSemanticNode(string id, out ISemanticNode node);

        bool TryGetSemanticOperation(string id, out ISemanticOperation operation);

        bool TryGetSemanticProperty(string id, out ISemanticProperty property);
    }

    internal sealed class ModelRegistry : IModelRegistry
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Entities by id; the same instance is passed into each SemanticEntity, so entities see
        /// additions made after they were built.
        /// </summary>
        private readonly Dictionary<string, ISemanticEntity> entities = new Dictionary<string, ISemanticEntity>();
        /// <summary>
        /// One node per entity, keyed by entity id; used to find the parents named by device
        /// extensions.
        /// </summary>
        private readonly Dictionary<string, ISemanticNode> nodes = new Dictionary<string, ISemanticNode>();
        /// <summary>
        /// Actions and events of all devices share this single id space.
        /// </summary>
        private readonly Dictionary<string, ISemanticOperation> operations = new Dictionary<string, ISemanticOperation>();
        private readonly Dictionary<string, ISemanticProperty> properties = new Dictionary<string, ISemanticProperty>();

        public void AddEntitiesFromDomain(IConversionEngine conversionEngine, IFirmwareInterpreterEngine firmwareInterpreterEngine, Domain domain)
        {
            // Only the conversion engine and the domain are checked; a null firmware interpreter
            // engine is passed on unchanged to each SemanticEntity.
            if (conversionEngine == null || domain == null)
            {
                throw new ArgumentNullException();
            }

            // Imports are registered recursively before this domain's devices, so imported devices
            // already have nodes when local devices extend them, and imported definitions win on
            // duplicate ids. Importing the same domain twice repeats the walk but adds nothing,
            // since existing ids are skipped.
            domain.Imports.ForEach(x => { this.AddEntitiesFromDomain(conversionEngine, firmwareInterpreterEngine, x); });
            var deviceList = domain.Devices;
            foreach (var device in deviceList)
            {
                // A repeated device id is skipped; the debug message is written only when the
                // earlier definition came from a different domain.
                if (this.entities.TryGetValue(device.id, out var entity))
                {
                    // Entity is already defined. Ignore.
                    if (entity.DomainId != domain.id)
                    {
                        Log.Debug("Entity with id:{DeviceId} is already defined in domain:{EntityDomainId}. Ignoring new definition.", device.id, entity.DomainId);
                    }
                }
                else
                {
                    // Properties and operations follow the same first-wins rule per id and are
                    // registered before the entity is constructed.
                    this.AddPropertiesFromDevice(device, domain.id);
                    this.AddOperationsFromDevice(device, domain.id);

                    entity = new SemanticEntity(conversionEngine, firmwareInterpreterEngine, this.entities, this.operations, this.properties, device, domain.id);
                    this.entities.Add(entity.Id, entity);
                    var node = new SemanticNode(entity);
                    this.nodes.Add(entity.Id, node);
                    foreach (var extension in device.Extensions)
                    {
                        // An extended device must already have a node, so it has to appear earlier
                        // in this domain or in an import. Otherwise the KeyNotFoundException stops
                        // the load with this entity and node already stored but only partly
                        // linked.
                        if (!this.nodes.TryGetValue(extension.ExtendsFrom.id, out var parent))
                        {
                            throw new KeyNotFoundException("Failed to find Semantic Node for device:" + extension.ExtendsFrom.id);
                        }

                        // AddChild also records the parent on the child node, keeping both
                        // directions of the link in step.
                        parent.AddChild(node);
                    }
                }
            }
        }

        public IEnumerable<ISemanticEntity> GetSemanticEntities()
        {
            // Returns the dictionary's live value view, not a copy, so later loads show up through
            // it.
            return this.entities.Values;
        }

        public bool TryGetSemanticEntity(string id, out ISemanticEntity entity)
        {
            return this.entities.TryGetValue(id, out entity);
        }

        public bool TryGetSemanticNode(string id, out ISemanticNode node)
        {
            return this.nodes.TryGetValue(id, out node);
        }

        public bool TryGetSemanticOperation(string id, out ISemanticOperation operation)
        {
            return this.operations.TryGetValue(id, out operation);
        }

        public bool TryGetSemanticProperty(string id, out ISemanticProperty property)
        {
            return this.properties.TryGetValue(id, out property);
        }

        private void AddPropertiesFromDevice(Device device, string domainId)
        {
            foreach (var dataPoint in device.DataPointsMap.Values)
            {
                // A property id already present from an earlier device or domain keeps its first
                // definition.
                if (this.properties.TryGetValue(dataPoint.LongId, out var property))
                {
                    // Another DomainProperty is already defined with this id. Ignore.
                    if (property.DomainId != domainId)
                    {
                        Log.Debug("Property with id:{PropertyId} is already defined in domain:{PropertyDomainId}. Ignoring new definition.", property.Id, property.DomainId);
                    }
                }
                else
                {
                    // The abstract flag here comes from the data point itself, whereas operations
                    // below take it from the device.
                    property = new SemanticProperty(dataPoint, domainId, dataPoint.isAbstract);
                    this.properties.Add(property.Id, property);
                }
            }
        }

        private void AddOperationsFromDevice(Device device, string domainId)
        {
            foreach (var action in device.ActionsMap.Values)
            {
                if (this.operations.TryGetValue(action.LongId, out var operation))
                {
                    // Another DomainOperation is already defined with this id. Ignore.
                    if (operation.DomainId != domainId)
                    {
                        Log.Debug("Operation with id:{OperationId} is already defined in domain:{OperationDomainId}. Ignoring new definition.", operation.Id, operation.DomainId);
                    }
                }
                else
                {
                    operation = new SemanticOperation(action, domainId, device.@abstract);
                    this.operations.Add(operation.Id, operation);
                }
            }

            // Events go into the same map as actions, so an event whose LongId matches an action
            // is skipped; this device's actions are registered first.
            foreach (var evt in device.EventsMap.Values)
            {
                if (this.operations.TryGetValue(evt.LongId, out var operation))
                {
                    // Another DomainOperation is already defined with this id. Ignore.
                    if (operation.DomainId != domainId)
                    {
                        Log.Debug("Operation with id:{OperationId} is already defined in domain:{OperationDomainId}. Ignoring new definition.", operation.Id, operation.DomainId);
                    }
                }
                else
                {
                    operation = new SemanticOperation(evt, domainId, device.@abstract);
                    this.operations.Add(operation.Id, operation);
                }
            }
        }
    }
}
