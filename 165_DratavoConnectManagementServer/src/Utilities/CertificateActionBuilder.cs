/*
 * Turns a semantic operation's inputs into the string arguments of a certificate deployment
 * action. For each certificate input it picks the first matching template from the caller's
 * dictionary. It then serializes that template's file store in one of three forms: a filestore
 * reference, a downloaded file or inline content. After that it fills the paired key or password
 * argument. Each matched template is removed from the shared dictionary, so a template can serve
 * only one input, in this call and in any later call. The ids of matched templates are collected
 * for the result. Downloads go through the FileDownloader delegate, each bounded by a configured
 * timeout in minutes.
 */
using System.Text.Json;
using Serilog;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Operations;
using Dratavo.Connect.SemanticEngine.Parser;
namespace Dratavo.Connect.ManagementServer.Utilities;

public static class CertificateActionBuilder
{
    /// <summary>
    /// Supplies file bytes for a URL and an expected SHA-256 value. The builders pass a
    /// cancellation token and the same timeout they armed it with, and treat any exception thrown
    /// here as a failed serialization.
    /// </summary>
    public delegate Task<byte[]?> FileDownloader(string url, string sha256, CancellationToken ct, TimeSpan? timeout);

    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Returns a result whose first value is false as soon as a matched input or its paired
    /// argument can't be serialized, carrying whatever was filled so far. Inputs with no template
    /// get the empty-list marker and leave the flag untouched. So if nothing matches, the result is
    /// false with every input set to the marker.
    /// </summary>
    public static async Task<BuildInputsResult> BuildInputsForOperationAsync(ISemanticEntityOperation semanticEntityOperation, Dictionary<int, CertificateDeployTemplate> certificateDeployList, FileDownloader downloadFileFunc)
    {
        var actionInputDict = new Dictionary<string, string>();
        var optionalDict = new Dictionary<string, bool>();
        var certificateIds = new List<int>();
        var isActionDeploymentAction = false;
        foreach (var inputDict in semanticEntityOperation.InputsDict)
        {
            // Key and password arguments are skipped here because they are filled below, only when
            // their certificate input matches a template.
            if (inputDict.Value.Input.ArgSemanticType.HasFlag(ArgSemanticType.Certificate_key) ||
                inputDict.Value.Input.ArgSemanticType.HasFlag(ArgSemanticType.CertificatePassword))
                continue;
            // When nothing matches, this comes back as the default pair, whose Value is null, and
            // the next check relies on that.
            var certificateDeploymentTemplate = GetCertificateDeployTemplate(certificateDeployList, inputDict);

            // When the certificate deploy templates does not have a certificate for the current operation, set the deploy action to an empty list.
            if (certificateDeploymentTemplate.Value == null)
            {
                actionInputDict[inputDict.Key] = "$$$EMPTY_LIST$$$";
                optionalDict[inputDict.Key] = inputDict.Value.Input.Optional;
                continue;
            }

            // Set as soon as any input matches a template.
            isActionDeploymentAction = true;
            // Passing false selects the template's certificate store rather than its key store.
            var actionArgValue = await SerializeArgumentAsync(inputDict.Value, certificateDeploymentTemplate.Value, false, downloadFileFunc);
            if (actionArgValue != null)
            {
                actionInputDict[inputDict.Key] = actionArgValue;
                optionalDict[inputDict.Key] = inputDict.Value.Input.Optional;
            }
            else
            {
                return new BuildInputsResult(false, actionInputDict, optionalDict, certificateIds);
            }

            // A template with a key store needs the separate key argument; one without it takes
            // the password branch instead.
            if (certificateDeploymentTemplate.Value.KeyFileStoreType != null)
            {
                // This uses exact equality, not HasFlag, so an input whose semantic type carries
                // other flags besides Certificate_key is not picked. If several inputs qualify,
                // the first in dictionary order wins. If none does, the result is a default pair
                // with a null Key, which the next check catches.
                var actionArgumentForCertificateKey = semanticEntityOperation.InputsDict.FirstOrDefault(x => x.Value.Input.ArgSemanticType == ArgSemanticType.Certificate_key);
                if (string.IsNullOrEmpty(actionArgumentForCertificateKey.Key))
                {
                    Log.Error("Failed to find key argument in action for operation {OperationId}", semanticEntityOperation.Operation.Id);
                    return new BuildInputsResult(false, actionInputDict, optionalDict, certificateIds);
                }

                var actionKeyArgValue = await SerializeArgumentAsync(actionArgumentForCertificateKey.Value, certificateDeploymentTemplate.Value, true, downloadFileFunc);
                if (string.IsNullOrEmpty(actionKeyArgValue))
                {
                    Log.Error("Couldn't serialize the certificate private key for field {Field}", inputDict.Key);
                    return new BuildInputsResult(false, actionInputDict, optionalDict, certificateIds);
                }

                actionInputDict[actionArgumentForCertificateKey.Key] = actionKeyArgValue;
                optionalDict[actionArgumentForCertificateKey.Key] = actionArgumentForCertificateKey.Value.Input.Optional;
            }
            else
            {
                var actionArgumentForCertificatePassword = semanticEntityOperation.InputsDict.FirstOrDefault(x => x.Value.Input.ArgSemanticType == ArgSemanticType.CertificatePassword);
                if (string.IsNullOrEmpty(actionArgumentForCertificatePassword.Key))
                {
                    Log.Error("Failed to find certificate password argument in action for operation {OperationId}", semanticEntityOperation.Operation.Id);
                    return new BuildInputsResult(false, actionInputDict, optionalDict, certificateIds);
                }

                actionInputDict[actionArgumentForCertificatePassword.Key] = MSParameterInfo.TenantId;
                optionalDict[actionArgumentForCertificatePassword.Key] = actionArgumentForCertificatePassword.Value.Input.Optional;
            }

            // Removing the template after use stops a later input in this loop from matching the
            // same certificate, and the removal also shows in the caller's dictionary.
            certificateIds.Add(certificateDeploymentTemplate.Key);
            certificateDeployList.Remove(certificateDeploymentTemplate.Key);
        }

        return new BuildInputsResult(isActionDeploymentAction, actionInputDict, optionalDict, certificateIds);
    }

    /// <summary>
    /// Returns null for non-compound inputs, a missing store type, an unsupported property type or
    /// a failed download; the caller treats null as failure for certificates and for keys.
    /// </summary>
    private static async Task<string?> SerializeArgumentAsync(IEntityOperationInput inputDef, CertificateDeployTemplate templateValue, bool forKey, FileDownloader downloadFileFunc)
    {
        // Only compound data types carry the property type that selects the serialization format.
        if (inputDef.Input.DataType is not CompoundDataType compoundDataType)
            return null;
        var storeType = forKey ? templateValue.KeyFileStoreType : templateValue.FileStoreType;
        if (storeType == null)
        {
            Log.Error("Expected {Type} but it was null for template {Template}", forKey ? "key" : "certificate", templateValue.CertificateCategory);
            return null;
        }

        // The filestore format sends only the store reference as JSON. The file and
        // filestorecontent formats download the bytes first, so only those two can fail because of
        // a download.
        return compoundDataType.PropertyType switch
        {
            PropertyType.filestore => JsonSerializer.Serialize(storeType, JsonSerializerUtilities.DefaultOptions),
            PropertyType.@file => await SerializeAsFileTypeAsync(storeType, downloadFileFunc),
            PropertyType.filestorecontent => await SerializeAsFileStoreContentAsync(storeType, inputDef.Input.ArgSemanticType, downloadFileFunc),
            _ => HandleUnsupportedPropertyType(compoundDataType.PropertyType)
        };
    }

    /// <summary>
    /// The input's semantic type, not the template's, decides the encoding: with the plain-text
    /// flag the bytes are decoded as UTF-8, otherwise they become base64. The hash is computed over
    /// the encoded string, not over the raw download. A null download makes GetString or
    /// ToBase64String throw ArgumentNullException, which the catch turns into null.
    /// </summary>
    private static async Task<string?> SerializeAsFileStoreContentAsync(FileStoreType storeType, ArgSemanticType argSemanticType, FileDownloader downloadFileFunc)
    {
        try
        {
            var timeout = TimeSpan.FromMinutes(MSParameterInfo.CertificateDeployFileActionTimeoutMin);
            // The token source cancels on its own once the timeout passes, and the using
            // declaration disposes it when the method returns.
            using var cts = new CancellationTokenSource(timeout);
            var certificateContent = await downloadFileFunc.Invoke(storeType.Url, storeType.Sha256Hash, cts.Token, timeout);
            string stringContent;
            ContentTransfer contentTransferSchema;
            if (argSemanticType.HasFlag(ArgSemanticType.CertificateDratavoConnectRootPlainText))
            {
                stringContent = System.Text.Encoding.UTF8.GetString(certificateContent!);
                contentTransferSchema = ContentTransfer.text;
            }
            else
            {
                stringContent = Convert.ToBase64String(certificateContent!);
                contentTransferSchema = ContentTransfer.base64;
            }

            FileStoreView fileStoreView = new FileStoreView()
            {
                Name = storeType.Name,
                Content = stringContent,
                ContentTransferEncoding = contentTransferSchema,
                Sha256Hash = HashHelper.ComputeSha256HashAsBase64(stringContent),
            };

            return fileStoreView.ToJson();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to download or serialize file store content for file {Name}", storeType.Name);
            return null;
        }
    }

    private static async Task<string?> SerializeAsFileTypeAsync(FileStoreType storeType, FileDownloader downloadFileFunc)
    {
        try
        {
            var timeout = TimeSpan.FromMinutes(MSParameterInfo.CertificateDeployFileActionTimeoutMin);
            using var cts = new CancellationTokenSource(timeout);
            var certificateContent = await downloadFileFunc.Invoke(storeType.Url, storeType.Sha256Hash, cts.Token, timeout);
            // The downloaded bytes are wrapped with a generic binary MIME type and the store's
            // name; unlike the content path, nothing here re-encodes or re-hashes them.
            var fileObject = new FileType(storeType.Name, "application/octet-stream", certificateContent);
            return JsonSerializer.Serialize(fileObject, JsonSerializerUtilities.DefaultOptions);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to download or serialize file data for file {Name}", storeType.Name);
            return null;
        }
    }

    /// <summary>
    /// Logs the type and returns null so the switch yields one result type even for unsupported
    /// formats.
    /// </summary>
    private static string? HandleUnsupportedPropertyType(PropertyType propertyType)
    {
        Log.Error("Input data type {Type} is not a file or filestore", propertyType);
        return null;
    }

    private static KeyValuePair<int, CertificateDeployTemplate> GetCertificateDeployTemplate(Dictionary<int, CertificateDeployTemplate> certificateDeployList, KeyValuePair<string, IEntityOperationInput> inputDict)
    {
        // Strips the plain-text flag so that matching rests on the certificate kind alone. Both
        // the IntermediateCaCertificate and OtherCertificate mappings carry that flag. Without the
        // mask, an input of one kind carrying it could match a template of the other kind.
        var mask = inputDict.Value.Input.ArgSemanticType & ~ArgSemanticType.CertificateDratavoConnectRootPlainText;
        // When several templates match, dictionary enumeration order decides which one wins.
        var certificateDeploymentTemplate = certificateDeployList.FirstOrDefault(x => (GetSemanticTypeFromCertificateCategory(x.Value.CertificateCategory) & mask) != ArgSemanticType.Not_Set);
        return certificateDeploymentTemplate;
    }

    /// <summary>
    /// Two categories also carry the plain-text flag. Because GetCertificateDeployTemplate masks
    /// that flag out of the input, it takes no part in matching. Unknown categories map to Not_Set.
    /// </summary>
    public static ArgSemanticType GetSemanticTypeFromCertificateCategory(CertificateCategory category)
        => category switch
        {
            CertificateCategory.LeafCertificate => ArgSemanticType.LeafCertificate,
            CertificateCategory.Pkcs12 => ArgSemanticType.Pkcs12,
            CertificateCategory.Pkcs7 => ArgSemanticType.Pkcs7,
            CertificateCategory.UserCertificate => ArgSemanticType.CertificateFile,
            CertificateCategory.RootCertificate => ArgSemanticType.CertificateAuthority,
            CertificateCategory.IntermediateCaCertificate => ArgSemanticType.IntermediateCaCertificate | ArgSemanticType.CertificateDratavoConnectRootPlainText,
            CertificateCategory.OtherCertificate => ArgSemanticType.OtherCertificate | ArgSemanticType.CertificateDratavoConnectRootPlainText,
            _ => ArgSemanticType.Not_Set
        };
}
