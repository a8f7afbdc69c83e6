using System;
using System.Security.Cryptography;
using Dratavo.Utilities;

namespace Dratavo.Tools
{
    /// <summary>
    /// Represents an arbitrary content with associated ETag used to describe this content.
    /// </summary>
    public sealed class ETaggedContent : ITaggedContent
    {
        /// <summary>
        /// Filled from the provider on first access to Content or ETag. The provider runs at most
        /// once and later reads return that same array, so changing its bytes afterwards leaves a
        /// computed ETag out of date.
        /// </summary>
        private readonly Lazy<byte[]> _content;
        private readonly Lazy<string> _etag;

        /// <summary>
        /// Initializes a new instance of the <see cref="Dratavo.Tools.ETaggedContent"/> class.
        /// </summary>
        /// <param name="content">Content which ETag is calculated.</param>
        public ETaggedContent(byte[] content) : this(() => content)
        {
            // Runs after the chained constructor, but the captured array is only read lazily, so a
            // null is still rejected before any provider call.
            Guard.ArgumentNotNull(content, () => content);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dratavo.Tools.ETaggedContent"/> class.
        /// </summary>
        /// <param name="contentProvider">Delegate that provide data for the ETag calculation.</param>
        public ETaggedContent(Func<byte[]> contentProvider)
        {
            Guard.ArgumentNotNull(contentProvider, () => contentProvider);
            _content = new Lazy<byte[]>(contentProvider);
            // The hash reads _content, so asking for the ETag first also loads the content. Equal
            // bytes always give equal tags: SHA-1 is 20 bytes, so the tag is a 28-character Base64
            // string.
            _etag = new Lazy<string>(() =>    { using (var sha1 = SHA1.Create()) return Convert.ToBase64String(sha1.ComputeHash(_content.Value)); });
        }

        /// <summary>
        /// Gets the ETag calculated base on content.
        /// </summary>
        public string ETag { get { return _etag.Value; } }

        /// <summary>
        /// Gets array of bytes that represents associated content.
        /// </summary>
        public byte[] Content { get { return _content.Value; } }
    }
}
