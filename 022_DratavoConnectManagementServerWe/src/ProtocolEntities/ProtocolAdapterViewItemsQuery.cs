/*
 * Items query with one extra boolean flag that defaults to true.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.ProtocolEntities
{
    using Common;

    public class ProtocolAdapterViewItemsQuery : ItemsQuery
    {
        public bool AlwaysIncludeClusterPaInResult { get; set; } = true;
    }
}
