using System.Collections.Generic;
using System.Threading.Channels;

namespace Dratavo.IoT.Protocols.Stacks.Base;

public static class ChannelReaderExtensions
{
    /// <summary>
    /// Flushes the content of the channel.
    /// </summary>
    public static IEnumerable<T> Flush<T>(this ChannelReader<T> reader)
    {
        while (reader.TryRead(out T? item))
        {
            yield return item;
        }
    }
}
