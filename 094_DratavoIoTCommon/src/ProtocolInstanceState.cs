/*
 * Lifecycle state of a protocol instance, from unconfigured to running.
 */
namespace Dratavo.IoT.Common;

public enum ProtocolInstanceState
{
	NotConfigured = 0,
	NotRunning = 1,
	Running = 2,
}
