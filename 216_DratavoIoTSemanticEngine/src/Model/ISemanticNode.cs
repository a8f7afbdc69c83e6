/*
 * Contract for a node in the entity inheritance graph. A node wraps one entity, links to several
 * parents and children, and returns its ancestors with or without itself.
 */
using System.Collections.Generic;
using Dratavo.IoT.SemanticEngine.Models;

namespace Dratavo.IoT.SemanticEngine.Model;

internal interface ISemanticNode
{
    string Id { get; }
    public ISemanticEntity Entity { get; }
    IReadOnlyList<ISemanticNode> Parents { get; }
    IReadOnlyList<ISemanticNode> Children { get; }

    /// <summary>
    /// Swapped api for DAG semantic states.
    /// </summary>
    void AddChild(ISemanticNode node);
    IList<ISemanticNode> GetAncestors();
    IList<ISemanticNode> GetAncestorsAndSelf();

    void AddParent(ISemanticNode node);
}
