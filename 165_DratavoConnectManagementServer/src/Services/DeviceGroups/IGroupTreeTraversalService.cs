using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Services.DeviceGroups
{
    /// <summary>
    /// Reads the device group hierarchy, which the docs say is stored as a closure table.
    /// GetSubTreeNodeIds and GetChildrenIds return ids, while the other members load DeviceGroup
    /// entities. GetSubTreeNodes leaves out the starting group itself. Only
    /// FindOrderedGroupAncestors promises an order, hierarchy order, and returns an IList.
    /// GetGroupAncestors gives the ancestors with no stated order, so use the ordered one whenever
    /// position matters, e.g. when building a path. GetDeviceAncestors starts from a device id, not
    /// a group id, and per its doc does not go through the closure table. GetChildren takes a
    /// loaded DeviceGroup rather than an id. Every member takes the caller's context, so these
    /// reads run inside the caller's transaction.
    /// </summary>
    public interface IGroupTreeTraversalService
    {
        /// <summary>
        /// Apply DFS algorithm to the device groups of all directions of the specified group in which the current node is
        /// treated as the only individual node out of its context during the iteration and recursion,
        /// with the closure table database model.
        /// </summary>
        /// <param name="context">The parameter db context for database operations in a transaction.</param>
        /// <param name="groupId">The parameter target group id.</param>
        /// <returns>Return all group ids of sub-tree.</returns>
        IEnumerable<int> GetSubTreeNodeIds(ApplicationDbContext context, int groupId);

        /// <summary>
        /// Apply DFS algorithm to the device groups of downward directions of the specified group in which the current node
        /// is treated as the only individual node out of its context during the iteration and recursion,
        /// with the closure table database model.
        /// </summary>
        /// <param name="context">The parameter db context for database operations in a transaction.</param>
        /// <param name="groupId">The parameter target group id.</param>
        /// <returns>Return all children group ids of the specified group.</returns>
        IEnumerable<int> GetChildrenIds(ApplicationDbContext context, int groupId);

        /// <summary>
        /// Apply DFS algorithm to the device groups of upward directions of the specified group in which the current node
        /// is treated as the only individual node out of its context during the iteration and recursion,
        /// with the closure table database model.
        /// </summary>
        /// <param name="context">The parameter db context for database operations in a transaction.</param>
        /// <param name="groupId">The parameter target group id.</param>
        /// <returns>Return all directed device groups ancestors of the specified group.</returns>
        IEnumerable<DeviceGroup> GetGroupAncestors(ApplicationDbContext context, int groupId);

        /// <summary>
        /// Apply DFS algorithm to the device groups of the device which is treated as the starting individual node from its
        /// context to traverse the group tree. For higher performance, DFS algorithm is decoupled with the closure table
        /// database model.
        /// </summary>
        /// <param name="context">The parameter db context for database operations in a transaction.</param>
        /// <param name="deviceId">The parameter target device id.</param>
        /// <returns>Return all directed device groups ancestors of the specified device.</returns>
        IEnumerable<DeviceGroup> GetDeviceAncestors(ApplicationDbContext context, int deviceId);

        /// <summary>
        /// Apply DFS algorithm to the device groups of all directions of the specified group in which the current node is
        /// treated as the only individual node out of its context during the iteration and recursion,
        /// with the closure table database model.
        /// </summary>
        /// <param name="context">The parameter db context for database operations in a transaction.</param>
        /// <param name="groupId">The parameter target group id.</param>
        /// <returns>Return all the sub tree nodes of the specified group excluding the specified group.</returns>
        IEnumerable<DeviceGroup> GetSubTreeNodes(ApplicationDbContext context, int groupId);

        /// <summary>
        /// Apply DFS algorithm to the device groups of all directions of the specified group in which the current node is
        /// treated as the only individual node out of its context during the iteration and recursion.
        /// with the closure table database model.
        /// </summary>
        /// <param name="context">The parameter db context for database operations in a transaction.</param>
        /// <param name="root">The parameter target device group model instance.</param>
        /// <returns>Return the children of the specified group from its context.</returns>
        IEnumerable<DeviceGroup> GetChildren(ApplicationDbContext context, DeviceGroup root);

        /// <summary>
        /// Apply DFS algorithm to the device groups of upward directions of the specified group in which the current node
        /// is treated as the only individual node out of its context during the iteration and recursion.
        /// with the closure table database model.
        /// </summary>
        /// <param name="groupId">The parameter target device group id.</param>
        /// <param name="context">The parameter db context for database operations in a transaction.</param>
        /// <returns>Return all directed device groups ancestors of the specified group, in a hierarchy order.</returns>
        IList<DeviceGroup> FindOrderedGroupAncestors(ApplicationDbContext context, int groupId);
    }
}
