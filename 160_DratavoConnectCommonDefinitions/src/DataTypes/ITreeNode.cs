/*
 * Describes a node that wraps one entity and may have several parents and children, with calls to
 * list its ancestors with or without the node itself.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Common.Definitions.DataTypes
{
  public interface ITreeNode<TEntity, TEntityId>
  {
    TEntityId Id { get; }

    TEntity Entity { get; }

    IReadOnlyCollection<ITreeNode<TEntity, TEntityId>> Parents { get; }

    IReadOnlyCollection<ITreeNode<TEntity, TEntityId>> Children { get; }

    void AddChild(ITreeNode<TEntity, TEntityId> node);

    IList<ITreeNode<TEntity, TEntityId>> GetAncestors();

    IList<ITreeNode<TEntity, TEntityId>> GetAncestorsAndSelf();

    void AddParent(ITreeNode<TEntity, TEntityId> node);

    void UpdateEntity(TEntity entity);
  }
}
