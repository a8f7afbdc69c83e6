/*
 * Gives a tree entity an Id, which TreeNode exposes as its own Id.
 */
namespace Dratavo.Connect.Common.Definitions.DataTypes
{
  public interface INodeEntity<TEntityId>
  {
    TEntityId Id { get; }
  }
}
