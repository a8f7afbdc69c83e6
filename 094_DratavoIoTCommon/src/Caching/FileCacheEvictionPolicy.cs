/*
 * Order in which a file cache picks files to evict.
 */
namespace Dratavo.IoT.Common.Caching;

public enum FileCacheEvictionPolicy
{
	SmallestFilesFirst,
	LeastRecentlyUsed,
}
