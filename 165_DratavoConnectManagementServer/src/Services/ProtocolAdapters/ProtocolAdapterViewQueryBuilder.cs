/*
 * Builds sorted, paged views of protocol adapters, where each result pairs an adapter with its
 * cluster members. The constructor indexes every adapter by Id. Before paging, PrePaginateCallback
 * keeps non-clustered and cluster adapters as top-level items, files each member under its cluster
 * parent in childrenPerParent, and pulls in a parent from the full set when the filter dropped it.
 * Convert then reads childrenPerParent, so it relies on PrePaginateCallback having run first on
 * the same instance.
 */
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.SearchQuery;
using Dratavo.Connect.ManagementServer.WebEntities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.ProtocolAdapters
{
    public class ProtocolAdapterViewQueryBuilder : BaseEntityQueryBuilderConverter<ProtocolAdapterView, ProtocolAdapterClusterStructureView>
    {
        /// <summary>
        /// Every adapter passed to the constructor, keyed by Id; a filtered-out cluster parent can
        /// still be found here.
        /// </summary>
        private Dictionary<int, ProtocolAdapterView> allPas;
        /// <summary>
        /// Cluster parent Id to its members; PrePaginateCallback fills it and Convert reads it.
        /// </summary>
        private Dictionary<int, List<ProtocolAdapterView>> childrenPerParent;
        public IEnumerable<ProtocolAdapterView> AllPas => allPas.Values;

        public ProtocolAdapterViewQueryBuilder(IEnumerable<ProtocolAdapterView> allPas)
        {
            // ToDictionary throws on duplicate Ids.
            this.allPas = allPas.ToDictionary(key => key.Id, val => val);
            childrenPerParent = new Dictionary<int, List<ProtocolAdapterView>>();
        }
        protected override object PropertySelector(ProtocolAdapterView p, string propertyName)
        {
            // Trimming and lowercasing let " Name " match "name"; any other name throws
            // InvalidArgumentException with InvalidSortProperty.
            switch (propertyName.Trim().ToLowerInvariant())
            {
                case "name": return p.Name;
                case "address": return p.Address;
                case "isconnected": return p.IsConnected;
                case "clusterrole": return p.ClusterRole;
                case "componenttype": return p.ComponentType;
                case "clusterstate": return p.ClusterState;
                case "clusterpaid": return p.ClusterProtocolAdapterId;
                case "status": return p.Status;
                case "protocolname": return p.ProtocolNamesList;
                case "protocoladapterupdatestatus": return p.ProtocolAdapterUpdateStatus;
                default: throw new InvalidArgumentException(ErrorCode.InvalidSortProperty, nameof(propertyName));
            }
        }

        /// <summary>
        /// Expects an already lowercased name; "protocolname" can be read by PropertySelector but
        /// is not accepted as a sort property here.
        /// </summary>
        protected override bool IsSortPropertyValid(string propertyLowercased)
        {
            switch (propertyLowercased)
            {
                case "name":
                case "address":
                case "isconnected":
                case "clusterrole":
                case "clusterpaid":
                case "componenttype":
                case "clusterstate":
                case "status":
                case "protocoladapterupdatestatus":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Group Pas by cluster / standalone 
        /// </summary>
        /// <param name="filteredItems">All PAs to group</param>
        /// <returns>Grouped PAs</returns>
        protected override System.Collections.Generic.IEnumerable<ProtocolAdapterView> PrePaginateCallback(IEnumerable<ProtocolAdapterView> filteredItems)
        {
            List<ProtocolAdapterView> standaloneOrParents = new List<ProtocolAdapterView>();
            // Non-clustered adapters go in this dictionary too, so it holds every top-level
            // adapter; duplicate Ids in filteredItems throw.
            Dictionary<int, ProtocolAdapterView> parentsStarted = filteredItems
                .Where(x => x.ClusterRole == ProtocolAdapterClusterRole.NotClustered || x.ClusterRole == ProtocolAdapterClusterRole.Cluster)
                .ToDictionary(key => key.Id, val => val);

            foreach (var pa in filteredItems.Where(x => x.ClusterRole == ProtocolAdapterClusterRole.ClusterMember))
            {
                // A member with no cluster Id is listed on its own at the top level.
                if (pa.ClusterProtocolAdapterId.HasValue)
                {
                    // Find the parent.
                    // If it's not in the page of items we're about to paginate, look for it within all PAS and include it
                    // in the relevant result page
                    int parentId = pa.ClusterProtocolAdapterId.Value;
                    ProtocolAdapterView parent;
                    if (!parentsStarted.TryGetValue(parentId, out parent))
                    {
                        // A parent missing from both the filtered set and the full set leaves its
                        // member listed on its own.
                        if (allPas != null && allPas.TryGetValue(parentId, out parent))
                            parentsStarted[parentId] = parent;
                        else
                        {
                            standaloneOrParents.Add(pa);
                            continue;
                        }
                    }

                    if (!childrenPerParent.TryGetValue(parentId, out List<ProtocolAdapterView> children))
                    {
                        children = new List<ProtocolAdapterView>();
                        childrenPerParent.Add(parentId, children);
                    }

                    children.Add(pa);
                }
                else
                    standaloneOrParents.Add(pa);
            }

            // Parents and non-clustered adapters come first, then orphaned members. For example,
            // filtered {A not clustered, C cluster with Id 5, M member of 5, N member of 9, where
            // 9 is unknown} gives [A, C, N], with childrenPerParent[5] = [M].
            return parentsStarted.Values.Concat(standaloneOrParents);
        }

        protected override ProtocolAdapterClusterStructureView Convert(ProtocolAdapterView obj)
        {
            // When no members were recorded, children stays null, so ClusterMembers is null rather
            // than empty.
            childrenPerParent.TryGetValue(obj.Id, out var children);
            return new ProtocolAdapterClusterStructureView
            {
                ProtocolAdapter = obj,
                ClusterMembers = children
            };
        }
    }
}
