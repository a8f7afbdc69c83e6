namespace Dratavo.InfoExtraction.Models
{
    /// <summary>
    ///     Full description of an application: file, publisher and hash information
    /// </summary>
    public class FullApplicationDescription
    {
        /// <summary>
        ///     Gets or sets the file information
        /// </summary>
        public FileInfo FileInfo { get; set; }

        /// <summary>
        ///     Gets or sets the publisher information
        /// </summary>
        public PublisherInfo PublisherInfo { get; set; }

        /// <summary>
        ///     Gets or sets the hash information
        /// </summary>
        public HashInfo HashInfo { get; set; }
    }
}
