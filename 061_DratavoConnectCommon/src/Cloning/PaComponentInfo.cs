/*
 * PA component entry with an id, cluster state and role as integers, and an optional cluster
 * protocol adapter id.
 */
namespace Dratavo.Connect.Common.Cloning;

public class PaComponentInfo : ConnectComponentInfo
{
    public int Id { get; set; }
    public int ClusterState { get; set; }
    public int ClusterRole { get; set; }
    public int? ClusterProtocolAdapterId { get; set; }
}
