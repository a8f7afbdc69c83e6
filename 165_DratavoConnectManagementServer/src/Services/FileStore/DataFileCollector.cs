namespace Dratavo.Connect.ManagementServer.Services.FileStore;

using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.TransactionEngine.Communication;
using Common;
using Common.Definitions.DataTypes;
using Common.Definitions.FileStoreModels;
using Common.Extensions;
using ManagementServer.ErrorHandling.Exceptions;
using Serilog;

/// <summary>
/// Collects dataFromDevice files from device
/// </summary>
public class DataFileCollector : IDataFileCollector, IDisposable
{
    /// <summary>
    /// The logger is tagged with this class as its source context, so log entries can be filtered
    /// by class.
    /// </summary>
    private static readonly ILogger Log = global::Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    private readonly IDataFromDeviceService dataFromDeviceService;
    private readonly IFileStoreClient fileStoreClient;

    /// <summary>
    /// Communication service instance
    /// </summary>
    private readonly Dratavo.Connect.ManagementServer.Services.Communication.ICommunicationService communicationService;

    /// <summary>
    /// Initializes a new instance of the <see cref="DataFileCollector"/> class
    /// </summary>
    /// <param name="communicationService"><see cref="ICommunicationService"/></param>
    /// <param name="dataFromDeviceService"><see cref="IDataFromDeviceService"/></param>
    /// <param name="fileStoreClient"><see cref="IFileStoreClient"/></param>
    public DataFileCollector(Dratavo.Connect.ManagementServer.Services.Communication.ICommunicationService communicationService, IDataFromDeviceService dataFromDeviceService, IFileStoreClient fileStoreClient)
    {
        this.dataFromDeviceService = dataFromDeviceService;
        this.fileStoreClient = fileStoreClient;
        this.communicationService = communicationService;
    }

    /// <inheritdoc/>
    public void Run()
    {
        // Data files from devices are only handled after this runs. Each file arrives through
        // OnDataFileReceivedAsync.
        communicationService.RegisterDataFileEventListener(OnDataFileReceivedAsync);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // Passes the same method on the same instance as Run, so the listener registered there can
        // be matched and removed.
        communicationService.UnRegisterDataFileEventListener(OnDataFileReceivedAsync);
    }

    /// <summary>
    /// Handles the data file received event.
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="dataFileMessage">Data file data</param>
    /// <param name="actionResponse">The action response instance of action associated with this data file response</param>
    public async Task OnDataFileReceivedAsync(ApplicationDbContext context, DataFileMessage dataFileMessage, ActionResponse actionResponse)
    {
        // A missing DataFile and blank content are both caught here. The action is marked failed,
        // but nothing is thrown. Later steps dereference DataFile and Content without checks, so
        // this guard must stay first.
        if (string.IsNullOrWhiteSpace(dataFileMessage.DataFile?.Content))
        {
            Log.Information(string.Join(
                " ",
                "Received empty dataFromDevice file. Not saving it.",
                $"ActionName: {actionResponse.ActionName},",
                $"RequestId: {dataFileMessage.RequestId},",
                $"FileName: {dataFileMessage.DataFile?.ContentName}"));

            UpdateActionResponseToFailure(actionResponse, "File received from device was empty and therefore not saved");

            return;
        }

        // Computed before the try block. A missing ActionTrackingInfo just means the file is not
        // installable.
        bool isInstallableDataCollection = IsInstallableDataCollection(actionResponse.ActionTrackingInfo);

        try
        {
            // A ContentIndex marks the message as a chunk. If a stored file already exists, the
            // chunk is inserted into it. Otherwise a new file is created with the chunk padded to
            // its position.
            if (dataFileMessage.DataFile.ContentIndex.HasValue)
            {
                // If the content is already inserted in the file store, then we need to update the file and make a new append to the same file using filestore
                if (await InsertIntoDataFile(context, dataFileMessage).ConfigureAwait(false))
                {
                    return;
                }

                // If this is an order message without an existing file store entry, we need to "pad" the content with empty space to make sure we can insert it at the right position
                PadContent(dataFileMessage.DataFile);
            }

            await CreateDataFile(context, dataFileMessage, isInstallableDataCollection).ConfigureAwait(false);
        }
        catch
        {
            // The action response is marked failed before rethrowing, so the caller sees both the
            // failure and the exception. This also covers invalid base64 content and store errors.
            UpdateActionResponseToFailure(actionResponse, "Could not complete action due to MS or FileStore issue");
            throw;
        }
    }

    /// <summary>
    /// Determines if the file was requested to be an installable.
    /// </summary>
    /// <param name="actionTrackingInfo">Instance of <see cref="ActionTrackingInfo"/></param>
    /// <returns>True if the file should be treated as installable.</returns>
    private static bool IsInstallableDataCollection(ActionTrackingInfo? actionTrackingInfo)
    {
        // A null tracking info means not installable.
        return actionTrackingInfo is not null
            && actionTrackingInfo.ActionTrackingFlag.HasFlag(ActionTrackingFlag.DataCollectionInstallable);
    }

    /// <summary>
    /// Appends content of the existing dataFromDevice file in the filestore
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="dataFileMessage">Instance of <see cref="DataFileMessage"/></param>
    /// <returns>True if update is applied. False otherwise.</returns>
    private async Task<bool> InsertIntoDataFile(ApplicationDbContext context, DataFileMessage dataFileMessage)
    {
        var dataFile = dataFileMessage.DataFile;
        // The existing record is found by content name and device. A null result sends the caller
        // down the create path.
        var dataFromDevice = await this.dataFromDeviceService.GetForInsertAsync(context, dataFile.ContentName, dataFileMessage.DeviceInternalId).ConfigureAwait(false);
        if (dataFromDevice is null)
        {
            return false;
        }

        // The insert reuses the token and file name stored with the existing record.
        var fileStoreResponse = await InsertIntoFileStoreFile(dataFile, dataFromDevice.Token, dataFromDevice.FileName).ConfigureAwait(false);
        if (fileStoreResponse is null)
        {
            var exception = new FailedServiceCallException(WebEntities.ErrorCode.InternalFileStoreAddError);
            Log.Error(exception, "Failed file store insert");
            throw exception;
        }

        // The record takes name, location, size and timestamp from the store's response, not from
        // the message.
        dataFromDevice.FileName = fileStoreResponse.Name;
        dataFromDevice.FileStoreLocation = fileStoreResponse.Url;
        dataFromDevice.Size = fileStoreResponse.Size;
        dataFromDevice.UploadedOn = fileStoreResponse.LastModified;

        await dataFromDeviceService.UpdateOnInsertAsync(context, dataFromDevice).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Inserts a new dataFromDevice file into the file store, based on a single insert
    /// </summary>
    /// <param name="dataFile">The dataFromDevice to upload</param>
    /// <param name="token">Token used with the insert request to file store</param>
    /// <param name="existingFileName">The name of the existing chunk-file, if any</param>
    private Task<FileStoreType?> InsertIntoFileStoreFile(DataFileType dataFile, string token, string existingFileName)
    {
        var contentType = dataFile.ContentType;
        // A negative index is sent as null. Zero is passed through unchanged.
        var contentIndex = dataFile.ContentIndex is < 0 ? null : dataFile.ContentIndex;
        var ctSource = new CancellationTokenSource();
        // The match is case-insensitive on the suffix. For example, "text/plain;base64" is decoded
        // to bytes, while any other type is sent as a string.
        if (contentType is not null && contentType.ToLowerInvariant().EndsWith("base64"))
        {
            var byteContent = Convert.FromBase64String(dataFile.Content!);

            return fileStoreClient.InsertByteContentAsync(ctSource.Token, byteContent, existingFileName, token, contentIndex);
        }

        return fileStoreClient.InsertStringContentAsync(ctSource.Token, dataFile.Content!, existingFileName, token, contentIndex);
    }

    /// <summary>
    /// Pads the content of the dataFromDevice file with empty space
    /// </summary>
    /// <param name="dataFile">The dataFromDevice file data</param>
    private static void PadContent(DataFileType dataFile)
    {
        // Padding is skipped for a missing, zero or negative index. It is also skipped when the
        // index is above int.MaxValue, because the cast below would overflow.
        if (dataFile.ContentIndex is null or > int.MaxValue or <= 0)
        {
            return;
        }

        // Taken before Content is replaced, so it uses the unpadded length. For example, index 5
        // with "abc" gives "     abc" and ContentLength 8.
        var paddedContentIndex = dataFile.ContentIndex.Value + dataFile.Content.Length;
        dataFile.Content = new string(' ', (int) dataFile.ContentIndex.Value) + dataFile.Content;
        dataFile.ContentLength = paddedContentIndex;
    }

    /// <summary>
    /// Creates a new dataFromDevice file
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="dataFileMessage">The dataFromDevice from device</param>
    /// <param name="installable">Whether the file should be treated as installable</param>
    private async Task CreateDataFile(ApplicationDbContext context, DataFileMessage dataFileMessage, bool installable = false)
    {
        var dataFile = dataFileMessage.DataFile;

        // Input file purpose has the higher precedence over the message purpose
        (var deviceDataFilePurpose, bool noPurposeWasGiven) = DetermineFilePurpose(dataFileMessage);

        // Installable files are always visible
        // Otherwise, the file is visible only if the content came with its own purpose
        bool userVisible = installable || !noPurposeWasGiven;

        // upload the file to the file store
        var fileStoreResponse = await UploadToFileStore(deviceDataFilePurpose!, dataFile, userVisible).ConfigureAwait(false);
        if (fileStoreResponse is null)
        {
            var exception = new FailedServiceCallException(WebEntities.ErrorCode.InternalFileStoreAddError);
            Log.Error(exception, "Failed file store add");
            throw exception;
        }

        // add the file to the db
        await dataFromDeviceService.AddAsync(context, fileStoreResponse, deviceDataFilePurpose!, dataFile.ContentType, dataFileMessage.UserId, dataFileMessage.RuleId, dataFileMessage.DeviceInternalId).ConfigureAwait(false);
    }

    /// <summary>
    /// Uploads dataFromDevice to the file store
    /// </summary>
    /// <param name="deviceDataFilePurpose">The purpose of the dataFromDevice file</param>
    /// <param name="dataFile">Data-file data</param>
    /// <param name="userVisible">Flag indicating if the file is visible to users</param>
    private Task<FileStoreType?> UploadToFileStore(string deviceDataFilePurpose, DataFileType dataFile, bool userVisible = false)
    {
        var contentType = dataFile.ContentType;
        // The name uses the resolved purpose string. The store purpose below comes only from
        // ContentPurpose.
        string fileName = BuildFileName(dataFile.ContentName, contentType, deviceDataFilePurpose);

        // Content without a purpose is stored as General.
        var purpose = dataFile.ContentPurpose ?? FileStoreFilePurpose.General;

        var ctSource = new CancellationTokenSource();
        if (contentType is not null && contentType.ToLowerInvariant().EndsWith("base64"))
        {
            var byteContent = Convert.FromBase64String(dataFile.Content!); // Content can't be empty since this is checked before
            return fileStoreClient.UploadByteContentAsync(ctSource.Token, byteContent, fileName, purpose, userVisible: userVisible);
        }

        return fileStoreClient.UploadStringContentAsync(ctSource.Token, dataFile.Content!, fileName, purpose, userVisible: userVisible);
    }

    /// <summary>
    /// Builds a full file-store file-name from the content name and type, a purpose value, and a timestamp
    /// </summary>
    /// <param name="contentName">The name of the content</param>
    /// <param name="contentType">The content type</param>
    /// <param name="purpose">The purpose of the file</param>
    /// <returns>Purpose + timestamp + file name</returns>
    private static string BuildFileName(string? contentName, string? contentType, string purpose)
    {
        string purposeString = purpose ?? string.Empty;
        // Millisecond UTC stamp with no separators. Two files with the same purpose and name in
        // the same millisecond get the same name.
        string timestamp = $"{DateTimeOffset.UtcNow:yyyyMMddHHmmssfff}";
        // A name without a dot is replaced by device_data plus an extension taken from the content
        // type, or "dat". For example, "Diagnostics" + stamp + "device_data.dat".
        if (string.IsNullOrWhiteSpace(contentName) || !contentName.Contains("."))
        {
            var extension = ContentTypes.ContentTypeToFileExtension(contentType) ?? "dat";
            string fileName = $"device_data.{extension}";
            return $"{purposeString}{timestamp}{fileName}";
        }

        // Purpose, stamp and name are joined without separators.
        return $"{purposeString}{timestamp}{contentName}";
    }

    /// <summary>
    /// Updates the action response by converting it to failure and setting the supplied messages.
    /// </summary>
    /// <param name="actionResponse">Instance of <see cref="ActionResponse"/></param>
    /// <param name="message">Failure description</param>
    private static void UpdateActionResponseToFailure(ActionResponse actionResponse, string message)
    {
        actionResponse.Success = false;
        actionResponse.Message = message;
    }

    /// <summary>
    /// Determines the file purpose of the incoming file
    /// </summary>
    /// <param name="message"><see cref="DataFileMessage"/></param>
    /// <returns>Returns the file purpose as a string and if it was a custom file (i.e. it was not given a purpose as a request input)</returns>
    private (string Purpose, bool WasCustom) DetermineFilePurpose(DataFileMessage message)
    {
        var dataFile = message.DataFile;
        // A General purpose counts the same as no purpose.
        bool noPurposeWasGiven = !dataFile.ContentPurpose.HasValue || dataFile.ContentPurpose == FileStoreFilePurpose.General;

        string? inputPurpose = message.RequestInputs.GetOrDefault("Purpose");

        // When no purpose is given, the request input "Purpose" is used, then "Diagnostics". The
        // second value returned is true in exactly this case.
        var purpose = noPurposeWasGiven
            ? inputPurpose ?? "Diagnostics"
            : dataFile.ContentPurpose.Value.ToString();

        return (purpose, noPurposeWasGiven);
    }
}
