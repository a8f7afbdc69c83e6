/*
 * Node in the entity inheritance graph. A device may extend several others, so a node can have
 * several parents and several children. Links are made from the parent side: AddChild stores the
 * child and then calls AddParent on it. Ancestor and descendant queries walk the graph breadth
 * first and use a set, so a node reached by several paths is returned once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.SemanticEngine.Models;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Operations;

namespace Dratavo.IoT.SemanticEngine.Model;

internal class SemanticNode : ISemanticNode
{
    /// <summary>
    /// Both lists keep insertion order and do not reject duplicates.
    /// </summary>
    private readonly List<ISemanticNode> children = [];
    private readonly List<ISemanticNode> parents = [];

    internal SemanticNode(ISemanticEntity entity)
    {
        Entity = entity;
    }

    public string Id => Entity.Id;

    public ISemanticEntity Entity { get; }

    public IReadOnlyList<ISemanticNode> Parents => parents;

    public IReadOnlyList<ISemanticNode> Children => children;

    public static IEnumerable<ISemanticNode> GetAllChildNodes(ISemanticNode node)
    {
        // A null node yields null, not an empty sequence.
        if (node == null) { return null!; }

        var nodes = new HashSet<ISemanticNode>();
        // The walk starts from the children, so the node itself is left out unless a cycle leads
        // back to it.
        Queue<ISemanticNode> q = new(node.Children);
        while (q.Count > 0)
        {
            var currentNode = q.Dequeue();
            if (!nodes.Add(currentNode)) { continue; }

            // A node already in the set is not expanded again, so shared descendants are walked
            // once and a cycle ends.
            foreach (var childNode in currentNode.Children)
            {
                q.Enqueue(childNode);
            }
        }
        // The result is a HashSet, so its order is not defined. For example, if Laptop and Tablet
        // both extend Device and Convertible extends both of them, Convertible appears once.
        return nodes;
    }

    public void AddParent(ISemanticNode node)
    {
        if (node == null) { throw new ArgumentNullException("Cannot add a null node"); }

        parents.Add(node);
    }

    public void AddChild(ISemanticNode node)
    {
        if (node == null) { throw new ArgumentNullException("Cannot add a null node"); }

        children.Add(node);

        // AddParent is only called from here, so calling it on its own gives a one-way link.
        node.AddParent(this);
    }

    public IList<ISemanticNode> GetAncestorsAndSelf()
    {
        IList<ISemanticNode> nodes = GetAncestors();
        // GetAncestors builds a fresh list, so adding self changes no stored state; self always
        // comes last.
        nodes.Add(this);
        return nodes;
    }

    public IList<ISemanticNode> GetAncestors()
    {
        HashSet<ISemanticNode> nodes = [];

        Queue<ISemanticNode> q = new();
        // Direct parents are marked as seen when they are queued. So if Laptop extends both Device
        // and Portable, and Portable also extends Device, Device appears once.
        foreach (ISemanticNode node in parents)
        {
            q.Enqueue(node);
            nodes.Add(node);
        }

        while (q.Count > 0)
        {
            var currentNode = q.Dequeue();
            foreach (ISemanticNode node in currentNode.Parents)
            {
                if (!nodes.Contains(node))
                {
                    q.Enqueue(node);
                    nodes.Add(node);
                }
            }
        }

        // The list follows HashSet enumeration order, which may differ from the order in which
        // nodes were found.
        return nodes.ToList();
    }
}
