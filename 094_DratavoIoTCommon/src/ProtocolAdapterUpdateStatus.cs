/*
 * Update progress of a protocol adapter; Unknown is the zero default.
 */
namespace Dratavo.IoT.Common;

public enum ProtocolAdapterUpdateStatus
{
	Unknown = 0,
	InProgress = 1,
	UpToDate = 2,
	Failed = 3,
	NeedsUpdate = 4,
	PreparingForUpdate = 5,
}
