using System.Threading.Channels;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    /// <summary>
    /// Extension methods for <see cref="ChannelReader{T}"/>.
    /// </summary>
    public static class ChannelReaderExtensions
    {
        /// <summary>
        /// Drains all currently available items from the channel without blocking.
        /// Call this method once the channel's <see cref="ChannelReader{T}.Completion"/>
        /// task has finished to retrieve any residual items written by producers.
        /// </summary>
        /// <typeparam name="T">The type of items in the channel.</typeparam>
        /// <param name="reader">The channel reader to drain from.</param>
        /// <returns>All currently available items from the channel.</returns>
        public static IEnumerable<T> Flush<T>(this ChannelReader<T> reader)
        {
            // The method is lazy: nothing is read until the result is enumerated, and each
            // enumeration removes what it yields. It stops at the first empty read, even if the
            // channel has not completed.
            while (reader.TryRead(out var item))
            {
                yield return item;
            }
        }
    }
}
