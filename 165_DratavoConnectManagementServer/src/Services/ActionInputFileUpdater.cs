/*
 * Checks and rewrites the file-related inputs of device actions before they are used, and repairs
 * stored file store URLs. The action entry point walks every input and dispatches on its property
 * type to one of three handlers. Each handler reads only the first value, parses it as JSON,
 * enforces the input's size limit, resolves the file through the file store client and, on
 * success, writes refreshed JSON back into that same value list, so the caller's action object is
 * changed in place. Each handler returns an error code with a message, or a pair of nulls when the
 * input is acceptable. Two further public methods refresh the removed flag on already stored input
 * views and rebuild download URLs against the current file store base URL.
 */
using System.Reflection;
using System.Text.Json;
using Serilog;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceFirmware;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Utilities.Extensions;
using ArgSemanticType = Dratavo.Connect.SemanticEngine.Parser.ArgSemanticType;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Updates and returns validation result of Action Input File property.
/// </summary>
public class ActionInputFileUpdater : IActionInputFileUpdater
{
    /// <summary>
    /// One static logger for all instances, tagged with the declaring type so entries can be
    /// filtered by source.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    
    /// <summary>
    /// The file store client does every token lookup and download; the database context factory and
    /// firmware service are used only to read the firmware version of firmware files.
    /// </summary>
    private readonly IFileStoreClient fileStoreClient;
    private readonly IMsUrlService msUrlService;
    private readonly IMsDbContextFactory msDbContextFactory;
    private readonly IDeviceFirmwareService deviceFirmwareService;

    public ActionInputFileUpdater(
        IFileStoreClient fileStoreClient,
        IMsUrlService msUrlService,
        IMsDbContextFactory msDbContextFactory,
        IDeviceFirmwareService deviceFirmwareService)
    {
        this.fileStoreClient = fileStoreClient;
        this.msUrlService = msUrlService;
        this.msDbContextFactory = msDbContextFactory;
        this.deviceFirmwareService = deviceFirmwareService;
    }

    /// <summary>
    /// Checks if all Inputs with the File or 'FileStore' type are available.
    /// </summary>
    public async Task<(ErrorCode? Error, string ErrorMessage)> UpdateFileRelatedActionInputsCheckAvailabilityAsync(
        Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action)
    {
        // A missing action or input map is treated as nothing to check rather than as an error.
        if (action?.Inputs == null)
        {
            return (null, null);
        }

        // Stops at the first input that fails: later inputs are neither checked nor rewritten,
        // while earlier ones have already been rewritten in place.
        foreach (var input in action.Inputs.Values)
        {
            var fileCheckResult = await GetFileActionResultAsync(action.Id, input);
            
            if (fileCheckResult.Code != null)
            {
                return fileCheckResult;
            }
        }

        return (null, null);
    }

    private async Task<(ErrorCode? Code, string Details)> GetFileActionResultAsync(string actionId,
        ActionInput input)
    {
        // A null input, a null type or any other property type yields no error, so non-file inputs
        // pass through untouched.
        return input?.Type?.Type switch
        {
            Dratavo.Connect.Common.Definitions.DataTypes.PropertyType.filestore =>
                await UpdateFileStoreActionInputsCheckAvailabilityAsync(actionId, input),
            Dratavo.Connect.Common.Definitions.DataTypes.PropertyType.@file =>
                await UpdateFileActionInputsCheckAvailabilityAsync(actionId, input),
            Dratavo.Connect.Common.Definitions.DataTypes.PropertyType.filestorecontent =>
                await UpdateFileStoreContentActionInputsAsync(actionId, input),
            _ => (null, null)
        };
    }

    private async Task<(ErrorCode? Code, string Details)>
        UpdateFileStoreContentActionInputsAsync(string actionId, ActionInput input)
    {
        // Only the first value of the input is examined and replaced; any further values are
        // ignored.
        var fileContents = input.Values?.Value;

        if (fileContents == null || fileContents.Count == 0)
        {
            return (null, null);
        }

        var fileContent = fileContents[0];

        if (string.IsNullOrEmpty(fileContent))
        {
            return (null, null);
        }

        try
        {
            // Parsing failures and download errors below surface through the catch block; a JSON
            // null parses to a null view, which ends at the missing-token error.
            var view = JsonSerializer.Deserialize<FileStoreView>(fileContent,
                JsonSerializerUtilities.DefaultOptions);
            Log.Information("Attempting to update filestorecontent input of device action {ActionId}. File Content = {Content}",
                actionId, view?.Content);
            var sizeInKb = view?.Size;

            // Size is divided by 1024 before being compared with the limit in KB, and the
            // comparison is strict. With a limit of 2048 and a Size of 2,100,000, the quotient is
            // about 2050, so the input is rejected; a quotient exactly equal to the limit passes.
            if (input.Type?.MaxFileSizeKb != null && sizeInKb != null
                                                  && input.Type.MaxFileSizeKb < sizeInKb / 1024)
            {
                return (ErrorCode.ActionInputFileSizeExceeded,
                    $"File store file size is larger than what is allowed for this action argument ({input.Type.MaxFileSizeKb}KB)");
            }

            // An explicit token is preferred; otherwise the token is extracted from the URL.
            var token = view?.Token ?? FileStoreUrlParser.ExtractToken(view?.Url);

            if (token == null)
            {
                return (ErrorCode.ActionInputFileStoreFileUnavailable,
                    "File store content file not found. Action input value could not be parsed");
            }
            
            // The second argument is false here, whereas the filestore handler passes its
            // certificate flag.
            var fileInfo = await fileStoreClient.GetFileInfoByTokenAsync(token, false);

            if (fileInfo == null)
            {
                return (ErrorCode.ActionInputFileStoreFileUnavailable,
                    "File store content file not found. File was removed or the action input is corrupted");
            }

            if (fileInfo.IsRemoved)
            {
                return (ErrorCode.ActionInputFileStoreFileUnavailable, "File store content file removed");
            }

            // From here the view is rebuilt from the file store's own record, so the metadata sent
            // by the client is discarded.
            view = fileInfo.ToFileStoreView();
            var fileContentBytes = await fileStoreClient.DownloadFileBytesAsync(fileInfo.Url, fileInfo.Sha256Hash, CancellationToken.None);

            // With the FileStoreReturnAsBase64String flag set, the bytes are decoded as UTF-8 and
            // marked as text; without it, they are embedded as base64.
            if (input.ArgSemanticType.HasValue && input.ArgSemanticType.Value.HasFlag(ArgSemanticType.FileStoreReturnAsBase64String))
            {
                view.Content = System.Text.Encoding.UTF8.GetString(fileContentBytes);
                view.ContentTransferEncoding = ContentTransfer.text;
            }
            else
            {
                view.Content = Convert.ToBase64String(fileContentBytes);
                view.ContentTransferEncoding = ContentTransfer.base64;
            }

            // The hash is computed over the Content string as stored, so the same file yields
            // different hashes under the text and base64 encodings.
            view.Sha256Hash = Dratavo.Connect.Common.Encryption.HashHelper.ComputeSha256HashAsBase64(view.Content);

            var updatedFileContent =
                JsonSerializer.Serialize(view, JsonSerializerUtilities.DefaultOptions);

            // Writing into the input's own list is what passes the embedded content on to the
            // caller.
            fileContents[0] = updatedFileContent;
        }
        catch (Exception e)
        {
            // Any exception, whether from parsing, lookup or download, is logged and reported as
            // the file being unavailable.
            Log.Error(e, "Failed to get updated filestorecontent input of device action {ActionId}.", actionId);
            return (ErrorCode.ActionInputFileStoreFileUnavailable, "Error occured during file input verification");
        }

        return (null, null);
    }

    private async Task<(ErrorCode? Code, string Details)> 
        UpdateFileStoreActionInputsCheckAvailabilityAsync(string actionId, ActionInput input)
    {
        // Same checks as the content handler, but only refreshed metadata is stored; the file
        // bytes are not downloaded.
        var fileInputs = input.Values?.Value;

        if (fileInputs == null || fileInputs.Count == 0)
        {
            return (null, null);
        }

        var fileInput = fileInputs[0];

        if (string.IsNullOrEmpty(fileInput))
        {
            return (null, null);
        }

        try
        {
            var view = JsonSerializer.Deserialize<FileStoreView>(fileInput, JsonSerializerUtilities.DefaultOptions);
            Log.Information("Attempting to update filestore input of device action {ActionId}. File URL = {Url}",
                actionId, view?.Url);
            var sizeInKb2 = view?.Size;

            if (input.Type?.MaxFileSizeKb != null && sizeInKb2 != null
                                                  && input.Type.MaxFileSizeKb < sizeInKb2 / 1024)
            {
                return (ErrorCode.ActionInputFileSizeExceeded,
                    $"File store file size is larger than what is allowed for this action argument ({input.Type.MaxFileSizeKb}KB)");
            }

            var token = view?.Token ?? FileStoreUrlParser.ExtractToken(view?.Url);

            if (token == null)
            {
                return (ErrorCode.ActionInputFileStoreFileUnavailable, "File store file not found. Action input value could not be parsed");
            }

            // Inputs whose semantic type marks a certificate have the lookup told so, and then
            // face the certificate check below.
            var validateCertificate = SemanticEngineHelper.IsCertificate(input.ArgSemanticType);
            var fileInfo =
                await fileStoreClient.GetFileInfoByTokenAsync(token, validateCertificate);

            if (fileInfo == null)
            {
                return (ErrorCode.ActionInputFileStoreFileUnavailable, "File store file not found. File was removed or the action input is corrupted");
            }

            if (fileInfo.IsRemoved)
            {
                return (ErrorCode.ActionInputFileStoreFileUnavailable, "File store file removed");
            }

            // Every check result other than IsCertificate rejects the input.
            if (validateCertificate &&
                fileInfo.IsX509CertificateData != CertificateFileCheckResult.IsCertificate)
            {
                return (ErrorCode.ActionInputFileStoreNotCertificate,
                    "The certificate file you are trying to upload is not valid. Please ensure you are using a proper certificate file");
            }

            // For firmware files, the version is read from the device firmware records through a
            // new context that is disposed at the end of this block. If no record is found, the
            // Version access throws, which ends in the generic error of the catch block.
            if (fileInfo.FilePurpose == FileStoreFilePurpose.Firmware)
            {
                Log.Information("Attempting to get firmware version of device action {ActionId}.", actionId);
                using var dbContext = msDbContextFactory.CreateNewApplicationDbContext();
                
                var firmwareFileInfo =
                    await deviceFirmwareService.FindFirmwareViewByTokenAsync(dbContext, token);
                fileInfo.Version = firmwareFileInfo.Version;
            }

            Log.Information("Received filestore input. File URL = {Url}", fileInfo?.Url);
            // The stored value is rebuilt from the file store record, so the URL, removed state
            // and version come from the server, not from the client's JSON.
            var updatedFileInput =
                JsonSerializer.Serialize(fileInfo.ToFileStoreView(), JsonSerializerUtilities.DefaultOptions);

            fileInputs[0] = updatedFileInput;
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to get updated filestore input of device action {ActionId}.", actionId);
            return (ErrorCode.ActionInputFileStoreFileUnavailable, "Error occured during file input verification");
        }

        return (null, null);
    }

    private async Task<(ErrorCode? Code, string Details)> UpdateFileActionInputsCheckAvailabilityAsync(
        string actionId, ActionInput input)
    {
        // File inputs carry their content inline as base64 inside a FileView, so nothing is
        // fetched from the file store.
        var fileContents = input.Values?.Value;

        if (fileContents == null || fileContents.Count == 0)
        {
            return (null, null);
        }

        var fileContent = fileContents[0];

        if (string.IsNullOrEmpty(fileContent))
        {
            return (null, null);
        }

        try
        {
            var view = JsonSerializer.Deserialize<FileView>(fileContent, JsonSerializerUtilities.DefaultOptions);
            var sizeInKb = view?.Size;

            if (input.Type?.MaxFileSizeKb != null && sizeInKb != null
                                                  && input.Type.MaxFileSizeKb < sizeInKb / 1024)
            {
                return (ErrorCode.ActionInputFileSizeExceeded,
                    $"File size is larger than what is allowed for this action argument ({input.Type.MaxFileSizeKb}KB)");
            }

            // Inputs that are not certificates are accepted once the size check passes.
            if (!SemanticEngineHelper.IsCertificate(input.ArgSemanticType))
            {
                return (null, null);
            }

            // Invalid base64, or a null view, throws here and is reported by the catch as the file
            // being unavailable.
            var file = Convert.FromBase64String(view.Content);
            using var stream = new MemoryStream(file);

            // The decoded bytes are checked for certificate data from memory, with the byte count
            // passed alongside the stream.
            if (!Dratavo.Connect.Common.Certificate.CertificateUtilities
                    .IsValidCertificateData(stream, file.Length))
            {
                return (ErrorCode.ActionInputFileNotCertificate,
                    $"The certificate file {input.Name} is not valid. Please ensure you are using a proper certificate file");
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to get validation information for file input of device action {ActionId} : {InputName}.", actionId, input.Name);
            return (ErrorCode.ActionInputFileFileUnavailable, "Error occured during file input verification");
        }

        return (null, null);
    }

    /// <summary>
    /// Refreshes stored input views in place. The IsRemoved flag is copied from the file store, and
    /// the first value is cleared when the token is unknown to the store.
    /// </summary>
    public async Task UpdateFileStoreFileAvailabilityAsync(IDictionary<string, InputView> inputs)
    {
        if (inputs == null || inputs.Count == 0)
        {
            return;
        }

        foreach (var input in inputs.Values)
        {
            // Null covers empty, placeholder and unparsable values; all of them are skipped
            // without change.
            var fileStoreType = GetFileStoreTypeSafe(input);

            if (fileStoreType is null)
            {
                continue;
            }

            // If no token can be resolved, the value is left exactly as it was.
            var token = fileStoreType.Token ?? FileStoreUrlParser.ExtractToken(fileStoreType.Url);

            if (token == null)
            {
                continue;
            }

            var fileInfo = await fileStoreClient.GetFileInfoByTokenAsync(token, false);

            if (fileInfo == null)
            {
                // An unknown token clears the value, so the input no longer points at a file.
                input.Values[0] = null;
                continue;
            }

            fileStoreType.IsRemoved = fileInfo.IsRemoved;
            // Only IsRemoved is changed before the value is reserialized; every other field keeps
            // its stored value.
            input.Values[0] = JsonSerializer.Serialize(fileStoreType, JsonSerializerUtilities.DefaultOptions);
        }
    }

    private FileStoreType GetFileStoreTypeSafe(InputView inputView)
    {
        // A null view gives a null value and is skipped; only the first value is read.
        var value = inputView?.Values.FirstOrDefault();
        
        Log.Debug("Updating action input file information");

        if (string.IsNullOrEmpty(value))
        {
            Log.Debug("Action input empty. Skipping");

            return null;
        }

        try
        {
            var fileStore = JsonSerializer.Deserialize<FileStoreType>(value, JsonSerializerUtilities.DefaultOptions);

            // A zero size together with a default LastModified is treated as an unset placeholder.
            // A JSON null makes fileStore null and throws here, which the catch turns into a skip.
            if (fileStore.Size == 0 && fileStore.LastModified == default)
            {
                Log.Debug("Action input empty. Skipping");

                return null;
            }

            return fileStore;
        }
        catch
        {
            Log.Debug("Could not deserialize action input filestore file. Skipping");

            return null;
        }
    }

    /// <summary>
    /// Returns the same instance when nothing changes; otherwise it returns a new dictionary with
    /// every original key, where only the repaired values differ.
    /// </summary>
    public IReadOnlyDictionary<string, string> FixFileStoreUrl(IReadOnlyDictionary<string, string> inputs)
    {
        if (inputs == null || inputs.Count == 0)
        {
            return inputs;
        }

        var updatedInputs = new Dictionary<string, string>();
        // The base URL is fetched once and shared by every input.
        var fileStoreBaseUrl = msUrlService.GetFileStoreBaseUrl(string.Empty);

        foreach (var (key, value) in inputs)
        {
            // Only values that look like JSON objects are parsed; plain strings keep their value.
            if (string.IsNullOrWhiteSpace(value) || !value.StartsWith('{'))
            {
                continue;
            }

            FileStoreView fileStoreView;

            try
            {
                fileStoreView =
                    JsonSerializer.Deserialize<FileStoreView>(value,
                        JsonSerializerUtilities.DefaultOptions);
            }
            catch (Exception)
            {
                continue;
            }

            // Both a URL and a hash are required, so values from other kinds of input are not
            // touched.
            if (string.IsNullOrEmpty(fileStoreView.Url) || string.IsNullOrEmpty(fileStoreView.Sha256Hash))
            {
                continue;
            }

            // The stored URL is rebuilt against the current base URL.
            fileStoreView.Url =
                FileStoreUrlParser.BuildProperFileStoreDownloadUrl(fileStoreView.Url,
                    fileStoreBaseUrl);
            updatedInputs[key] =
                JsonSerializer.Serialize(fileStoreView,
                    JsonSerializerUtilities.DefaultOptions);
        }

        // Keys missing from updatedInputs fall back to their original value through
        // GetValueOrDefault.
        return updatedInputs.Count == 0
            ? inputs
            : inputs.Select(kvp =>
            {
                var newValue = updatedInputs.GetValueOrDefault(kvp.Key, kvp.Value);

                return (kvp.Key, newValue);
            }).ToDictionary();
    }
}
