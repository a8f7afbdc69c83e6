namespace Dratavo.Tools
{
    /// <summary>
    /// Represents an arbitrary content with associated ETag used to describe this content.
    /// </summary>
    /// <remarks>
    /// This is a marker interface to help with distribution of content based on the content ETag.
    /// </remarks>
    public interface ITaggedContent
    {
        /// <summary>
        /// Gets the ETag of the content.
        /// </summary>
        string ETag { get; }

        /// <summary>
        /// Gets array of bytes that represents associated content.
        /// </summary>
        byte[] Content { get; }
    }
}
