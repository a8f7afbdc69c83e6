/*
 * Checks the certificate settings of a silent install and stops at the first bad one, logging the
 * error and throwing a plain Exception so the install cannot go on. Root certificate checks depend
 * on the chosen mode. Component HTTP certificates are checked only where a component loads one
 * from file. The FS certificates must match one of a fixed list of allowed mode pairs, and the
 * matched pair picks one of two private helpers. Every file check builds a
 * CertificateValidationRequest from the configuration entry and hands it to CertificateHelper; the
 * class keeps no state besides its logger.
 */
using System.Security.Cryptography.X509Certificates;

using Dratavo.Connect.Common.Certificate.Validation;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Configuration;

using static System.Reflection.MethodBase;

using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.SilentInstaller;

/// <summary>
/// Certificate validation operations required by silent installer
/// </summary>
internal class SilentCertificatesValidation
{
    /// <summary>
    /// In a static field initializer the current method is the type initializer, so its
    /// DeclaringType is this class and log entries carry it as their source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Performs root certificate validation
    /// </summary>
    internal static void ValidateRootCertificate(RootCertificateMode rootCertMode, string? rootCertificateFilePath, string? rootCertificatePassword)
    {
        // Modes other than ImportExisting and GenerateNewAndExport match neither branch below and
        // return with no check beyond this log line.
        Log.Information("Validating Connect root certificate");

        //Import mode
        if (rootCertMode == RootCertificateMode.ImportExisting)
        {
            Log.Information("Import mode identified. Checking the file");

            // The existing root file must hold a private key, is flagged as a custom root, and is
            // requested with an exportable, persisted key set.
            CertificateValidationRequest request = new()
            {
                Mode = ServerCertificateMode.LoadFromFile,
                FilePath = rootCertificateFilePath,
                Password = rootCertificatePassword,
                StorageFlags = X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet,
                MustHavePrivateKey = true,
                IsCustomRoot = true
            };

            CertificateValidationResult certificateValidationResult = CertificateHelper.ValidateCertificateFile(request);
            // A failed result is turned into an exception carrying the helper's error text,
            // logged, then thrown so the caller stops.
            if (!certificateValidationResult.IsSuccess)
            {
                Exception exception = new($"Invalid root certificate {certificateValidationResult.Error}");

                Log.Error(exception, "Can't proceed with installation. ");
                throw exception;
            }

            Log.Information("Connect root certificate validation successful");
        }

        //Export mode
        if (rootCertMode == RootCertificateMode.GenerateNewAndExport)
        {
            Log.Information("Export mode identified. Checking export file's configuration");
            // Only path and password are set, so the other request fields keep their defaults;
            // this branch calls ValidateCertificateExport rather than ValidateCertificateFile.
            CertificateValidationRequest request = new()
            {
                FilePath = rootCertificateFilePath,
                Password = rootCertificatePassword
            };

            CertificateValidationResult certificateValidationResult = CertificateHelper.ValidateCertificateExport(request);
            if (!certificateValidationResult.IsSuccess)
            {
                Exception exception = new($"Can't export root certificate, {certificateValidationResult.Error}");

                Log.Error(exception, "Can't proceed with installation.");
                throw exception;
            }

            Log.Information("Connect root certificate validation successful");
        }
    }

    /// <summary>
    /// Performs server http certificate validation
    /// </summary>
    internal static void ValidateServerHttpCertificateFiles(List<ServiceConfig> components)
    {
        Log.Information("Validating DRATAVO Connect components' server http certificates");

        // A component is selected when at least one of its certificates has mode LoadFromFile;
        // components with none are not checked.
        List<ServiceConfig> selectedComponents =
            components
            .Where(x => x.CertificatesToImport.Any(cert => cert.Mode == ServerCertificateMode.LoadFromFile))
            .ToList();

        if (!selectedComponents.Any())
        {
            Log.Information("There are no component http certificates provided by user. Skipping validation");
            return;
        }

        foreach (ServiceConfig component in selectedComponents)
        {
            Log.Information("Validating server http certificate for {ComponentServiceName}", component.ServiceName);
            // First cannot throw here, since selection already required a LoadFromFile entry; only
            // that first file entry of the component is validated.
            CertificateImportAndBindInfo certInfo = component.CertificatesToImport.First(x => x.Mode == ServerCertificateMode.LoadFromFile);
            // The file must hold a private key, and the request asks for chain validation to be
            // skipped.
            CertificateValidationRequest request = new()
            {
                Mode = certInfo.Mode,
                FilePath = certInfo.FilePath,
                Password = certInfo.Password,
                IsCustomRoot = certInfo.IsCustomRoot,
                SkipBinding = certInfo.SkipBinding,
                MustHavePrivateKey = true,
                SkipChainValidation = true
            };

            CertificateValidationResult certificateValidationResult = CertificateHelper.ValidateCertificateFile(request);
            if (!certificateValidationResult.IsSuccess)
            {
                Exception exception = new($"Selected {component.ServiceName}' http server certificate is invalid: {certificateValidationResult.Error}");
                Log.Error(exception, "Can't proceed with installation");
                throw exception;
            }

            Log.Information("Certificate validation for {ComponentServiceName} successful", component.ServiceName);
        }
    }

    /// <summary>
    /// Performs FS related certificate validation
    /// </summary>
    internal static void ValidateFileStoreCertificates(List<CertificateImportAndBindInfo> certificates)
    {
        Log.Information("Validating FS certificates for Silent Installer");

        // Exactly two entries are required; one or three entries throw here before any mode
        // matching.
        int certificateCount = certificates.Count();
        if (certificateCount != 2)
        {
            Exception exception = new($"FS requires exactly 2 certificates to function, but found = {certificateCount}");
            Log.Error(exception, "Can't proceed with installation.");
            throw exception;
        }

        // The allowed mode combinations; order inside a pair does not matter because matching
        // below compares sets.
        List<ServerCertificateMode[]> ValidModePairs =
        [
            [ServerCertificateMode.UseRootCert, ServerCertificateMode.Skip], // mode Skip can only be used with Root certificate
            [ServerCertificateMode.LoadFromFile, ServerCertificateMode.UseCustomRootCert],
            [ServerCertificateMode.LoadFromFile, ServerCertificateMode.LoadFromFile]
        ];

        Log.Information("Detecting FS certificates setup");
        // Matching uses set equality, so duplicates collapse: modes LoadFromFile and LoadFromFile
        // give the set {LoadFromFile}, which equals only the third pair; Skip with UseRootCert
        // matches the first pair; LoadFromFile with UseRootCert matches none and throws below.
        ServerCertificateMode[]? certModePairUsedForFs = ValidModePairs.FirstOrDefault(possibleModePair =>
        {
            HashSet<ServerCertificateMode> possibleModePairSet = possibleModePair.ToHashSet();
            // The set of selected modes is rebuilt for each candidate pair; it is the same every
            // time.
            HashSet<ServerCertificateMode> selectedCertificatesSet = certificates.Select(x => x.Mode).ToHashSet();

            return selectedCertificatesSet.SetEquals(possibleModePairSet);
        });
        if (certModePairUsedForFs is null)
        {
            Exception exception = new("FS certificate setup is not-supported.");
            Log.Error(exception, "Can't proceed with installation");
            throw exception;
        }

        Log.Information("FS certificates setup detected");
        // Only the first pair lacks LoadFromFile, so UseRootCert with Skip returns here without
        // reading any file.
        bool validateFromFile = certModePairUsedForFs.Contains(ServerCertificateMode.LoadFromFile);
        if (!validateFromFile)
        {
            Log.Information("FS certificates do not come from file. No further validation needed");
            return;
        }

        // One LoadFromFile in the matched pair means the LoadFromFile and UseCustomRootCert pair;
        // two means both certificates come from files.
        if (certModePairUsedForFs.Count(x => x == ServerCertificateMode.LoadFromFile) == 1)
        {
            ValidateCustomRootCertificateFileHttpCertificateGenerated(certificates);
        }
        else
        {
            ValidateRootCertificateFileHttpCertificateFile(certificates);
        }
    }

    /// <summary>
    /// Handles the pair where one certificate comes from file and the other is UseCustomRootCert:
    /// the file entry must be flagged IsCustomRoot and hold a private key, and the other entry must
    /// not be flagged as a root.
    /// </summary>
    private static void ValidateCustomRootCertificateFileHttpCertificateGenerated(List<CertificateImportAndBindInfo> certificates)
    {
        Log.Information("Single certificate file identified. It must be root certificate");

        CertificateImportAndBindInfo selectedCert = certificates.First(x => x.Mode == ServerCertificateMode.LoadFromFile);
        if (!selectedCert.IsCustomRoot)
        {
            Exception ex = new("Root certificate not specified in the configuration");
            Log.Error(ex, "Can't proceed with installation. FS certificate setup is not-supported");
            throw ex;
        }

        CertificateValidationRequest request = new()
        {
            Mode = selectedCert.Mode,
            FilePath = selectedCert.FilePath,
            Password = selectedCert.Password,
            IsCustomRoot = selectedCert.IsCustomRoot,
            SkipBinding = selectedCert.SkipBinding,
            MustHavePrivateKey = true
        };

        CertificateValidationResult certificateValidationResult = CertificateHelper.ValidateCertificateFile(request);
        if (!certificateValidationResult.IsSuccess)
        {
            Exception exception = new($"Selected FS root certificate is invalid: {certificateValidationResult.Error}");
            Log.Error(exception, "Can't proceed with installation");
            throw exception;
        }

        // With the pair already matched, the only candidate is the UseCustomRootCert entry, so
        // this throws when that entry carries the IsCustomRoot flag.
        CertificateImportAndBindInfo? normalCertInfo = certificates.FirstOrDefault(x => (x.Mode != ServerCertificateMode.LoadFromFile) && !x.IsCustomRoot);
        if (normalCertInfo == null)
        {
            Exception ex = new("Server http certificate not specified in the configuration");
            Log.Error(ex, "Can't proceed with installation. FS certificate setup is not-supported");
            throw ex;
        }

        Log.Information("FS certificates validation successful");
    }

    /// <summary>
    /// Both entries are LoadFromFile and are told apart only by IsCustomRoot, so exactly one must
    /// carry it: if both do, the server lookup is null; if neither does, the root lookup is null;
    /// either way this throws.
    /// </summary>
    private static void ValidateRootCertificateFileHttpCertificateFile(List<CertificateImportAndBindInfo> certificates)
    {
        CertificateImportAndBindInfo? rootCertificateConfig = certificates.FirstOrDefault(x => x.IsCustomRoot);
        CertificateImportAndBindInfo? httpServerCertificateConfig = certificates.FirstOrDefault(x => !x.IsCustomRoot);

        Log.Information("2 certificates to import from files. 1st must be root and the other must be http server cert");

        if (rootCertificateConfig == null || httpServerCertificateConfig == null)
        {
            Exception ex = new("Either root certificate file or server http certificate file not specified.");
            Log.Error(ex, "Can't proceed with installation. FS certificate setup is not-supported");
            throw ex;
        }

        // The root file is not required to hold a private key.
        CertificateValidationRequest rootCertRequest = new()
        {
            Mode = rootCertificateConfig.Mode,
            FilePath = rootCertificateConfig.FilePath,
            Password = rootCertificateConfig.Password,
            IsCustomRoot = rootCertificateConfig.IsCustomRoot,
            SkipBinding = rootCertificateConfig.SkipBinding,
            MustHavePrivateKey = false
        };

        CertificateValidationResult rootCertificateValidationResult = CertificateHelper.ValidateCertificateFile(rootCertRequest);
        if (!rootCertificateValidationResult.IsSuccess)
        {
            Exception exception = new($"Selected FS root certificate is invalid: {rootCertificateValidationResult.Error}");
            Log.Error(exception, "Can't proceed with installation");
            throw exception;
        }

        // The server certificate must hold a private key and is checked against the
        // X509Certificate2 returned from the root check, so the root has to be validated first.
        CertificateValidationRequest httpServerCertRequest = new()
        {
            Mode = httpServerCertificateConfig.Mode,
            FilePath = httpServerCertificateConfig.FilePath,
            Password = httpServerCertificateConfig.Password,
            IsCustomRoot = httpServerCertificateConfig.IsCustomRoot,
            SkipBinding = httpServerCertificateConfig.SkipBinding,
            MustHavePrivateKey = true,
            RootToValidateAgainst = rootCertificateValidationResult.X509Certificate2
        };

        CertificateValidationResult httpServerValidationResult = CertificateHelper.ValidateCertificateFile(httpServerCertRequest);
        if (!httpServerValidationResult.IsSuccess)
        {
            Exception exception = new($"Selected FS http server certificate is invalid: {httpServerValidationResult.Error}");
            Log.Error(exception, "Can't proceed with installation");
            throw exception;
        }

        Log.Information("FS certificates validation successful");
    }
}
