/*
 * Holds one result per cluster member and turns the list into a single comma-separated string,
 * which ActionResponse.ToString prints when this object is a Metadata value.
 */
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.TransactionEngine.Communication;

public class ActionResponseClusterMetadata
{
    public List<ActionResponseClusterMetadataItem> Items { get; private set; }

    public ActionResponseClusterMetadata()
    {
        Items = new List<ActionResponseClusterMetadataItem>();
    }

    public ActionResponseClusterMetadata(List<ActionResponseClusterMetadataItem> items)
    {
        // A null list becomes an empty one, so Items is never null after either constructor.
        Items = items ?? new List<ActionResponseClusterMetadataItem>();
    }


    public override string ToString()
    {
        return (Items != null && Items.Any()) ?
            Items.ToCommaSeparated()
            : "";
    }
}
