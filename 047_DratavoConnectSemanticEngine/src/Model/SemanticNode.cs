/*
 * Models entity inheritance as a graph in which each node wraps one semantic entity and may have
 * several parents and children. Links are made through AddChild, which also registers the reverse
 * parent link. Traversal helpers collect descendants or ancestors breadth-first, using sets so
 * that a node reachable by more than one path is listed once.
 */
using Dratavo.Connect.SemanticEngine.Models;
using Dratavo.Connect.SemanticEngine.Parser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.SemanticEngine.Model
{
    internal interface ISemanticNode
    {
        string Id { get; }

        ISemanticEntity Entity { get; }

        IReadOnlyList<ISemanticNode> Parents { get; }

        IReadOnlyList<ISemanticNode> Children { get; }

        void AddChild(ISemanticNode node);

        IList<ISemanticNode> GetAncestors();

        IList<ISemanticNode> GetAncestorsAndSelf();

        void AddParent(ISemanticNode node);
    }

    internal class SemanticNode : ISemanticNode
    {
        private readonly List<ISemanticNode> children = new List<ISemanticNode>();
        private readonly List<ISemanticNode> parents = new List<ISemanticNode>();

        internal SemanticNode(ISemanticEntity entity)
        {
            this.Entity = entity;
        }

        /// <summary>
        /// Mirrors the entity id, which is also the key the registry stores the node under.
        /// </summary>
        public string Id => this.Entity.Id;

        public ISemanticEntity Entity { get; }

        public IReadOnlyList<ISemanticNode> Parents => this.parents;

        public IReadOnlyList<ISemanticNode> Children => this.children;

        /// <summary>
        /// Get all child nodes in the semantic node tree.
        /// </summary>
        public static IEnumerable<ISemanticNode> GetAllChildNodes(ISemanticNode node)
        {
            // A null node yields null, not an empty sequence.
            if (node == null)
            {
                return null;
            }

            // The set both collects the result and marks visited nodes. For example, if B and C
            // are children of A and both are parents of D, D is returned once and expanded once.
            // The start node itself is included only if it is reachable as its own descendant.
            var children = new HashSet<ISemanticNode>();
            var queue = new Queue<ISemanticNode>(node.Children);

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (!children.Add(current))
                {
                    continue;
                }

                foreach (var child in current.Children)
                {
                    queue.Enqueue(child);
                }
            }

            return children;
        }

        public void AddParent(ISemanticNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("Cannot add a null node");
            }

            // No reverse link and no duplicate check are made here; AddChild is the call that
            // keeps both sides consistent.
            this.parents.Add(node);
        }

        public void AddChild(ISemanticNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("Cannot add a null node");
            }

            this.children.Add(node);
            // Completes the two-way link, so the child's Parents list contains this node.
            node.AddParent(this);
        }

        public IList<ISemanticNode> GetAncestorsAndSelf()
        {
            var ancestors = this.GetAncestors();
            // Self is appended after all ancestors, so it is the last element of the list.
            ancestors.Add(this);
            return ancestors;
        }

        public IList<ISemanticNode> GetAncestors()
        {
            // The set stops a shared ancestor (a diamond) from being queued twice.
            var ancestors = new HashSet<ISemanticNode>();
            var frontier = new Queue<ISemanticNode>();
            foreach (var parent in this.parents)
            {
                frontier.Enqueue(parent);
                ancestors.Add(parent);
            }

            while (frontier.Count > 0)
            {
                var q = frontier.Dequeue();
                foreach (var parent in q.Parents)
                {
                    if (!ancestors.Contains(parent))
                    {
                        frontier.Enqueue(parent);
                        ancestors.Add(parent);
                    }
                }
            }

            // Built from a HashSet, so the order of ancestors in the list is not guaranteed.
            return ancestors.ToList();
        }
    }
}
