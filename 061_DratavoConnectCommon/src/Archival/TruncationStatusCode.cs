/*
 * A three-way truncation result that separates nothing to do from success and from failure.
 */
namespace Dratavo.Connect.Common.Archival
{
	public enum TruncationStatusCode
	{
		Success,
		TruncationNotRequired,
		Failure,
	}
}
