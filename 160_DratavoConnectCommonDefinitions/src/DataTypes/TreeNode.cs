using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.Common.Definitions.DataTypes
{
  /// <summary>
  /// A node that may have several parents as well as several children. Both are hash sets, so
  /// linking the same node twice has no effect.
  /// </summary>
  public class TreeNode<TEntity, TEntityId> : ITreeNode<TEntity, TEntityId>
    where TEntity : INodeEntity<TEntityId>
  {
    private readonly HashSet<ITreeNode<TEntity, TEntityId>> children =
      new HashSet<ITreeNode<TEntity, TEntityId>>();

    private readonly HashSet<ITreeNode<TEntity, TEntityId>> parents =
      new HashSet<ITreeNode<TEntity, TEntityId>>();

    public TreeNode(TEntity entity)
    {
      Entity = entity;
    }

    public TEntityId Id
    {
      get => Entity.Id;
    }

    public TEntity Entity { get; private set; }

    public IReadOnlyCollection<ITreeNode<TEntity, TEntityId>> Parents
    {
      get => parents;
    }

    public IReadOnlyCollection<ITreeNode<TEntity, TEntityId>> Children
    {
      get => children;
    }

    /// <summary>
    /// Returns all child nodes of the specified node.
    /// </summary>
    /// <param name="node">The node to get all child nodes from.</param>
    /// <returns>All child nodes</returns>
    public static IEnumerable<ITreeNode<TEntity, TEntityId>> GetAllChildNodes(ITreeNode<TEntity, TEntityId> node)
    {
      if (node == null)
      {
        // A null node gives null rather than an empty sequence.
        return null;
      }

      // To get rid of duplicated nodes, collect them in a set.
      var pool = new HashSet<ITreeNode<TEntity, TEntityId>>();

      // Walks descendants breadth-first. The start node is not included in the result unless it is
      // its own descendant. A node reached by several paths is expanded once and stored once in the pool.
      IList<ITreeNode<TEntity, TEntityId>> currentChildren = new List<ITreeNode<TEntity, TEntityId>>(node.Children);

      while (currentChildren.Count > 0)
      {
        var currentChild = currentChildren[0];
        currentChildren.RemoveAt(0);
        if (!pool.Add(currentChild))
        {
          continue;
        }

        foreach (var grandChild in currentChild.Children)
        {
          currentChildren.Add(grandChild);
        }
      }

      return pool;
    }

    public void UpdateEntity(TEntity entity)
    {
      Entity = entity;
    }

    public void AddParent(ITreeNode<TEntity, TEntityId> node)
    {
      if (node == null)
      {
        throw new ArgumentNullException("Cannot add a null node");
      }

      parents.Add(node);
    }

    public void AddChild(ITreeNode<TEntity, TEntityId> node)
    {
      if (node == null)
      {
        throw new ArgumentNullException("Cannot add a null node");
      }

      // Also records this node as the child's parent, so both directions stay linked. AddParent
      // alone updates only its own side.
      children.Add(node);
      node.AddParent(this);
    }

    public IList<ITreeNode<TEntity, TEntityId>> GetAncestorsAndSelf()
    {
      var result = GetAncestors();
      // GetAncestors builds a new list on each call, so appending self changes no stored state.
      // Self always comes last.
      result.Add(this);
      return result;
    }

    public IList<ITreeNode<TEntity, TEntityId>> GetAncestors()
    {
      // The result set also serves as the visited set, so an ancestor shared by several branches
      // is queued only once.
      var result = new HashSet<ITreeNode<TEntity, TEntityId>>();

      var queue = new Queue<ITreeNode<TEntity, TEntityId>>();
      foreach (var parent in parents)
      {
        queue.Enqueue(parent);
        result.Add(parent);
      }

      while (queue.Count > 0)
      {
        var node = queue.Dequeue();
        foreach (var parent in node.Parents)
        {
          if (!result.Contains(parent))
          {
            queue.Enqueue(parent);
            result.Add(parent);
          }
        }
      }

      return result.ToList();
    }
  }
}
