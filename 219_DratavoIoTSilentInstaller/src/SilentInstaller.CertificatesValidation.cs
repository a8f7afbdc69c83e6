/*
 * Checks the certificate settings of a silent install before anything is installed. Each failure
 * is logged and then thrown as an Exception, so callers learn of a problem only through that
 * exception. Each check builds a CertificateValidationRequest from configuration values and passes
 * it to CertificateHelper, which performs the file and chain checks. ValidateFileStoreCertificates
 * first matches the two file store certificates against a fixed list of allowed mode pairs and
 * then routes to one of two private checks. When both certificates come from files, the root is
 * validated first, because its loaded certificate becomes the root the server certificate is
 * checked against.
 */
using Serilog;
using Dratavo.IoT.Common.Certificate.Validation;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.SilentInstaller;

namespace Dratavo.IoT.SilentInstaller;

/// <summary>
/// Stateless set of static checks; the only shared member is the logger bound to this type.
/// </summary>
internal class SilentCertificatesValidation
{
    /// <summary>
    /// Instance of logger class.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Only the Import and Export modes are checked; any other RootCertificateMode value logs the
    /// opening message and returns without validation. Import validates the file as a custom root
    /// that must carry a private key and be loadable with exportable, persisted key storage flags.
    /// </summary>
    internal static void ValidateRootCertificate(RootCertificateMode rootCertMode, string rootCertificateFilePath, string rootCertificatePassword)
    {
        Log.Information("Validating Connect root certificate");
        if (rootCertMode == RootCertificateMode.Import)
        {
            Log.Information("Import mode identified. Checking the file");
            var request = new CertificateValidationRequest
            {
                Mode = ServerCertificateMode.ImportFromStore,
                FilePath = rootCertificateFilePath,
                Password = rootCertificatePassword,
                StorageFlags = System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.PersistKeySet,
                MustHavePrivateKey = true,
                IsCustomRoot = true
            };
            // The helper's error text is copied into the exception message, and the exception is
            // logged before it is thrown.
            CertificateValidationResult validationResult = CertificateHelper.ValidateCertificateFile(request);
            if (!validationResult.IsSuccess)
            {
                var ex = new Exception($"Invalid root certificate {validationResult.Error}");
                Log.Error(ex, "Can't proceed with installation. ");
                throw ex;
            }
            Log.Information("Connect root certificate validation successful");
        }
        else if (rootCertMode == RootCertificateMode.Export)
        {
            Log.Information("Export mode identified. Checking export file's configuration");
            var request = new CertificateValidationRequest
            {
                FilePath = rootCertificateFilePath,
                Password = rootCertificatePassword,
            };
            // Export mode hands only the file path and password to ValidateCertificateExport; the
            // request sets no mode, storage flags or private-key requirement.
            CertificateValidationResult validationResult = CertificateHelper.ValidateCertificateExport(request);
            if (!validationResult.IsSuccess)
            {
                var ex = new Exception($"Can't export root certificate, {validationResult.Error}");
                Log.Error(ex, "Can't proceed with installation.");
                throw ex;
            }
            Log.Information("Connect root certificate validation successful");
        }
    }
    
    /// <summary>
    /// Validates the server HTTP certificate file of each component that supplies one; components
    /// whose certificates use no ImportFromStore mode are ignored.
    /// </summary>
    internal static void ValidateServerHttpCertificateFiles(List<ServiceConfig> components)
    {
        Log.Information("Validating DRATAVO Connect components' server http certificates");
        // A component qualifies if at least one of its certificates uses ImportFromStore; an empty
        // list or no qualifying component ends the method early with nothing checked.
        List<ServiceConfig> componentsWithHttpCertificates = components.Where(x => x.CertificatesToImport.Any(cert => cert.Mode == ServerCertificateMode.ImportFromStore)).ToList();
        if (!componentsWithHttpCertificates.Any())
        {
            Log.Information("There are no component http certificates provided by user. Skipping validation");
            return;
        }
        foreach (ServiceConfig component in componentsWithHttpCertificates)
        {
            Log.Information("Validating server http certificate for {ComponentServiceName}", component.ServiceName);
            // Only the first ImportFromStore certificate of each component is validated, and any
            // further ones in the same list are not checked. First cannot throw here because the
            // filter above guarantees a match.
            CertificateImportAndBindInfo serverHttpCert = component.CertificatesToImport.First(x => x.Mode == ServerCertificateMode.ImportFromStore);
            // The server certificate must include a private key, while SkipChainValidation turns
            // off the chain check for these component certificates.
            var request = new CertificateValidationRequest
            {
                Mode = serverHttpCert.Mode,
                FilePath = serverHttpCert.FilePath,
                Password = serverHttpCert.Password,
                IsCustomRoot = serverHttpCert.IsCustomRoot,
                SkipBinding = serverHttpCert.SkipBinding,
                MustHavePrivateKey = true,
                SkipChainValidation = true
            };
            // The loop stops at the first invalid component, so later components are not
            // validated.
            CertificateValidationResult validationResult = CertificateHelper.ValidateCertificateFile(request);
            if (!validationResult.IsSuccess)
            {
                var ex = new Exception($"Selected {component.ServiceName}' http server certificate is invalid: {validationResult.Error}");
                Log.Error(ex, "Can't proceed with installation");
                throw ex;
            }
            Log.Information("Certificate validation for {ComponentServiceName} successful", component.ServiceName);
        }
    }

    /// <summary>
    /// Accepts exactly two certificates whose modes form one of the three supported pairs, then
    /// validates only the ones that come from files.
    /// </summary>
    internal static void ValidateFileStoreCertificates(List<CertificateImportAndBindInfo> certificates)
    {
        Log.Information("Validating FS certificates for Silent Installer");
        var fsCertificatesCount = certificates.Count();
        // Any count other than two, including an empty list, is rejected before the mode pairs are
        // examined.
        if (fsCertificatesCount != 2)
        {
            var ex = new Exception($"FS requires exactly 2 certificates to function, but found = {fsCertificatesCount}");
            Log.Error(ex, "Can't proceed with installation.");
            throw ex;
        }
        
        // Check if we have one of these combinations of certificates user's can use
        var validCombinations = new List<ServerCertificateMode[]>
        {
            new[] { ServerCertificateMode.GenerateOnServer, ServerCertificateMode.UseExistingFromStore },
            new[] { ServerCertificateMode.ImportFromStore, ServerCertificateMode.GenerateFromCustomRoot },
            new[] { ServerCertificateMode.ImportFromStore, ServerCertificateMode.ImportFromStore },
        };
        Log.Information("Detecting FS certificates setup");
        // Modes are compared as sets, so order does not matter and duplicates collapse. For
        // example, actual modes ImportFromStore and ImportFromStore become the set
        // {ImportFromStore}, which equals only the third pair's set. Two GenerateOnServer
        // certificates give {GenerateOnServer}, which matches no pair and is rejected. The result
        // is the matching template array, not the actual certificates.
        var installationSetup = validCombinations.FirstOrDefault(possibleModePair =>
        {
            // The candidate pair is reduced to a set for the same reason; the actual modes set is
            // rebuilt for every candidate.
            var requiredModesSet = possibleModePair.ToHashSet();
            var actualModesSet = certificates.Select(x => x.Mode).ToHashSet();
            return actualModesSet.SetEquals(requiredModesSet);
        });
        
        // Null from FirstOrDefault means no allowed pair matched.
        if (installationSetup == null)
        {
            // We do not support other certificate combinations
            var ex = new Exception("FS certificate setup is not-supported.");
            Log.Error(ex, "Can't proceed with installation");
            throw ex;
        }
        
        Log.Information("FS certificates setup detected");
        
        // At this point we can ensure we have one of 3 supported schemes.
        // If we DO NOT have import from store configuration then we do not support import even if custom root is true
        // If we have import from store, that means custom root == import root, server cert == import http cert
        if (!installationSetup.Contains(ServerCertificateMode.ImportFromStore))
        {
            Log.Information("FS certificates do not come from file. No further validation needed");
            // The GenerateOnServer plus UseExistingFromStore pair ends here, since neither
            // certificate is a file.
            return;
        }
        // If we have only one certificate to import from file, that means we need to verify it's root
        if (installationSetup.Count(x => x == ServerCertificateMode.ImportFromStore) == 1)
        {
            // A single ImportFromStore in the matched template means the pair is ImportFromStore
            // plus GenerateFromCustomRoot.
            ValidateCustomRootCertificateFileHttpCertificateGenerated(certificates);
            return;
        }
        // Reached only for the ImportFromStore, ImportFromStore pair, where both certificates are
        // files.
        ValidateRootCertificateFileHttpCertificateFile(certificates);
    }

    /// <summary>
    /// Handles the ImportFromStore plus GenerateFromCustomRoot pair. The file certificate must be
    /// flagged as custom root and pass validation with a private key. The other entry must be
    /// neither a file nor a custom root, and it is only checked for presence, not validated.
    /// </summary>
    private static void ValidateCustomRootCertificateFileHttpCertificateGenerated(List<CertificateImportAndBindInfo> certificates)
    {
        Log.Information("Single certificate file identified. It must be root certificate");
        
        var rootCertificate = certificates.First(x => x.Mode == ServerCertificateMode.ImportFromStore);
        // An ImportFromStore entry without IsCustomRoot is rejected here, even before its file is
        // validated.
        if (!rootCertificate.IsCustomRoot)
        {
            var ex = new Exception($"Root certificate not specified in the configuration");
            Log.Error(ex, "Can't proceed with installation. FS certificate setup is not-supported");
            throw ex;
        }
        var request = new CertificateValidationRequest
        {
            Mode = rootCertificate.Mode,
            FilePath = rootCertificate.FilePath,
            Password = rootCertificate.Password,
            IsCustomRoot = rootCertificate.IsCustomRoot,
            SkipBinding = rootCertificate.SkipBinding,
            MustHavePrivateKey = true
        };
        CertificateValidationResult validationResult = CertificateHelper.ValidateCertificateFile(request);
        if (!validationResult.IsSuccess)
        {
            var ex = new Exception($"Selected FS root certificate is invalid: {validationResult.Error}");
            Log.Error(ex, "Can't proceed with installation");
            throw ex;
        }
        // With the matched pair this finds the GenerateFromCustomRoot entry, so it is null only
        // when that entry is also flagged IsCustomRoot.
        var serverHttpCertificate = certificates
            .FirstOrDefault(x => x.Mode != ServerCertificateMode.ImportFromStore && !x.IsCustomRoot);
        // With generate or use existing scheme we must have a server http certificate
        if (serverHttpCertificate == null)
        {
            var ex = new Exception($"Server http certificate not specified in the configuration");
            Log.Error(ex, "Can't proceed with installation. FS certificate setup is not-supported");
            throw ex;
        }
        Log.Information("FS certificates validation successful");
    }

    /// <summary>
    /// Handles two file certificates: exactly one must be flagged IsCustomRoot and the other must
    /// not be.
    /// </summary>
    private static void ValidateRootCertificateFileHttpCertificateFile(List<CertificateImportAndBindInfo> certificates)
    {
        // If both or neither are flagged, one of these lookups returns null and the check below
        // rejects the setup.
        CertificateImportAndBindInfo? customRootFromFileCertificateInfo = certificates.FirstOrDefault(x => x.IsCustomRoot);
        CertificateImportAndBindInfo? serverHttpFromFileCertificateInfo = certificates.FirstOrDefault(x => !x.IsCustomRoot);
        Log.Information("2 certificates to import from files. 1st must be root and the other must be http server cert");
        // 2 certificates - should be config where we have root cert from file and server http cert from file
        if (customRootFromFileCertificateInfo == null || serverHttpFromFileCertificateInfo == null)
        {
            var ex = new Exception($"Either root certificate file or server http certificate file not specified.");
            Log.Error(ex, "Can't proceed with installation. FS certificate setup is not-supported");
            throw ex;
        }
        // Validate root
        var rootCertValidationRequest = new CertificateValidationRequest
        {
            Mode = customRootFromFileCertificateInfo.Mode,
            FilePath = customRootFromFileCertificateInfo.FilePath,
            Password = customRootFromFileCertificateInfo.Password,
            IsCustomRoot = customRootFromFileCertificateInfo.IsCustomRoot,
            SkipBinding = customRootFromFileCertificateInfo.SkipBinding,
            MustHavePrivateKey = false
        };
        // The root is validated without requiring a private key. It must be validated first,
        // because its loaded X509Certificate2 is passed below as RootToValidateAgainst.
        CertificateValidationResult rootValidationResult = CertificateHelper.ValidateCertificateFile(rootCertValidationRequest);
        if (!rootValidationResult.IsSuccess)
        {
            var ex = new Exception($"Selected FS root certificate is invalid: {rootValidationResult.Error}");
            Log.Error(ex, "Can't proceed with installation");
            throw ex;
        }
        
        // Validate server http certificate
        var serverHttpCertValidationRequest = new CertificateValidationRequest
        {
            Mode = serverHttpFromFileCertificateInfo.Mode,
            FilePath = serverHttpFromFileCertificateInfo.FilePath,
            Password = serverHttpFromFileCertificateInfo.Password,
            IsCustomRoot = serverHttpFromFileCertificateInfo.IsCustomRoot,
            SkipBinding = serverHttpFromFileCertificateInfo.SkipBinding,
            MustHavePrivateKey = true,
            RootToValidateAgainst = rootValidationResult.X509Certificate2
        };
        // The server certificate must hold a private key and is validated with the root loaded
        // above as the root to check it against.
        CertificateValidationResult httpValidationResult = CertificateHelper.ValidateCertificateFile(serverHttpCertValidationRequest);
        if (!httpValidationResult.IsSuccess)
        {
            var ex = new Exception($"Selected FS http server certificate is invalid: {httpValidationResult.Error}");
            Log.Error(ex, "Can't proceed with installation");
            throw ex;
        }
        Log.Information("FS certificates validation successful");
    }
}
