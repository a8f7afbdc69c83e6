using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

namespace Dratavo.Connect.ManagementServer.Cache
{
    // Node is declared in Node.cs; this file keeps the Tree of the IoT twin's Node.cs.

    /// <summary>
    /// Forest of int ids with an id-to-node index. An id named only as a parent gets a node but
    /// becomes a root only when it appears with a null parent.
    /// </summary>
    internal class Tree
    {
        private List<Node>? roots;
        private Dictionary<int, Node> index;

        public Tree()
        {
            // Starts empty, so roots and index are never null after construction.
            Clear();
        }

        private void Clear()
        {
            roots = new List<Node>();
            index = new Dictionary<int, Node>();
        }

        /// <summary>
        /// Replaces the whole tree. Pairs are (child, parent), and a null parent makes a root.
        /// Pairs may come in any order, since a missing parent node is created when first named.
        /// </summary>
        public void Load(List<(int, int?)> childParentPairs)
        {
            Clear();
            foreach (var kvp in childParentPairs)
            {
                Node? kvpChild = null;
                if (!index.ContainsKey(kvp.Item1))
                {
                    index[kvp.Item1] = new Node(kvp.Item1);
                }
                kvpChild = index[kvp.Item1];
                if (kvp.Item2 == null)
                {
                    roots?.Add(kvpChild);
                }
                else
                {
                    var kvpParentId = kvp.Item2.Value;
                    Node? kvpParent = null;
                    if (!index.ContainsKey(kvpParentId))
                    {
                        index[kvpParentId] = new Node(kvpParentId);
                    }
                    kvpParent = index[kvpParentId];
                    kvpChild.parent = kvpParent;
                    kvpParent.children.Add(kvpChild);
                }
            }
        }

        public IImmutableList<int> GetAllNodeIds()
        {
            return index.Keys.ToImmutableList();
        }

        public HashSet<int> GetAllRootIds()
        {
            return roots.Select(x => x.Id).ToHashSet();
        }

        /// <summary>
        /// Returns the first id in parents that equals a child or is an ancestor of one. Ids
        /// unknown to the tree are skipped, and null is returned when nothing matches.
        /// </summary>
        public int? FindParentMatchingChild(ICollection<int>? children, ICollection<int>? parents)
        {
            foreach (var child in children)
            {
                if (index.ContainsKey(child))
                {
                    Node childNode = index[child];
                    foreach (var parent in parents)
                    {
                        if (index.ContainsKey(parent))
                        {
                            Node parentNode = index[parent];
                            if (WalkToFindParent(childNode, parentNode))
                            {
                                return parentNode.Id;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns parent when it equals child or is an ancestor of child. Returns null otherwise,
        /// or when either id is unknown.
        /// </summary>
        public int? FindParentMatchingChild(int child, int parent)
        {
            if (index.ContainsKey(child))
            {
                Node childNode = index[child];
                if (index.ContainsKey(parent))
                {
                    Node parentNode = index[parent];
                    if (WalkToFindParent(childNode, parentNode))
                    {
                        return parentNode.Id;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// With leafOnly, leaves only. Otherwise the node and all descendants. For 1→{2,3} and
        /// 3→{4}, leafOnly gives {2,4}, otherwise {1,2,3,4}. A leaf start id is always returned,
        /// and an unknown id adds nothing. Recursion depth equals subtree depth.
        /// </summary>
        public HashSet<int> FindChildren(int nodeId, bool leafOnly = false, HashSet<int>? result= null)
        {
            result = result ?? new HashSet<int>();
            if (index.TryGetValue(nodeId, out Node? node))
            {
                if (node.children.Count == 0)
                {
                    result.Add(nodeId);
                    return result;
                }
                else
                {
                    if (!leafOnly)
                        result.Add(nodeId);
                    foreach (var child in node.children)
                    {
                        FindChildren(child.Id, leafOnly, result);
                    }
                }
            }
            return result;
        }

        // Walks up the hierarchy
        private bool WalkToFindParent(Node? child, Node? parent)
        {
            while (true)
            {
                if(child is null) 
                    return false;

                if(child is not null && parent is not null && child == parent)  
                    return true;

                child = child?.parent;
            }
        }

        public string Dump()
        {
            var buffer = new StringBuilder();
            foreach (var r in roots)
            {
                r.Printy(buffer, "", "");
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Creates missing nodes, links nodeId under parentId and drops it from roots. With a null
        /// parent it becomes a root, added at most once.
        /// </summary>
        public void UpdateNode(int nodeId, int? parentId)
        {
            if (!index.TryGetValue(nodeId, out Node? node))
            {
                node = new Node(nodeId);
                index[nodeId] = node;
            }

            Node? existingRoot = roots.FirstOrDefault(x => x.Id == nodeId);
            if (parentId != null)
            {
                if (!index.TryGetValue(parentId.Value, out Node? parent))
                {
                    parent = new Node(parentId.Value);
                    index[parentId.Value] = parent;
                }
                node.parent?.children.Remove(node);
                node.parent = parent;
                parent.children.Add(node);
                if (existingRoot != null)
                {
                    roots.Remove(node);
                }
            }
            else
            {
                node.parent?.children.Remove(node);
                node.parent = null;
                if (existingRoot == null)
                {
                    roots.Add(node);
                }
            }
        }

        /// <summary>
        /// Removes nodeId, hands its children to its parent and returns their ids. Returns an empty
        /// set when the id is unknown.
        /// </summary>
        public HashSet<int> RemoveNodeAndPromoteChildren(int nodeId)
        {

            var childrenIds = new HashSet<int>();

            if (index.Remove(nodeId, out var node))
            {
                if (node.parent == null)
                {
                    roots.Remove(node);
                }
                else
                {
                    node.parent.children.Remove(node);
                    node.parent.children.AddRange(node.children);
                }
                node.children.ForEach(x =>
                {
                    childrenIds.Add(x.Id);
                    x.parent = node.parent;
                });
            }

            return childrenIds;
        }

        /// <summary>
        /// Removes nodeId and every descendant from the index and returns all their ids, nodeId
        /// included. Returns empty when the id is unknown.
        /// </summary>
        public HashSet<int> RemoveSubTree(int nodeId)
        {
            var removed = new HashSet<int>();
            // Collected before removal, because FindChildren needs the node still indexed. It also
            // includes nodeId itself.
            var childrenIds = this.FindChildren(nodeId, false, null);

            if (index.Remove(nodeId, out var node))
            {
                if (node.parent == null)
                {
                    roots.Remove(node);
                }
                else
                {
                    node.parent.children.Remove(node);
                }

                foreach (var childId in childrenIds)
                {
                    index.Remove(childId);
                }

                removed.UnionWith(childrenIds);
                removed.Add(nodeId);
            }

            return removed;
        }

        /// <summary>
        /// rootId is -1 when the id is unknown. A root returns its own id.
        /// </summary>
        public bool TryGetRootId(int nodeId, out int rootId)
        {
            rootId = -1;
            if (index.TryGetValue(nodeId, out Node? node))
            {
                do
                {
                    if (node.parent == null)
                    {
                        rootId = node.Id;
                        return true;
                    }
                    node = node.parent;
                } while (node != null);
            }
            return false;
        }

        public HashSet<int> GetDirectChildren(int nodeId)
        {
            if (index.TryGetValue(nodeId, out Node? node))
            {
                return node.children.Select(node => node.Id).ToHashSet();
            }
            return new HashSet<int>();
        }

        /// <summary>
        /// Ordered from the node up to its root. For 4 under 3 under 1, this gives [4,3,1].
        /// </summary>
        public List<int> GetAllParentsIncludeSelf(int nodeId)
        {
            if (index.TryGetValue(nodeId, out Node? node))
            {
                var parents = new List<int>();
                do
                {
                    parents.Add(node.Id);
                    node = node.parent;
                } while (node != null);
                return parents;
            }
            return new List<int>();
        }

        /// <summary>
        /// Lazily yields (id, parentId) pairs from the start node downward. The start node's pair
        /// carries its own parent. Nothing is read until the sequence is enumerated.
        /// </summary>
        public IEnumerable<(int, int?)> WalkBfs(int startingNodeId)
        {
            if (!index.TryGetValue(startingNodeId, out Node startingNode))
            {
                yield break;
            }
            var queue = new Queue<Node>();
            queue.Enqueue(startingNode);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                yield return (node.Id, node.parent?.Id);
                foreach (var child in node.children)
                {
                    yield return (child.Id, child.parent?.Id);
                    child.children.ForEach(x => queue.Enqueue(x));
                }
            }
        }
    }
}
