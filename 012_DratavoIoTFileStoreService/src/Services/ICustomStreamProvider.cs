namespace Dratavo.IoT.FileStoreService.Services
{
    public interface ICustomStreamProvider
    {
        /// <summary>
        /// The name of the file, including the extension.
        ///
        /// NOTE: This could be an absolute path if there is no actual file provided by
        /// the source. Implementations of this interface should strip away any slashes
        /// present in the name before returning this value.
        /// </summary>
        string FileName { get; }
        /// <summary>
        /// Whether an existing file with the same name may be replaced, rather than the upload
        /// being refused.
        /// </summary>
        bool Overwrite { get; }
        /// <summary>
        /// Whether the content is stored encrypted.
        /// </summary>
        bool Encrypt { get; }

        /// <summary>
        /// Returns the file's content as-is
        /// </summary>
        Task<Stream> ReadStreamAsync();
    }
}
