/*
 * Coordinates file store operations: listing, lookup by token, download, upload, insert into
 * existing content, metadata and removal-date updates, and deletion. It validates requests,
 * delegates storage work to IFileManagement, and wraps results in FileStoreView objects built with
 * the download base URL from IFileUrlOverrideService. An optional token-keyed cache holds entry
 * metadata together with an open data stream. Whenever content changes or an entry is deleted,
 * this class invalidates that token's cache entry, so later downloads do not return stale data.
 * Validation failures are logged and raised as InvalidArgumentException, EntityNotFoundException
 * or InvalidStateException carrying an ErrorCode.
 */
using Microsoft.Extensions.Options;
using SerilogLogger = Serilog;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Caching;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.FileStoreService.DataAccess;
using Dratavo.Connect.FileStoreService.ErrorHandling;
using Dratavo.Connect.FileStoreService.ErrorHandling.Exceptions;
using Dratavo.Connect.FileStoreService.Helpers;
using Dratavo.Connect.FileStoreService.Models;
using Dratavo.Connect.FileStoreService.Options;
using Dratavo.Connect.FileStoreService.Pagination;
using Dratavo.Connect.FileStoreService.Services.FileManagement;
using IFileStoreView = Dratavo.Connect.Common.Definitions.FileStoreModels.IFileStoreView;
using FileStoreEntry = Dratavo.Connect.Common.Definitions.FileStoreModels.FileStoreEntry;

namespace Dratavo.Connect.FileStoreService.Services;

public class FileService : IFileService
{
    /// <summary>
    /// A single static logger shared by all instances, tagged with this class as its source
    /// context.
    /// </summary>
    private static readonly Serilog.ILogger Log = SerilogLogger.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly IFileManagement FileManagement;
    private readonly FileStoreOptions fileStoreOptions;
    /// <summary>
    /// Keyed by file token; each cached item pairs the FileStoreEntry metadata with a data stream.
    /// </summary>
    private readonly IFileCache<FileStoreEntry> FileCache;
    private readonly IFileUrlOverrideService FileUrlOverrideService;

    public FileService(IFileManagement fileManagement, IOptions<FileStoreOptions> fileStoreOptions, 
                        IFileUrlOverrideService fileUrlOverrideService, IFileCache<FileStoreEntry> fileCache)
    {
        this.fileStoreOptions = fileStoreOptions.Value;
        this.FileManagement = fileManagement;
        this.FileCache = fileCache;
        FileUrlOverrideService = fileUrlOverrideService;
    }

    /// <summary>
    /// The cache is stopped only when it is enabled; otherwise this does nothing.
    /// </summary>
    public void Stop()
    {
        if (FileCache.IsEnabled)
        {
            FileCache.Stop();
        }
    }

    /// <summary>
    /// The query is validated and normalized in place before it reaches FileManagement, so the sort
    /// property arrives in its canonical form. UserVisible is nullable, and "is not false" makes
    /// null count as visible.
    /// </summary>
    public async Task<PaginatedItems<FileStoreView>> GetFileStoreViewListAsync(FileStoreItemsQuery itemsQuery)
    {
        ValidateNormalizeItemsQuery(itemsQuery);
        (List<FileStoreEntry> entries, int totalCount) = await FileManagement.GetItemsAsync(itemsQuery);

        var items = entries
            .Select(x => new FileStoreView(x, FileUrlOverrideService.BaseUrlDownload,
                x.UserVisible is not false, x.Encrypted, x.FolderPath.ToFileStoreFilePurpose(), x.Extension))
            .ToList();
        PaginatedItems<FileStoreView> paginatedItems = new()
        {
            Items = items,
            TotalCount = totalCount
        };
        return paginatedItems;
    }
    
    /// <summary>
    /// takeIfRemoved is true, so entries past their removal date are still returned. When
    /// checkCertificate is true, the cache is bypassed and the stored file is opened to classify
    /// its content.
    /// </summary>
    public async Task<IFileStoreView> GetFileStoreViewByTokenAsync(string fileToken, bool checkCertificate)
    {
        FileStoreEntry fileEntry = await GetFileStoreEntryByTokenAsync(fileToken, takeIfRemoved: true, checkCertificate);
        return new FileStoreView(fileEntry, FileUrlOverrideService.BaseUrlDownload, fileEntry.UserVisible is not false, fileEntry.Encrypted, fileEntry.FolderPath.ToFileStoreFilePurpose(), fileEntry.Extension);
    }

    /// <summary>
    /// Returns the stored content stream together with the entry's public Name, which becomes the
    /// download file name. A blank token fails at once with InvalidUrl.
    /// </summary>
    public async Task<(Stream stream, string fileName)> GetDataStreamForDownloadAsync(string token)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            throw new InvalidArgumentException(ErrorCode.InvalidUrl, "Invalid url");
        }

        // Loads the entry without accepting removed files and without a certificate check. It
        // confirms the physical file exists and opens its stream, decrypting when the entry is
        // marked Encrypted.
        async Task<CachedData<FileStoreEntry>> CacheDataGetter()
        {
            FileStoreEntry fileStoreEntry = await GetFileStoreEntryByTokenAsync(token, takeIfRemoved: false, checkCertificate: false);
            var physicalPath = ValidateFileStoreEntryLocation(fileStoreEntry);
            Stream stream = await FileManagement.GetDataStreamForFileAsync(physicalPath, fileStoreEntry.Encrypted);
            return new CachedData<FileStoreEntry>(fileStoreEntry, stream);
        }

        // publicly we expose file name, but store has more privacy guid name with file extension
        CachedData<FileStoreEntry> cachedData = CachedData<FileStoreEntry>.EmptyData;
        if (FileCache.IsEnabled)
        {
            cachedData = await FileCache.GetOrAddAsync(token, CacheDataGetter);
        }

        // This path is taken when the cache is disabled and also when the cache returns data
        // lacking a stream or metadata. In both cases the entry is loaded directly.
        if (cachedData.Stream is null || cachedData.Metadata is null)
        {
            // for debug purposes and in case if cache is disabled
            Log.Information("Start Downloading (cache disabled). File token: {Token}", token);

            cachedData = await CacheDataGetter();
        }

        return (cachedData.Stream, cachedData.Metadata.Name);
    }

    /// <summary>
    /// The order matters: the body is read with the overwrite and encrypt flags, and reader errors
    /// are checked first. The name is then sanitized, so the name, folder and description checks
    /// apply to the cleaned name. Only then is the entry stored. The returned view takes the
    /// encryption flag and purpose from the request, not from the stored entry.
    /// </summary>
    public async Task<IFileStoreView> UploadFileAsync(IncomingFileInfo fileInfo, FileUploadRequest fileUploadRequest)
    {
        RequestFileReader fileReader =
            await ReadToStreamAsync(fileInfo, fileUploadRequest.Overwrite, fileUploadRequest.Encrypt)
                .ConfigureAwait(false);
        string folderPath = fileUploadRequest.FilePurpose.ToFolderPath();
        ValidateUploadStream(fileReader);
        fileReader.SanitizeFileName();
        await ValidateFileAndFolderPathAsync(fileReader, folderPath);
        FileStoreEntry addedEntry =
            await FileManagement.AddFileStoreEntryAsync(fileReader, folderPath, fileUploadRequest)
                .ConfigureAwait(false);
        
        Log.Information("Successfully uploaded file {FileReaderFileName} with purpose {FileStoreFilePurpose}",
            fileReader.FileName, fileUploadRequest.FilePurpose);
        return new FileStoreView(addedEntry, FileUrlOverrideService.BaseUrlDownload, addedEntry.UserVisible is not false, fileReader.Encrypt, fileUploadRequest.FilePurpose, addedEntry.Extension);
    }

    /// <summary>
    /// Reads the incoming content without overwrite or encrypt flags and resolves the target entry
    /// with takeIfRemoved true, so entries past their removal date can still be written into.
    /// Encrypted entries and entries whose physical file is missing are rejected. contentOffset may
    /// be null and is passed through unchanged to FileManagement.
    /// </summary>
    public async Task<IFileStoreView> InsertIntoFileAsync(IncomingFileInfo fileInfo, string token, long? contentOffset)
    {
        RequestFileReader fileReader = await ReadToStreamAsync(fileInfo)
                .ConfigureAwait(false);
        ValidateUploadStream(fileReader);
        fileReader.SanitizeFileName();

        FileStoreEntry originalEntry = await GetFileStoreEntryByTokenAsync(token, takeIfRemoved: true);
        ValidateFileStoreEntryForInsert(originalEntry, fileReader.FileName, token);
        FileStoreEntry updatedFileStoreEntry =
            await FileManagement.InsertIntoFileStoreEntryAsync(originalEntry, fileReader, contentOffset)
                .ConfigureAwait(false);

        Log.Information("Successfully inserted into file {FileReaderFileName} with token {Token}",
            fileReader.FileName, token);

        // The cached stream holds the old content, so it is dropped after the insert succeeds.
        if (FileCache.IsEnabled)
        {
            await FileCache.InvalidateAsync(updatedFileStoreEntry.Token);
        }

        return new FileStoreView(updatedFileStoreEntry, FileUrlOverrideService.BaseUrlDownload, updatedFileStoreEntry.UserVisible is not false,
            updatedFileStoreEntry.Encrypted, updatedFileStoreEntry.FolderPath.ToFileStoreFilePurpose(), updatedFileStoreEntry.Extension);
    }
    
    /// <summary>
    /// Fails for a blank token or a token FileManagement cannot find. With suppressException set,
    /// every exception inside the try, including these two, is turned into a false return instead
    /// of being rethrown.
    /// </summary>
    public async Task<bool> DeleteFileAsync(string token, bool suppressException = false)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                Log.Error("Empty filename for deleting");
                throw new InvalidArgumentException(ErrorCode.NullInput, "Empty file name");
            }

            FileStoreEntry? removedEntry = await FileManagement.DeleteFileByTokenAsync(token).ConfigureAwait(false);
            if (removedEntry == null)
            {
                Log.Error("File name not found for deleting, token: {Token}", token);
                throw new EntityNotFoundException(ErrorCode.NotFoundFile, "file name not found");
            }

            if (FileCache.IsEnabled)
            {
                await FileCache.InvalidateAsync(removedEntry.Token);
            }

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

    /// <summary>
    /// The 450-character description limit is enforced before any update is attempted. A false
    /// result from FileManagement is reported as not found, although the log also allows for an
    /// internal error.
    /// </summary>
    public async Task UpdateFileMetadataAsync(Common.Definitions.FileStoreModels.FileMetadataUpdateRequest updateRequest)
    {
        ValidateFileDescription(updateRequest.Description);
        if (!await FileManagement.TryUpdateFileStoreEntryAsync(updateRequest))
        {
            Log.Error("Fail to update due to file name not found in the list or internal error: {UpdateRequestToken}", updateRequest.Token);
            throw new EntityNotFoundException(ErrorCode.NotFoundFile, "file name not found");
        }
    }
    
    public async Task UpdateRemovalMultipleFilesAsync(Common.Definitions.FileStoreModels.FileListRemovalUpdateRequest updateRequest)
    {
        await FileManagement.UpdateMultipleRemovalDatesAsync(updateRequest);
    }

    /// <summary>
    /// Blank tokens are dropped silently, not rejected. Only the entries FileManagement reports as
    /// removed are invalidated in the cache. Any failure is logged and then rethrown unchanged.
    /// </summary>
    public async Task DeleteMultipleAsync(string[] fileTokens)
    {
        try
        {
            string[] validTokens = fileTokens
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToArray();
            var removedEntries = await FileManagement.DeleteMultipleAsync(validTokens);

            if (FileCache.IsEnabled)
            {
                foreach (var entry in removedEntries)
                {
                    await FileCache.InvalidateAsync(entry.Token);
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error deleted multiple files");
            throw;
        }
    }

    public async Task<Common.Definitions.FileStoreModels.FileStoreTotalCount> GetFileCountAsync()
    {
        return await FileManagement.GetFileCountAsync();
    }

    /// <summary>
    /// Throws InvalidUrl for a null entry and NotFoundFile when nothing exists at the path built
    /// from the configured root folder. It returns that path for the caller to open.
    /// </summary>
    private string ValidateFileStoreEntryLocation(FileStoreEntry? fileStoreEntry)
    {
        if (fileStoreEntry == null)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidUrl, "Invalid url");
        }

        string physicalPath = fileStoreEntry.Location(fileStoreOptions.RootFolderName);
        if (!FileManagement.PhysicalFileExists(physicalPath))
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundFile, "file name not found");
        }

        return physicalPath;
    }
    

    /// <summary>
    /// All tokens are collected first, then each is deleted on its own with exceptions suppressed,
    /// so one failure does not stop the rest. For example, if five entries are scheduled and one
    /// delete throws, the method returns 4.
    /// </summary>
    public async Task<int> RemoveFilesScheduledForRemovalAsync()
    {
        string[] tokensToRemove = (await FileManagement.GetItemsScheduledForRemovalAsync())
            .Select(x=>x.Token)
            .ToArray();
        int removedCount = 0;
        foreach (string removeFileToken in tokensToRemove)
        {
            if (await DeleteFileAsync(removeFileToken, suppressException: true))
            {
                removedCount++;
            }
        }

        return removedCount;
    }

    /// <summary>
    /// The cache is consulted only when no certificate check is needed, because a cached entry
    /// carries no fresh classification. On a cache miss, the lookup goes to storage.
    /// </summary>
    private async Task<FileStoreEntry> GetFileStoreEntryByTokenAsync(string token, bool takeIfRemoved = false, bool checkCertificate = false)
    {
        if (!checkCertificate && FileCache.IsEnabled &&
            FileCache.TryGet(token, out CachedData<FileStoreEntry> cachedData))
        {
            return cachedData.Metadata;
        }

        return await GetFileStoreCoreAsync(token, takeIfRemoved, checkCertificate);
    }

    /// <summary>
    /// Rejects blank tokens before querying storage. The certificate classification runs before the
    /// null and removal checks. An unknown token raises NotFoundFile with the token as its message.
    /// An expired entry raises RemovedFile unless takeIfRemoved is set.
    /// </summary>
    private async Task<FileStoreEntry> GetFileStoreCoreAsync(string token, bool takeIfRemoved, bool checkCertificate = false)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            Log.Error("Empty file identifier");
            throw new InvalidArgumentException(ErrorCode.NullInput, "Empty file identifier");
        }

        FileStoreEntry? fileStoreEntry = await FileManagement.GetFileStoreEntryByTokenAsync(token);
        if (checkCertificate && fileStoreEntry != null)
        {
            // The stream is opened from this entry, so files past their removal date are checked
            // as well.
            using Stream certificateStream = await FileManagement.GetDataStreamForFileAsync(ValidateFileStoreEntryLocation(fileStoreEntry), fileStoreEntry.Encrypted);
            // The entry's recorded Size is passed along with the stream to the certificate check.
            bool isCertificateCheckSuccessful = CertificateUtilities.IsValidCertificateData(certificateStream, fileStoreEntry.Size);
            // The result is written onto the returned entry, so callers read the classification
            // from IsX509CertificateData.
            fileStoreEntry.IsX509CertificateData = isCertificateCheckSuccessful ? CertificateFileCheckResult.IsCertificate : CertificateFileCheckResult.NotCertificate;
        }

        if (fileStoreEntry == null)
        {
            Log.Error("File identifier not found: {Token}", token);
            throw new EntityNotFoundException(ErrorCode.NotFoundFile, token);
        }

        if (fileStoreEntry.RemovalDate.IsExpired() && !takeIfRemoved)
        {
            Log.Error("File removed, identifier: {Token}", token);
            throw new EntityNotFoundException(ErrorCode.RemovedFile, token);
        }

        return fileStoreEntry;
    }

    /// <summary>
    /// Any exception raised while reading, whether from cancellation or a fault, is logged by
    /// message only. It is then replaced by InvalidStateException with NotFinishedUpload, so the
    /// original exception type does not reach callers.
    /// </summary>
    private async Task<RequestFileReader> ReadToStreamAsync(IncomingFileInfo fileInfo, bool overwrite = false,
        bool encrypt = false)
    {
        RequestFileReader streamProvider = new RequestFileReader(overwrite, encrypt);

        try
        {
            await streamProvider.ReadAsync(fileInfo).ConfigureAwait(false);
            return streamProvider;
        }
        catch (Exception e)
        {
            Log.Error("Error occurred while uploading due to user cancel or fault: {EMessage}", e.Message);
            throw new InvalidStateException(ErrorCode.NotFinishedUpload, "Not finished uploading");
        }
    }

    /// <summary>
    /// Only these four reader errors are turned into exceptions; any other Error value lets the
    /// upload continue. MultipleFiles and InvalidContentType share the InvalidMultipartForm code.
    /// </summary>
    private void ValidateUploadStream(RequestFileReader streamProvider)
    {
        if (streamProvider.Error == RequestFileError.EmptyFileName)
        {
            Log.Error("Empty or invalid file name");
            throw new InvalidArgumentException(ErrorCode.InvalidFileName, "Empty or invalid file name");
        }
        
        if (streamProvider.Error == RequestFileError.MultipleFiles)
        {
            Log.Error("Upload more than one file");
            throw new InvalidArgumentException(ErrorCode.InvalidMultipartForm, "Invalid multipart form: invalid file count or form data keys");
        }

        if (streamProvider.Error == RequestFileError.InvalidContentType)
        {
            Log.Error("Invalid Content Type");
            throw new InvalidArgumentException(ErrorCode.InvalidMultipartForm, "Request has a content type different from Multipart Form");
        }

        if (streamProvider.Error == RequestFileError.EmptyContent)
        {
            Log.Error("No content found in data stream");
            throw new InvalidArgumentException(ErrorCode.EmptyOrMissingFileContent, "Empty input file stream");
        }
    }

    /// <summary>
    /// A null or empty folder path is accepted and only a non-empty one is checked. The description
    /// check shares its limit with metadata updates.
    /// </summary>
    private async Task ValidateFileAndFolderPathAsync(RequestFileReader requestFileReader, string? folderPath)
    {
        if (!requestFileReader.FileName.IsValidFileName())
        {
            Log.Error("Invalid File Name: {FileName}", requestFileReader.FileName);
            throw new InvalidArgumentException(ErrorCode.InvalidFileName, "Invalid file name");
        }

        if (!string.IsNullOrEmpty(folderPath) && !folderPath.IsValidFolderPath())
        {
            Log.Error("Invalid folder folderPath: {FolderPath}", folderPath);
            throw new InvalidArgumentException(ErrorCode.InvalidPathSegments, "Invalid folder path");
        }
        ValidateFileDescription(requestFileReader.Description);

    }

    /// <summary>
    /// A null description passes, because the null-conditional length comparison is false. A
    /// 450-character description passes, while a 451-character one throws FileDescriptionTooLong.
    /// </summary>
    private static void ValidateFileDescription(string? fileDescription)
    {
        if (fileDescription?.Length > 450)
        {
            Log.Error("File description name too long. Max length is 450 characters. Length = {FileDescriptionLength}", fileDescription.Length);
            throw new InvalidArgumentException(ErrorCode.FileDescriptionTooLong, "File description is too long. Max allowed length = 450");
        }
    }

    /// <summary>
    /// Encrypted entries are refused before the physical file is checked, so an encrypted entry
    /// with a missing file reports FailedFileOperation rather than NotFoundFile.
    /// </summary>
    private void ValidateFileStoreEntryForInsert(FileStoreEntry fileStoreEntry, string fileName, string token)
    {
        if (fileStoreEntry.Encrypted)
        {
            Log.Error("Upload insert failed. Insert into encrypted files is not supported.");
            throw new InvalidArgumentException(ErrorCode.FailedFileOperation, "inserting into this file is not supported");
        }

        string physicalPath = fileStoreEntry.Location(fileStoreOptions.RootFolderName);
        if (!FileManagement.PhysicalFileExists(physicalPath))
        {
            Log.Error("File for insert not found: {FileName}; token: {Token}", fileName, token);
            throw new EntityNotFoundException(ErrorCode.NotFoundFile, "file for insert not found");
        }
    }

    /// <summary>
    /// Mutates the query in place. Query is sanitized, and "ext" in any letter case (compared with
    /// the current culture) becomes "Extension"; for example, "EXT" becomes "Extension". The result
    /// must be a key of SelectorsMap.OrderBy, and null or empty is rejected. Skip must be at least
    /// 0 and Take at least 1, so Skip 0 with Take 1 is the smallest valid page.
    /// </summary>
    private static void ValidateNormalizeItemsQuery(FileStoreItemsQuery itemsQuery)
    {
        itemsQuery.Query = itemsQuery.Query.SanitizeFileName();
        
        string sortPropertyString = itemsQuery.SortProperty!;

        if (string.Equals(itemsQuery.SortProperty, "ext",
                          StringComparison.CurrentCultureIgnoreCase))
        {
            sortPropertyString = "Extension";
        }
        
        if (string.IsNullOrEmpty(sortPropertyString) || !SelectorsMap.OrderBy.ContainsKey(sortPropertyString))
        {
            throw new InvalidArgumentException(ErrorCode.InvalidSortProperty,
                $"Invalid sort property name: {sortPropertyString}");
        }
        itemsQuery.SortProperty = sortPropertyString;

        if (itemsQuery.Skip < 0)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidSkipParameter, "Skip");
        }

        if (itemsQuery.Take < 1)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidTakeParameter, "Take");
        }
    }
}
