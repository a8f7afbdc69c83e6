/*
 * Holds the per-member results of an action run across a cluster of protocol adapters, stored in
 * ActionResponse.Metadata under the single ActionResponseMetadataIds key.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.Common.Extensions;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class ActionResponseClusterMetadata
    {
        public List<ActionResponseClusterMetadataItem> Items { get; private set; }

        public ActionResponseClusterMetadata()
        {
            Items = new List<ActionResponseClusterMetadataItem>();
        }

        public ActionResponseClusterMetadata(List<ActionResponseClusterMetadataItem> items)
        {
            // A null list is replaced, so Items is never null after either constructor.
            Items = items ?? new List<ActionResponseClusterMetadataItem>();
        }

        public override string ToString()
        {
            // Logs as "[MemberPaInternalId=a Success=True], ...", and as an empty string when
            // there are no items.
            return Items != null && Items.Any() ? Items.ToCommaSeparated() : "";
        }
    }

    public class ActionResponseClusterMetadataItem
    {
        public string? MemberPaInternalId { get; set; }
        public bool Success { get; set; }

        public override string ToString()
        {
            return $"[MemberPaInternalId={MemberPaInternalId} Success={Success}]";
        }
    }

    public enum ActionResponseMetadataIds
    {
        /// <summary>
        /// This is the only key defined for ActionResponse.Metadata.
        /// </summary>
        ActionResponseClusterMetadata
    }
}
