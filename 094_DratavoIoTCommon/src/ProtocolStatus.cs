/*
 * Connection state of a protocol; Disconnected is the zero default.
 */
namespace Dratavo.IoT.Common;

public enum ProtocolStatus
{
	Disconnected = 0,
	Connected = 1,
	Initialized = 2,
	OnHold = 3,
}
