using System.IO;

namespace Dratavo.Connect.Common.Caching;

/// <summary>
/// A cached file: its metadata and a stream over its content. EmptyData has neither.
/// </summary>
public record CachedData<TMeta>(TMeta Metadata, Stream Stream)
{
    public static CachedData<TMeta> EmptyData { get; } = new(default(TMeta), null);
}
