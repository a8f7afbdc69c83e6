/*
 * Availability states of a protocol adapter within a cluster.
 */
namespace Dratavo.IoT.Common.Clusterization;

public enum ProtocolAdapterClusterState
{
	NotRunning,
	NotInitialized,
	Available,
	OnHold,
}
