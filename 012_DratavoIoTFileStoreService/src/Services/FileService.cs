/*
 * Lists, looks up, downloads, uploads, partially inserts, updates and deletes stored files. Input
 * is validated here, storage work is passed to the file management layer, and results are shaped
 * as FileStoreView objects carrying the download base URL. Token lookups go through
 * GetFileStoreEntryByTokenAsync, which may answer from the file cache before falling back to
 * GetFileStoreCoreAsync. Insert and the delete paths invalidate the token in the cache when it is
 * enabled, so later downloads re-read the data. Uploads run in order: read the request, check
 * reader errors, sanitize the name, validate name, folder and description, then store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Serilog;
using Dratavo.IoT.Common.Caching;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.FileStoreService.DataAccess;
using Dratavo.IoT.FileStoreService.DataAccess.Models;
using Dratavo.IoT.FileStoreService.ErrorHandling;
using Dratavo.IoT.FileStoreService.ErrorHandling.Exceptions;
using Dratavo.IoT.FileStoreService.Helpers;
using Dratavo.IoT.FileStoreService.Options;
using Dratavo.IoT.FileStoreService.Pagination;
using Dratavo.IoT.FileStoreService.Services.FileManagement;


namespace Dratavo.IoT.FileStoreService.Services
{
    public class FileService(IFileManagement fileManagement,
        IOptions<FileStoreOptions> fileStoreOptions,
        IFileUrlOverrideService fileUrlOverrideService,
        IFileCache<FileStoreEntry> fileCache) : IFileService
    {
        /// <summary>
        /// The logger is tagged with the declaring type and shared by all instances, including the
        /// static validators.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);
        private readonly IFileManagement FileManagement = fileManagement;
        /// <summary>
        /// Value is captured once here; its RootFolderName is used to build the physical paths that
        /// the existence checks test.
        /// </summary>
        private readonly FileStoreOptions fileStoreOptions = fileStoreOptions.Value;
        private readonly IFileCache<FileStoreEntry> FileCache = fileCache;
        private readonly IFileUrlOverrideService FileUrlOverrideService = fileUrlOverrideService;

        /// <summary>
        /// The cache is stopped only when it is enabled; with the cache off, this does nothing.
        /// </summary>
        public void Stop()
        {
            if (FileCache.IsEnabled)
            {
                FileCache.Stop();
            }
        }

        public async Task<PaginatedItems<FileStoreView>> GetFileStoreViewListAsync(FileStoreItemsQuery itemsQuery)
        {
            // Normalizes the query in place: the search text is sanitized, the sort name is
            // mapped, and Skip and Take are range-checked, so the file management layer receives
            // the canonical sort property.
            ValidateNormalizeItemsQuery(itemsQuery);
            var (fileStoreEntries, totalCount) = await FileManagement.GetItemsAsync(itemsQuery);

            // A null UserVisible is treated as visible, and the purpose is derived back from each
            // entry's folder path.
            var fileStoreViews = fileStoreEntries
                .Select(x => new FileStoreView(
                    x,
                    FileUrlOverrideService.BaseUrlDownload,
                    x.UserVisible.GetValueOrDefault(true),
                    x.Encrypted,
                    x.FolderPath.ToFileStoreFilePurpose(),
                    x.Extension))
                .ToList();

            return new PaginatedItems<FileStoreView>
            {
                TotalCount = totalCount,
                Items = fileStoreViews
            };
        }

        public async Task<IFileStoreView> GetFileStoreViewByTokenAsync(string fileToken, bool checkCertificate)
        {
            // checkCertificate bypasses the cache and makes the core lookup open the stored file
            // and set IsX509CertificateData; takeIfRemoved true means entries past their removal
            // date are still returned.
            var fileStoreEntry = await GetFileStoreEntryByTokenAsync(fileToken, true, checkCertificate);

            return new FileStoreView(fileStoreEntry,
                FileUrlOverrideService.BaseUrlDownload,
                fileStoreEntry.UserVisible.GetValueOrDefault(true),
                fileStoreEntry.Encrypted,
                fileStoreEntry.FolderPath.ToFileStoreFilePurpose(),
                fileStoreEntry.Extension);
        }

        public async Task<(Stream file, string filername)> GetDataStreamForDownloadAsync(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new InvalidArgumentException(ErrorCode.InvalidUrl, "Invalid url");
            }

            // This factory loads the entry, rejecting removed ones, checks that the physical file
            // exists and opens its data stream with the Encrypted flag. It serves both as the
            // cache's fill function and as the direct path.
            Func<Task<CachedData<FileStoreEntry>>> cacheDataGetter = async () =>
            {
                var fileStoreEntry = await GetFileStoreEntryByTokenAsync(token);
                var filePath = ValidateFileStoreEntryLocation(fileStoreEntry);

                var stream = await FileManagement.GetDataStreamForFileAsync(filePath, fileStoreEntry.Encrypted);
                return new CachedData<FileStoreEntry>(fileStoreEntry, stream);
            };

            // Starts empty, so with the cache disabled the check below always falls through to the
            // factory.
            var cachedEntry = CachedData<FileStoreEntry>.EmptyData;
            if (FileCache.IsEnabled)
            {
                cachedEntry = await FileCache.GetOrAddAsync(token, cacheDataGetter);
            }

            // Also covers an enabled cache that yields no stream or metadata; the factory then
            // runs directly, outside the cache.
            if ((cachedEntry.Stream == null) || cachedEntry.Metadata == null)
            {
                Log.Information("Start Downloading (cache disabled). File token: {Token}", token);
                cachedEntry = await cacheDataGetter();
            }

            return new(cachedEntry.Stream, cachedEntry.Metadata.Name);
        }

        public async Task<IFileStoreView> UploadFileAsync(IncomingFileInfo fileInfo, FileUploadRequest fileUploadRequest)
        {
            // A read failure or cancellation surfaces from ReadToStreamAsync as
            // InvalidStateException with NotFinishedUpload.
            var fileReader = await ReadToStreamAsync(
                fileInfo,
                fileUploadRequest.Overwrite,
                fileUploadRequest.Encrypt)
                .ConfigureAwait(false);

            var folderPath = fileUploadRequest.FilePurpose.ToFolderPath();
            // Reader errors are checked before sanitizing, so an empty name is reported as such;
            // sanitizing comes before validation, so the validated name is the one that gets
            // stored.
            ValidateUploadStream(fileReader);
            fileReader.SanitizeFileName();
            await ValidateFileAndFolderPathAsync(fileReader, folderPath);

            var fileStoreEntry = await FileManagement.AddFileStoreEntryAsync(fileReader, folderPath, fileUploadRequest)
                .ConfigureAwait(false);

            Log.Information("Successfully uploaded file {FileReaderFileName} with purpose {FileStoreFilePurpose}",
                fileReader.FileName, fileUploadRequest.FilePurpose);
            // The encrypted flag comes from the reader and the purpose from the request, rather
            // than being derived from the stored entry.
            return new FileStoreView(fileStoreEntry, FileUrlOverrideService.BaseUrlDownload,
                fileStoreEntry.UserVisible.GetValueOrDefault(true), fileReader.Encrypt,
                fileUploadRequest.FilePurpose, fileStoreEntry.Extension);
        }

        public async Task<IFileStoreView?> InsertIntoFileAsync(IncomingFileInfo fileInfo, string token, long? contentOffset)
        {
            var fileReader = await ReadToStreamAsync(fileInfo)
                .ConfigureAwait(false);

            ValidateUploadStream(fileReader);
            fileReader.SanitizeFileName();

            // Passing takeIfRemoved as true allows inserting into an entry whose removal date has
            // passed.
            var fileStoreEntry = await GetFileStoreEntryByTokenAsync(token, true);

            // Rejects encrypted entries first, then entries whose physical file is missing.
            ValidateFileStoreEntryForInsert(fileStoreEntry, fileReader.FileName, token);

            var updatedFileStoreEntry = await FileManagement.InsertIntoFileStoreEntryAsync(fileStoreEntry, fileReader, contentOffset)
                .ConfigureAwait(false);

            Log.Information("Successfully inserted into file {FileReaderFileName} with token {Token}",
                fileReader.FileName, token);

            // Invalidated after the write, so a cached stream of the old content is not served.
            if (FileCache.IsEnabled)
            {
                await FileCache.InvalidateAsync(updatedFileStoreEntry.Token);
            }
            return new FileStoreView(updatedFileStoreEntry, FileUrlOverrideService.BaseUrlDownload,
                updatedFileStoreEntry.UserVisible.GetValueOrDefault(true), updatedFileStoreEntry.Encrypted,
                updatedFileStoreEntry.FolderPath.ToFileStoreFilePurpose(), updatedFileStoreEntry.Extension);
        }

        public async Task<bool> DeleteFileAsync(string token, bool suppressException = false)
        {
            // Every failure, including the validation exceptions thrown below, is caught. With
            // suppressException set, a failure becomes false, which
            // RemoveFilesScheduledForRemovalAsync uses to count only successful deletions.
            try
            {
                if (string.IsNullOrWhiteSpace(token))
                {
                    Log.Error("Empty filename for deleting");
                    throw new InvalidArgumentException(ErrorCode.NullInput,
                        "Empty file name");
                }

                var removedEntry = await FileManagement.DeleteFileByTokenAsync(token)
                    .ConfigureAwait(false);

                if (removedEntry == null)
                {
                    Log.Error("File name not found for deleting, token: {Token}", token);
                    throw new EntityNotFoundException(ErrorCode.NotFoundFile,
                        "file name not found");
                }

                if (FileCache.IsEnabled)
                {
                    await FileCache.InvalidateAsync(removedEntry.Token);
                }

                // Reached only with a non-null removed entry, so a completed deletion yields true.
                return removedEntry != null;
            }
            catch
            {
                if (suppressException)
                {
                    return false;
                }
                throw;
            }
        }

        public async Task UpdateFileMetadataAsync(FileMetadataUpdateRequest updateRequest)
        {
            // The description length is checked before the store is touched; any false result from
            // the store is reported as not found, whatever its cause.
            ValidateFileDescription(updateRequest.Description);

            var result = await FileManagement.TryUpdateFileStoreEntryAsync(updateRequest);
            if (!result)
            {
                Log.Error("Fail to update due to file name not found in the list or internal error: {UpdateRequestToken}",
                    updateRequest.Token);
                throw new EntityNotFoundException(ErrorCode.NotFoundFile,
                    "file name not found");
            }
        }

        public async Task UpdateRemovalMultipleFilesAsync(FileListRemovalUpdateRequest updateRequest)
        {
            await FileManagement.UpdateMultipleRemovalDatesAsync(updateRequest);
        }

        public async Task DeleteMultipleAsync(string[] fileTokens)
        {
            try
            {
                // Blank tokens are dropped; any failure is logged and rethrown to the caller.
                var filteredTokens = fileTokens.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                // Only the entries the store reports as deleted are invalidated in the cache.
                var deleted = await FileManagement.DeleteMultipleAsync(filteredTokens);

                if (FileCache.IsEnabled)
                {
                    foreach (var fileStoreEntry in deleted)
                    {
                        await FileCache.InvalidateAsync(fileStoreEntry.Token);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error deleted multiple files");
                throw;
            }
        }

        public async Task<FileStoreTotalCount> GetFileCountAsync() => await FileManagement.GetFileCountAsync();

        /// <summary>
        /// A null entry is reported as an invalid URL rather than not found. The returned path is
        /// the entry's location under RootFolderName and has been confirmed to exist on disk.
        /// </summary>
        private string ValidateFileStoreEntryLocation(FileStoreEntry? fileStoreEntry)
        {
            if (fileStoreEntry == null)
            {
                throw new InvalidArgumentException(
                    ErrorCode.InvalidUrl,
                    "Invalid url");
            }

            var filePath = fileStoreEntry.Location(fileStoreOptions.RootFolderName);
            if (!FileManagement.PhysicalFileExists(filePath))
            {
                throw new EntityNotFoundException(
                    ErrorCode.NotFoundFile,
                    "file name not found");
            }

            return filePath;
        }

        public async Task<int> RemoveFilesScheduledForRemovalAsync()
        {
            // The token list is taken up front, then each token is deleted through DeleteFileAsync
            // with exceptions suppressed, so one failing file does not stop the rest. Example:
            // three scheduled tokens, one of which fails to delete, return 2.
            var tokens = (await FileManagement.GetItemsScheduledForRemovalAsync())
                .Select(x => x.Token)
                .ToArray();

            var removedCount = 0;
            foreach (var token in tokens)
            {
                if (await DeleteFileAsync(token, true))
                {
                    removedCount++;
                }
            }

            return removedCount;
        }

        private async Task<FileStoreEntry> GetFileStoreEntryByTokenAsync(string token, bool takeIfRemoved = false,
            bool checkCertificate = false)
        {
            // checkCertificate skips the cache, so the certificate check always runs against
            // stored data. A cache hit returns its metadata directly, without the not-found and
            // removal-date checks in GetFileStoreCoreAsync.
            if ((!checkCertificate) && FileCache.IsEnabled && FileCache.TryGet(token, out var cashedData))
            {
                return cashedData.Metadata;
            }

            return await GetFileStoreCoreAsync(token, takeIfRemoved, checkCertificate);
        }

        private async Task<FileStoreEntry> GetFileStoreCoreAsync(string token, bool takeIfRemoved,
            bool checkCertificate = false)
        {
            // Order: blank token rejected, store lookup, optional certificate check, then the
            // not-found and removal checks.
            if (string.IsNullOrWhiteSpace(token))
            {
                Log.Error("Empty file identifier");
                throw new InvalidArgumentException(
                    ErrorCode.NullInput,
                    "Empty file identifier");
            }

            var fileStoreEntry = await FileManagement.GetFileStoreEntryByTokenAsync(token);

            // Runs before the null check. The stream is opened from this entry, so files past
            // their removal date are checked as well.
            if (checkCertificate && fileStoreEntry != null)
            {
                // ValidateFileStoreEntryLocation throws not found when the physical file is
                // missing, which fails the whole lookup; the stream is disposed when this block
                // ends.
                using var certificateStream = await FileManagement.GetDataStreamForFileAsync(
                    ValidateFileStoreEntryLocation(fileStoreEntry), fileStoreEntry.Encrypted);
                // Validity is judged from the stream together with the recorded Size, and the
                // outcome is set on the returned entry.
                var result = CertificateUtilities.IsValidCertificateData(certificateStream, fileStoreEntry.Size);
                fileStoreEntry.IsX509CertificateData = result
                   ? CertificateFileCheckResult.Valid
                   : CertificateFileCheckResult.Invalid;
            }

            if (fileStoreEntry == null)
            {
                Log.Error("File identifier not found: {Token}", token);
                throw new EntityNotFoundException(
                    ErrorCode.NotFoundFile,
                    token);
            }

            // takeIfRemoved lets view-by-token and insert callers get entries whose RemovalDate
            // has passed; the download path passes false.
            if (Extensions.IsExpired(fileStoreEntry.RemovalDate) && !takeIfRemoved)
            {
                Log.Error("File removed, identifier: {Token}", token);
                throw new EntityNotFoundException(
                    ErrorCode.RemovedFile,
                    token);
            }

            return fileStoreEntry;
        }

        private async Task<RequestFileReader> ReadToStreamAsync(IncomingFileInfo fileInfo, bool overwrite = false,
            bool encrypt = false)
        {
            // Any exception while reading, including cancellation, is logged by its message only
            // and replaced with NotFinishedUpload, so the original exception type is not passed
            // on.
            var fileReader = new RequestFileReader(overwrite, encrypt);
            try
            {
                await fileReader.ReadAsync(fileInfo).ConfigureAwait(false);
                return fileReader;
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while uploading due to user cancel or fault: {EMessage}",
                    ex.Message);
                throw new InvalidStateException(
                    ErrorCode.NotFinishedUpload,
                    "Not finished uploading");
            }
        }

        private void ValidateUploadStream(RequestFileReader streamProvider)
        {
            // Maps four RequestFileError values to argument exceptions; any other Error value
            // passes without an exception.
            if (streamProvider.Error == RequestFileError.EmptyFileName)
            {
                Log.Error("Empty or invalid file name");
                throw new InvalidArgumentException(
                    ErrorCode.InvalidFileName,
                    "Empty or invalid file name");
            }

            if (streamProvider.Error == RequestFileError.MultipleFiles)
            {
                Log.Error("Upload more than one file");
                throw new InvalidArgumentException(
                    ErrorCode.InvalidMultipartForm,
                    "Invalid multipart form: invalid file count or form data keys");
            }

            if (streamProvider.Error == RequestFileError.InvalidContentType)
            {
                Log.Error("Invalid Content Type");
                throw new InvalidArgumentException(
                    ErrorCode.InvalidMultipartForm,
                    "Request has a content type different from Multipart Form");
            }

            if (streamProvider.Error == RequestFileError.EmptyContent)
            {
                Log.Error("No content found in data stream");
                throw new InvalidArgumentException(
                    ErrorCode.EmptyOrMissingFileContent,
                    "Empty input file stream");
            }
        }

        private async Task ValidateFileAndFolderPathAsync(RequestFileReader requestFileReader, string? folderPath)
        {
            // The file name is always checked, while a null or empty folder path skips the folder
            // check.
            if (!requestFileReader.FileName.IsValidFileName())
            {
                Log.Error("Invalid File Name: {FileName}", requestFileReader.FileName);
                throw new InvalidArgumentException(
                    ErrorCode.InvalidFileName, "Invalid file name");
            }

            if (!string.IsNullOrEmpty(folderPath) && !folderPath.IsValidFolderPath())
            {
                Log.Error("Invalid folder folderPath: {FolderPath}", folderPath);
                throw new InvalidArgumentException(
                    ErrorCode.InvalidPathSegments, "Invalid folder path");
            }

            ValidateFileDescription(requestFileReader.Description);
        }

        private static void ValidateFileDescription(string? fileDescription)
        {
            // Null passes because the lifted comparison is false; 450 characters is the longest
            // accepted length, and 451 throws.
            if (fileDescription?.Length > 450)
            {
                Log.Error("File description name too long. Max length is 450 characters. Length = {FileDescriptionLength}",
                    fileDescription.Length);
                throw new InvalidArgumentException(
                    ErrorCode.FileDescriptionTooLong,
                    "File description is too long. Max allowed length = 450");
            }
        }

        private void ValidateFileStoreEntryForInsert(FileStoreEntry fileStoreEntry, string fileName, string token)
        {
            // The encryption check runs before the disk check, so an encrypted entry is rejected
            // even when its file is missing.
            if (fileStoreEntry.Encrypted)
            {
                Log.Error("Upload insert failed. Insert into encrypted files is not supported.");
                throw new InvalidArgumentException(
                    ErrorCode.FailedFileOperation,
                    "inserting into this file is not supported");
            }

            var filePath = fileStoreEntry.Location(fileStoreOptions.RootFolderName);
            if (!FileManagement.PhysicalFileExists(filePath))
            {
                Log.Error("File for insert not found: {FileName}; token: {Token}", fileName, token);
                throw new EntityNotFoundException(
                    ErrorCode.NotFoundFile,
                    "file for insert not found");
            }
        }

        private static void ValidateNormalizeItemsQuery(FileStoreItemsQuery itemsQuery)
        {
            // The query is mutated here; it is sanitized the same way as upload file names.
            itemsQuery.Query = itemsQuery.Query.SanitizeFileName();

            var sortProperty = itemsQuery.SortProperty;
            // "ext" in any case becomes the Extension property name. Example: "EXT" maps to
            // nameof(FileMetadata.Extension), and that name must then be a key of
            // SelectorsMap.OrderBy.
            if (string.Equals(itemsQuery.SortProperty, "ext", StringComparison.CurrentCultureIgnoreCase))
            {
                sortProperty = nameof(FileMetadata.Extension);
            }

            if (string.IsNullOrEmpty(sortProperty) || !SelectorsMap.OrderBy.ContainsKey(sortProperty))
            {
                throw new InvalidArgumentException(
                    ErrorCode.InvalidSortProperty,
                    $"Invalid sort property name: {sortProperty}");
            }
            // Written back only after the sort name has passed the map check; Skip -1 or Take 0
            // still throw after this point.
            itemsQuery.SortProperty = sortProperty;

            if (itemsQuery.Skip < 0)
            {
                throw new InvalidArgumentException(
                    ErrorCode.InvalidSkipParameter,
                    nameof(FileStoreItemsQuery.Skip));
            }

            if (itemsQuery.Take < 1)
            {
                throw new InvalidArgumentException(
                    ErrorCode.InvalidTakeParameter,
                    nameof(FileStoreItemsQuery.Take));
            }
        }
    }
}
