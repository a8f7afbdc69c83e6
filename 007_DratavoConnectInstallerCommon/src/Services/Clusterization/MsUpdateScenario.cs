namespace Dratavo.Connect.Installer.Common.Services.Clusterization;

/// <summary>
/// The default value, 0, is NoMsUpdate rather than Invalid, so an unassigned field reads as a plain
/// update.
/// </summary>
public enum MsUpdateScenario
{
	/// <summary>
	/// There is no infrastructure MS migration planned by the installer but just a usual update or adding of Protocol Adapters.
	/// </summary>
	NoMsUpdate,

	/// <summary>
	/// Installer does not have any data to decide if it's an MS Update or not.
	/// </summary>
	Invalid, 
	
	/// <summary>
	/// If we can run MS in standalone mode (we can set any number of cluster nodes there).
	/// </summary>
	StandaloneMsUpdate,

	/// <summary>
	/// Active node from MS cluster (primary node).
	/// </summary>
	ClusterActiveMsUpdate,

	/// <summary>
	/// MS cluster node in failover mode (secondary node).
	/// </summary>
	ClusterFailoverMsUpdate
}
