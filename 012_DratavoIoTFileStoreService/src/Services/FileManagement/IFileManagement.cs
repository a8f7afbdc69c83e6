using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.FileStoreService.Pagination;

namespace Dratavo.IoT.FileStoreService.Services.FileManagement
{
    public interface IFileManagement
    {
        /// <summary>
        /// Get file items endpoint to support pagination with the following query parameters.
        /// </summary>
        /// <param name="itemsQuery">Items to skip/take/sort and the sort order.</param>
        /// <returns>A Tuple containing the list of FileStoreEntry and the total count of all entries.</returns>
        Task<(List<FileStoreEntry>, int)> GetItemsAsync(FileStoreItemsQuery itemsQuery);

        /// <summary>
        /// Gets an entry from the file store based on the key provided.
        /// </summary>
        /// <param name="fileStoreKey">The key which maps to a row in the fileStore.</param>
        /// <returns>A <see cref="FileStoreEntry"> if found, null otherwise.</see></returns>
        Task<FileStoreEntry?> GetFileStoreEntryByTokenAsync(string fileStoreKey);
        /// <summary>
        /// Creates a new entry under folderPath from the upload request.
        /// </summary>
        Task<FileStoreEntry> AddFileStoreEntryAsync(IFileProvider streamProvider, string folderPath, FileUploadRequest uploadRequest);
        /// <summary>
        /// Appends content to an entry that already exists; a null offset leaves the position to
        /// the implementation.
        /// </summary>
        Task<FileStoreEntry> InsertIntoFileStoreEntryAsync(FileStoreEntry existingEntry, IFileProvider streamProvider, long? contentOffset);
        /// <summary>
        /// The encrypted flag chooses whether the stream is decrypted on read, so it has to match
        /// how the file was stored.
        /// </summary>
        Task<Stream> GetDataStreamForFileAsync(string path, bool encrypted);
        bool PhysicalFileExists(string path);
        /// <summary>
        /// Returns false rather than throwing when the update cannot be applied.
        /// </summary>
        Task<bool> TryUpdateFileStoreEntryAsync(FileMetadataUpdateRequest updateRequest);
        Task UpdateMultipleRemovalDatesAsync(FileListRemovalUpdateRequest updateRequest);
        void CreateFolderIfNotExist(string path);
        Task<List<FileStoreEntry>> GetItemsScheduledForRemovalAsync();
        /// <summary>
        /// Returns the entries that were actually deleted, which may be fewer than the tokens
        /// given.
        /// </summary>
        Task<List<FileStoreEntry>> DeleteMultipleAsync(string[] fileTokens);
        Task<FileStoreTotalCount> GetFileCountAsync();
        /// <summary>
        /// With suppressException set, failures are not raised, and null is returned when nothing
        /// was deleted.
        /// </summary>
        Task<FileStoreEntry?> DeleteFileByTokenAsync(string token, bool suppressException = false);
    }
}
