/*
 * Keeps database records of files uploaded from devices in step with the File Store, and lists,
 * deletes and emails them. AddAsync turns a File Store entry into a row that holds a relative
 * location. GetAsync pages rows, and BuildViewList resolves who uploaded each one, a user or a
 * rule. GetForInsertAsync and UpdateOnInsertAsync read and write a row during an insert. The two
 * deletes remove File Store files as well as rows, and EmailFileFromFileStoreAsync downloads, zips
 * and mails a file, reporting the outcome through browser notifications. Every public method works
 * on the ApplicationDbContext its caller passes in.
 */
using System.Net.Http;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.DeviceFiles;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services;

public class DataFromDeviceService : IDataFromDeviceService
{
    private readonly IDataFromDeviceDatabaseService dataFromDeviceDatabaseService;
    private readonly IFileStoreClient fileStoreClient;
    private readonly IRulesDatabaseService rulesDatabaseService;
    private readonly ISecurityDatabaseService securityDatabaseService;
    private readonly IBrowserNotificationService browserNotificationService;
    private readonly IEmailService emailService;
    /// <summary>
    /// Used only to get the File Store base URL that turns a stored relative location back into a
    /// download address.
    /// </summary>
    private readonly IMsUrlService msUrlService;

    public DataFromDeviceService(
        IDataFromDeviceDatabaseService dataFromDeviceDatabaseService,
        IFileStoreClient fileStoreClient,
        IRulesDatabaseService rulesDatabaseService,
        ISecurityDatabaseService securityDatabaseService,
        IEmailService emailService,
        IBrowserNotificationService browserNotificationService,
        IMsUrlService msUrlService)
    {
        this.dataFromDeviceDatabaseService = dataFromDeviceDatabaseService;
        this.fileStoreClient = fileStoreClient;
        this.rulesDatabaseService = rulesDatabaseService;
        this.securityDatabaseService = securityDatabaseService;
        this.emailService = emailService;
        this.browserNotificationService = browserNotificationService;
        this.msUrlService = msUrlService;
    }

    /// <summary>
    /// Either userId or ruleId may be null; when both are set, BuildViewList reports the row as
    /// uploaded by the user.
    /// </summary>
    public async Task AddAsync(ApplicationDbContext dbContext, FileStoreType fileStoreType, string purpose, string contentType, int? userId, int? ruleId, string deviceInternalId)
    {
        DataFromDevice dbData = new DataFromDevice
        {
            ContentType = contentType,
            FileName = fileStoreType.Name,
            FileStoreLocation = FileStoreUrlParser.ToRelativePath(fileStoreType.Url).path,
            Purpose = purpose,
            RuleId = ruleId,
            Size = fileStoreType.Size,
            UploadedOn = fileStoreType.LastModified,
            UserId = userId
        };

        Log.Debug("Saving data from device. FileName: {FileName}", dbData.FileName);
        await dataFromDeviceDatabaseService.AddAsync(dbContext, dbData, deviceInternalId).ConfigureAwait(false);
    }

    /// <summary>
    /// Filtering, sorting and skip/take happen in the database service; this method maps the
    /// returned page to views and passes TotalCount through unchanged.
    /// </summary>
    public async Task<PaginatedItems<DataFromDeviceView>> GetAsync(ApplicationDbContext dbContext, int deviceId, string query, string sortProperty, bool sortAsc, int skip, int take, DateTimeOffset? from, DateTimeOffset? to)
    {
        PaginatedItems<DataFromDevice> dbEntitiesPaginated = await dataFromDeviceDatabaseService.GetPaginatedItemsAsync(dbContext, deviceId, query, sortProperty, sortAsc, skip, take, from, to)
                                                                        .ConfigureAwait(false);

        var viewEntities = await BuildViewList(dbContext, dbEntitiesPaginated.Items);

        Log.Debug("Returning ${TotalCount} data from device.", dbEntitiesPaginated.TotalCount);
        // BuildViewList returns a deferred Select, so ToList runs the mapping once here rather
        // than on every enumeration of Items.
        return new PaginatedItems<DataFromDeviceView>
        {
            Items = viewEntities.ToList(),
            TotalCount = dbEntitiesPaginated.TotalCount
        };
    }

    /// <summary>
    /// Loads all needed users and rules in two batched lookups instead of one query per row, then
    /// maps each row using in-memory dictionaries.
    /// </summary>
    private async Task<IEnumerable<DataFromDeviceView>> BuildViewList(ApplicationDbContext dbContext, IList<DataFromDevice> dbEntities)
    {
        var userIds = dbEntities.Where(x => x.UserId != null).Select(x => x.UserId.Value).ToArray();
        var users = await securityDatabaseService.GetUsersByIdAsync(dbContext, userIds).ConfigureAwait(false);
        // Keys are int? so the nullable UserId of a row can be looked up directly.
        var usersDictionary = users.ToDictionary(x => (int?)x.Id, x => x.GetUserName());
        var ruleIds = dbEntities.Where(x => x.RuleId != null).Select(x => x.RuleId.Value).ToArray();
        List<RuleLightDto> rules = await rulesDatabaseService.FindLightByIdsAsync(dbContext, ruleIds, null);
        var rulesDictionary = rules.ToDictionary(x => (int?)x.Id, x => x.Name);

        return dbEntities.Select(src =>
        {
            DataFromDeviceView dest = new()
            {
                FileName = src.FileName,
                Id = src.Id,
                Purpose = src.Purpose,
                Size = src.Size,
                UploadedOn = src.UploadedOn,
                Url = fileStoreClient.FileStoreUrlIntoMsUrl(src.FileStoreLocation, "download")
            };
            // A user id takes precedence over a rule id. For example, UserId 7 with no matching
            // user gives UserId -1 and "Deleted User", and RuleId stays unset on the view.
            if (src.UserId != null)
            {
                usersDictionary.TryGetValue(src.UserId, out string? name);
                dest.UserId = name == null ? -1 : src.UserId;
                dest.UploadedBy = name ?? "Deleted User";
            }
            else if (src.RuleId != null)
            {
                rulesDictionary.TryGetValue(src.RuleId, out string? name);
                dest.RuleId = name == null ? -1 : src.RuleId;
                dest.UploadedBy = name ?? "Deleted Rule";
            }

            return dest;
        });
    }

    public async Task<DataFromDeviceInsertDto?> GetForInsertAsync(ApplicationDbContext dbContext, string fileName, string deviceInternalId)
    {
        // A blank or whitespace name returns null without a database query, the same result as a
        // name with no match.
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return null;
        }

        DataFromDevice? dataFromDevice = await dataFromDeviceDatabaseService.GetForInsertAsync(dbContext, fileName, deviceInternalId)
                                                                            .ConfigureAwait(false);
        if (dataFromDevice == null)
        {
            return null;
        }

        return new DataFromDeviceInsertDto
        {
            FileName = dataFromDevice.FileName,
            FileStoreLocation = dataFromDevice.FileStoreLocation,
            Id = dataFromDevice.Id,
            Size = dataFromDevice.Size,
            UploadedOn = dataFromDevice.UploadedOn,
            Token = dataFromDevice.FileStoreToken
        };
    }

    /// <summary>
    /// Deletes the File Store file before the row. If that call throws anything other than
    /// EntityNotFoundException, the row and its token remain, so the delete can be repeated.
    /// </summary>
    public async Task DeleteAsync(ApplicationDbContext dbContext, int dataFromDeviceId)
    {
        DataFromDevice? itemToDelete = await dataFromDeviceDatabaseService.GetByIdAsync(dbContext, dataFromDeviceId)
                                                                          .ConfigureAwait(false);
        var fileStoreToken = itemToDelete?.FileStoreToken;
        // A row that has no File Store token is reported as not found, just like a missing row.
        if (itemToDelete == null || fileStoreToken == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDataFromDevice, dataFromDeviceId);
        }

        // The token source is never cancelled, so the File Store call has no cancellation limit
        // from here.
        var cancellationTokenSource = new CancellationTokenSource();
        try
        {
            await fileStoreClient.DeleteFileAsync(cancellationTokenSource.Token, fileStoreToken).ConfigureAwait(false);
        }
        catch (EntityNotFoundException)
        {
            Log.Debug("File store file is missing. Proceeding with DB delete.");
        }

        Log.Debug("Deleting data from device. Id: {DataFromDeviceId}", dataFromDeviceId);
        await dataFromDeviceDatabaseService.DeleteAsync(dbContext, dataFromDeviceId).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike DeleteAsync, this removes the rows first and uses the returned entities to collect
    /// the File Store tokens.
    /// </summary>
    public async Task DeleteByDeviceIdAsync(ApplicationDbContext dbContext, int deviceId, DateTimeOffset? dateTimeBoundary)
    {
        DataFromDevice[] entitiesDeleted = await dataFromDeviceDatabaseService.DeleteByDeviceIdAsync(dbContext, deviceId, dateTimeBoundary);
        // When no rows matched, the File Store is not called.
        if (entitiesDeleted.Any() == false)
        {
            return;
        }

        string[] tokens = entitiesDeleted.Select(x => x.FileStoreToken)
                                                   .ToArray();

        var cancellationTokenSource = new CancellationTokenSource();
        // All tokens go in one batch call. On failure, an exception listing every token is thrown
        // after the row deletion has already been requested.
        if (!await fileStoreClient.DeleteMultipleFilesAsync(cancellationTokenSource.Token, tokens))
        {
            string tokensDisplay = string.Join(",", tokens);
            throw new Exception("Can't delete from FileStore. FileTokens: " + tokensDisplay);
        }
    }

    /// <summary>
    /// Passes straight to the database service, which applies the insert-time changes to the row.
    /// </summary>
    public Task UpdateOnInsertAsync(ApplicationDbContext dbContext, DataFromDeviceInsertDto dataFromDevice)
    {
        return dataFromDeviceDatabaseService.UpdateOnInsertAsync(dbContext, dataFromDevice);
    }

    public async Task EmailFileFromFileStoreAsync(ApplicationDbContext dBContext, EmailDataFromDeviceView emailDataFromDeviceView)
    {
        DataFromDevice? dataFromDevice = await dataFromDeviceDatabaseService.GetByIdAsync(dBContext, emailDataFromDeviceView.Id);
        if (dataFromDevice == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundDataFromDevice, emailDataFromDeviceView.Id);
        }

        // The stored location (relative, as AddAsync saves it) is put under the File Store base URL.
        // Only an absolute URL can be downloaded. The browser is notified before the exception is
        // thrown, so the user sees the failure either way.
        var fileUrl = FileStoreUrlParser.BuildProperFileStoreDownloadUrl(dataFromDevice.FileStoreLocation, msUrlService.GetFileStoreBaseUrl());
        // A relative result or a malformed string fails here before any request is sent.
        if (!Uri.TryCreate(fileUrl, UriKind.Absolute, out _))
        {
            browserNotificationService.SendSimpleNotification(BrowserNotificationType.EmailDataFromDeviceFailed);
            throw new InvalidArgumentException(ErrorCode.FailedToDownloadFileFromFileStore,"File url is not valid");
        }

        // Attachment streams are keyed by attachment file name; the finally block disposes them on
        // every exit, including the early returns.
        Dictionary<string, Stream?> streams = new();
        HttpResponseMessage responseMessage;
        try
        {
            responseMessage = await fileStoreClient.SendRequestAsync(HttpMethod.Get, fileUrl)
                                                   .ConfigureAwait(false);

            // A non-success response is only logged. No browser notification is sent, and the
            // method returns normally.
            if (!responseMessage.IsSuccessStatusCode)
            {
                Log.Error("Download of file failed. Did not receive success response");
                return;
            }

            Stream sourceStream = await responseMessage.Content.ReadAsStreamAsync();
            // The downloaded stream is compressed, and the original file name is passed to
            // Compress.
            Stream attachmentStream = StreamExtensions.Compress(sourceStream, emailDataFromDeviceView.FileName);
            // The attachment is named after the file with its extension replaced, so "log.csv" is
            // sent as "log.zip".
            streams.Add(Path.ChangeExtension(emailDataFromDeviceView.FileName, ".zip"), attachmentStream);

            // If sending returns false, neither notification is sent and the method ends after the
            // finally block.
            if (await emailService.SendEmailSynchronouslyAsync(emailDataFromDeviceView.EmailRecipients, emailDataFromDeviceView.EmailSubject, emailDataFromDeviceView.EmailBody,
                                                               streams))
            {
                browserNotificationService.SendSimpleNotification(BrowserNotificationType.EmailDataFromDeviceSuccess);
                return;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error sending file via email.");
            browserNotificationService.SendSimpleNotification(BrowserNotificationType.EmailDataFromDeviceFailed);
            return;
        }
        finally
        {
            StreamExtensions.DisposeStreams(streams);
        }
    }

    /// <summary>
    /// Logger tagged with this class as its source context, found through reflection on the
    /// initializer's declaring type.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()
                                                                                .DeclaringType);
}
