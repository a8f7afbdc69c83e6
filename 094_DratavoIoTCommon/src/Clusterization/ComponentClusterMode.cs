/*
 * Role a component holds in a cluster; Unknown is the zero default.
 */
namespace Dratavo.IoT.Common.Clusterization;

public enum ComponentClusterMode
{
	Unknown = 0,
	Standby = 1,
	Boss = 2,
	Standalone = 3,
}
