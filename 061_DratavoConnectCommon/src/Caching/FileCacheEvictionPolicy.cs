/*
 * Choices for which cached files a file cache evicts first.
 */
namespace Dratavo.Connect.Common.Caching;

public enum FileCacheEvictionPolicy 
{
	SmallestFilesFirst,
	LeastRecentlyUsed
}
