namespace Dratavo.IoT.Common.Clusterization;

/// <summary>
/// Distinguishes the PA's clustering logic:
/// NotClustered (legacy/irrelevant), Cluster (participates in leader election), or ClusterMember (clusterable + manual host assignment).
/// </summary>
public enum ProtocolAdapterClusterRole
{
	/// <summary>
	/// Zero is NotClustered, so a default value means no clustering.
	/// </summary>
	NotClustered = 0,
	Cluster = 1,
	ClusterMember = 2,
}
