/*
 * Checks and refreshes the file-related inputs of device actions against a file store.
 * UpdateFileRelatedActionInputsCheckAvailabilityAsync walks an action's inputs and sends each
 * FileStore input and each File input to its own checker. The FileStore checker resolves a token,
 * queries the file store client, and rewrites the input's first value with fresh file details. The
 * File checker validates the size and certificate data of inline content. Each checker returns a
 * nullable error code with a message, and null means success. UpdateFileStoreFileAvailabilityAsync
 * does a lighter availability pass over deserialized inputs, and FixFileStoreUrl rebuilds stored
 * download URLs against the current base URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.Definitions.ParsingUtilities;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.ManagementServer.Services.FileStore;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.SemanticEngine.Parser;
using Dratavo.Utilities.Extensions;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;
 
namespace Dratavo.IoT.ManagementServer.Services
{
    /// <summary>
    /// The file store client is used to look files up by token, and the URL service supplies the
    /// base URL that FixFileStoreUrl rebuilds against.
    /// </summary>
    public class ActionInputFileUpdater(IFileStoreClient fileStoreClient, IMsUrlService msUrlService) : IActionInputFileUpdater
    {
        /// <summary>
        /// The static logger is tagged with this class as its source context, so every instance
        /// shares it.
        /// </summary>
        private static readonly ILogger Log =
            Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Iterates through action inputs, verifies if a file is still available and sets file details if required
        /// </summary>
        /// <param name="action">Action to be processed</param>
        /// <returns>Validation result error code and message that can be logged</returns>
        public async Task<(ErrorCode? code, string message)> UpdateFileRelatedActionInputsCheckAvailabilityAsync(Action action)
        {
            if (action?.Inputs == null)
            {
                // A default tuple is (null, null), which callers read as success. A null action or
                // null inputs therefore count as nothing to check.
                return new ValueTuple<ErrorCode?, string>();
            }

            // The loop returns at the first failing input. Later inputs are left unchecked, and
            // FileStore inputs already processed keep their rewritten values.
            foreach (var input in action.Inputs.Values)
            {
                if (input.Type?.Type == PropertyType.FileStore)
                {
                    var result = await UpdateFileStoreActionInputsCheckAvailabilityAsync(action.Id, input);
                    if (result.code != null)
                    {
                        return result;
                    }
                }

                if (input.Type?.Type == PropertyType.File)
                {
                    var result = await UpdateFileActionInputsCheckAvailabilityAsync(action.Id, input);
                    if (result.code != null)
                    {
                        return result;
                    }
                }
            }

            return new ValueTuple<ErrorCode?, string>();
        }

        /// <summary>
        /// Verifies if file input available and sets file details as required
        /// </summary>
        /// <param name="input">Action input found in action data</param>
        private async Task<(ErrorCode? code, string message)> UpdateFileStoreActionInputsCheckAvailabilityAsync(string actionId, ActionInput input)
        {
            // A missing or empty value list means the argument was left unset, which is not an
            // error.
            var inputValues = input.Values?.Value;
            if (inputValues == null || inputValues.Count == 0)
            {
                return new ValueTuple<ErrorCode?, string>();
            }

            // Only the first value is inspected and possibly replaced; any further values are
            // ignored.
            var inputValue = inputValues[0];
            if (string.IsNullOrEmpty(inputValue))
            {
                return new ValueTuple<ErrorCode?, string>();
            }

            try
            {
                // Malformed JSON throws and is turned into FileStoreFileNotFound by the catch
                // below. A JSON null yields a null view, which the null-conditional accesses
                // tolerate.
                var actionView = JsonSerializer.Deserialize<FileStoreView>(inputValue, JsonSerializerUtilities.DefaultOptions);

                Log.Information("Attempting to update filestore input of device action {ActionId}. File URL = {Url}", actionId, actionView?.Url);

                // check file size
                var size = actionView?.Size;
                // The size is compared in KB after dividing by 1024. For example, a limit of 100
                // with a size of 204800 gives 200 > 100, so the input is rejected. The check is
                // skipped when either the limit or the size is absent.
                if (input.Type?.MaxFileSizeKb != null && size != null && input.Type?.MaxFileSizeKb < size / 1024)
                {
                    return new ValueTuple<ErrorCode?, string>(ErrorCode.FileInputIsTooBig, $"File store file size is larger than what is allowed for this action argument ({input.Type.MaxFileSizeKb}KB)");
                }

                // An explicit token wins. Otherwise the token is parsed out of the stored URL, and
                // a null result means neither source identified a file.
                var token = actionView?.Token ?? FileStoreUrlParser.ExtractToken(actionView?.Url);
                if (token == null)
                {
                    return new ValueTuple<ErrorCode?, string>(ErrorCode.FileStoreFileNotFound, "File store file not found. Action input value could not be parsed");
                }

                // For certificate-typed arguments, the file store is asked to inspect the data,
                // and the answer must then be exactly Valid.
                var verifyCertificate = SemanticEngineHelper.IsCertificate(input.ArgSemanticType);
                var fileStoreFile = await fileStoreClient.GetFileInfoByTokenAsync(token, verifyCertificate);
                if (fileStoreFile == null)
                {
                    return new ValueTuple<ErrorCode?, string>(ErrorCode.FileStoreFileNotFound, "File store file not found. File was removed or the action input is corrupted");
                }

                if (fileStoreFile.IsRemoved)
                {
                    return new ValueTuple<ErrorCode?, string>(ErrorCode.FileStoreFileNotFound, "File store file removed");
                }

                if (verifyCertificate && fileStoreFile.IsX509CertificateData != CertificateFileCheckResult.Valid)
                {
                    return new ValueTuple<ErrorCode?, string>(ErrorCode.FileStoreFileIsInvalidCertificate, "The certificate file you are trying to upload is not valid. Please ensure you are using a proper certificate file");
                }

                Log.Information("Received filestore input. File URL = {Url}", fileStoreFile?.Url);

                // Replaces the submitted value with a view built from the file store's record, so
                // the action carries current file details rather than whatever the client sent.
                // This writes into the input's own list.
                var serializedFileStoreView = JsonSerializer.Serialize(fileStoreFile.ToFileStoreView(), JsonSerializerUtilities.DefaultOptions);
                inputValues[0] = serializedFileStoreView;
            }
            catch (Exception e)
            {
                // Any exception, including one from the file store call, is logged and reported as
                // FileStoreFileNotFound.
                Log.Error(e, "Failed to get updated filestore input of device action {ActionId}.", actionId);
                return new ValueTuple<ErrorCode?, string>(ErrorCode.FileStoreFileNotFound, "Error occured during file input verification");
            }

            return new ValueTuple<ErrorCode?, string>();
        }

        /// <summary>
        /// Verifies the file size and, for certificate inputs, the certificate data of a file input
        /// </summary>
        /// <param name="actionId">Action ID</param>
        /// <param name="input">Action input found in action data</param>
        private async Task<(ErrorCode? code, string message)> UpdateFileActionInputsCheckAvailabilityAsync(string actionId, ActionInput input)
        {
            // File inputs carry their content inline, so no file store lookup happens on this
            // path.
            var inputValues = input.Values?.Value;
            if (inputValues == null || inputValues.Count == 0)
            {
                return new ValueTuple<ErrorCode?, string>();
            }

            var inputValue = inputValues[0];
            if (string.IsNullOrEmpty(inputValue))
            {
                return new ValueTuple<ErrorCode?, string>();
            }

            try
            {
                var fileView = JsonSerializer.Deserialize<FileView>(inputValue, JsonSerializerUtilities.DefaultOptions);

                var size = fileView?.Size;
                // Uses the same KB comparison as the file store path, applied to the size recorded
                // in the inline view.
                if (input.Type?.MaxFileSizeKb != null && size != null && input.Type?.MaxFileSizeKb < size / 1024)
                {
                    return new ValueTuple<ErrorCode?, string>(ErrorCode.FileInputIsTooBig, $"File size is larger than what is allowed for this action argument ({input.Type.MaxFileSizeKb}KB)");
                }
                
                if (SemanticEngineHelper.IsCertificate(input.ArgSemanticType))
                {
                    // The content must be base64. A null view, null content or invalid base64
                    // throws, and the catch reports it as FileParsingError.
                    var content = Convert.FromBase64String(fileView.Content);
                    using var stream = new MemoryStream(content);
                    // The decoded byte length is passed along with the stream so the certificate
                    // check knows how much data to read.
                    if (!CertificateUtilities.IsValidCertificateData(stream, content.Length))
                    {
                        return new ValueTuple<ErrorCode?, string>(ErrorCode.FileIsInvalidCertificate, $"The certificate file {input.Name} is not valid. Please ensure you are using a proper certificate file");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get validation information for file input of device action {ActionId} : {InputName}.", actionId, input.Name);
                return new ValueTuple<ErrorCode?, string>(ErrorCode.FileParsingError, "Error occured during file input verification");
            }

            return new ValueTuple<ErrorCode?, string>();
        }
        /// <summary>
        /// When deploying a profile, I want to make sure that a filestore input is still available
        /// If it is not, clear it
        /// </summary>
        /// <param name="inputs">A deserialized list of action inputs</param>
        public async Task UpdateFileStoreFileAvailabilityAsync(IDictionary<string, InputView> inputs)
        {
            // Results are written back into the given input views; nothing is returned.
            if (inputs == null || inputs.Count == 0)
            {
                return;
            }

            foreach (var input in inputs.Values)
            {
                // Inputs without usable file store JSON, such as empty values, placeholders or
                // unparsable text, are skipped and left untouched.
                var fileStoreType = GetFileStoreTypeSafe(input);
                if (fileStoreType == null)
                {
                    continue;
                }

                var token = fileStoreType.Token ?? FileStoreUrlParser.ExtractToken(fileStoreType.Url);
                if (token == null)
                {
                    continue;
                }

                // No certificate verification is requested here; only existence and the removed
                // flag matter.
                var fileStoreFile = await fileStoreClient.GetFileInfoByTokenAsync(token, false);
                if (fileStoreFile == null)
                {
                    // An unknown file clears the input's value to null, so the deployed profile no
                    // longer references it.
                    input.Values[0] = null;
                    continue;
                }

                // The stored view is kept and only its removed flag is refreshed. Unlike the
                // action path, the other file details are not replaced with the file store's
                // record.
                fileStoreType.IsRemoved = fileStoreFile.IsRemoved;
                input.Values[0] = JsonSerializer.Serialize(fileStoreType, JsonSerializerUtilities.DefaultOptions);
            }
        }

        private FileStoreType GetFileStoreTypeSafe(InputView inputView)
        {
            // Only the first value of the input is considered.
            var value = inputView?.Values.FirstOrDefault();

            Log.Debug("Updating action input file information");

            if (string.IsNullOrEmpty(value))
            {
                Log.Debug("Action input empty. Skipping");
                return null;
            }

            try
            {
                var fileStoreType = JsonSerializer.Deserialize<FileStoreType>(value, JsonSerializerUtilities.DefaultOptions);
                // A view with zero size and a default last-modified time is treated as an empty
                // placeholder rather than a real file.
                if (fileStoreType.Size == 0 && fileStoreType.LastModified == default)
                {
                    Log.Debug("Action input empty. Skipping");
                    return null;
                }

                return fileStoreType;
            }
            catch
            {
                Log.Debug("Could not deserialize action input filestore file. Skipping");
                return null;
            }
        }

        /// <summary>
        /// Fixes filestore urls given that the stored URL has an incorrect
        /// address. This has to happen because we cannot be sure that the
        /// URL we will use for the filestore from the app side will stay
        /// the same
        /// </summary>
        public IReadOnlyDictionary<string, string> FixFileStoreUrl(IReadOnlyDictionary<string, string> inputs)
        {
            if (inputs == null || inputs.Count == 0)
            {
                return inputs;
            }

            Dictionary<string, string> updatedInputs = new();
            // The base URL is fetched once and reused for every rewritten entry.
            var baseUrl = msUrlService.GetFileStoreBaseUrl(string.Empty); 
            foreach (var (key, value) in inputs)
            {
                // Only values that look like JSON objects can be file store views, so plain scalar
                // inputs are skipped cheaply before any parsing.
                if (string.IsNullOrWhiteSpace(value) || !value.StartsWith('{'))
                {
                    continue;
                }

                FileStoreView fileStoreView;
                try
                {
                    fileStoreView = JsonSerializer.Deserialize<FileStoreView>(
                        value,
                        JsonSerializerUtilities.DefaultOptions);
                }
                catch (Exception)
                {
                    // Values that start with a brace but are not valid file store JSON are left as
                    // they are.
                    continue;
                }

                // Entries lacking a URL or hash are not treated as file store files and keep their
                // original text.
                if (string.IsNullOrEmpty(fileStoreView.Url) || string.IsNullOrEmpty(fileStoreView.Sha256Hash))
                {
                    continue;
                }

                // Rewrites the URL so it points at the current file store base. The re-serialized
                // view is collected by key.
                fileStoreView.Url = FileStoreUrlParser.BuildProperFileStoreDownloadUrl(fileStoreView.Url, baseUrl);
                updatedInputs[key] = JsonSerializer.Serialize(fileStoreView, JsonSerializerUtilities.DefaultOptions);
            }

            // When nothing was rewritten, the original dictionary instance is returned. Otherwise
            // a new dictionary keeps every original key. For example, {a: "5", b: file store JSON}
            // becomes {a: "5", b: JSON with rebuilt URL}.
            return updatedInputs.Count == 0
                ? inputs
                : inputs.Select(kvp =>
                {
                    // Takes the rewritten value for keys found in updatedInputs and falls back to
                    // the original value, passed as the default, for all other keys.
                    var updatedValue = DictionaryExtensions.GetValueOrDefault(updatedInputs, kvp.Key, kvp.Value);
                    return (kvp.Key, updatedValue);
                }).ToDictionary();
        }
    }
}
