namespace Dratavo.Connect.Common.ApiRateLimit
{
	/// <summary>
	/// A named rate limiting policy the application exposes; its name keys the limiters chain in
	/// configuration. IgnoreIpPartitioning puts all clients of the policy in one partition.
	/// </summary>
	public record ExistingRatePolicyInfo(string Name, bool IgnoreIpPartitioning);
}
