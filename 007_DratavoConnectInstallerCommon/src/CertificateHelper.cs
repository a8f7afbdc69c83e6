/*
 * Issues, imports, checks, stores, binds and exports X.509 certificates for an installer. A root
 * must first be set through GenerateRoot or one of the root imports; it lives in instance fields,
 * and every component certificate issued from it, every root export and GetRootCertificate depend
 * on that state. Issued or loaded certificates are gathered in ComponentCertificates per service,
 * while static helpers validate files, bytes and store entries through CertificateValidator and
 * bind HTTPS ports with netsh on Windows. Other static helpers read active certificates and
 * trust-store settings from the database, merge the two sources and fill in missing key lengths.
 * GenerateCertsFromImportAndBindInfo picks a path per certificate mode and then writes the
 * trust-store flags and thumbprints that the database reader later parses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Certificate.Validation;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Configuration;
using Protocol = Dratavo.Connect.Common.Certificate.Protocol;

namespace Dratavo.Connect.Installer.Common;

public partial class CertificateHelper
{
    /// <summary>
    /// Shared contextual logger; every static and instance method logs through it with this class
    /// as the source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext<CertificateHelper>();
    private static readonly RNGCryptoServiceProvider Rand = new RNGCryptoServiceProvider();

    private static readonly List<X509ChainStatusFlags> AllowedChainStatus = new(new[]
    {
        X509ChainStatusFlags.NoError,
        X509ChainStatusFlags.UntrustedRoot
    });

    private static string FsApiTokenCertName = "DRATAVO Connect FS API token encryption";
    private static string FsApiTokenCertFriendlyName = "DRATAVO Connect FS API token encryption";
    /// <summary>
    /// Friendly name given to the generated root and used as the prefix of bound service
    /// certificates ("name - service"); CleanStore matches on both forms when removing
    /// certificates.
    /// </summary>
    private string certFriendlyName;
    private string certRootName;
    /// <summary>
    /// Certificates collected during an install run, grouped by service; AddComponentCertificate
    /// keeps at most one entry per name, protocol and type within each list.
    /// </summary>
    public readonly Dictionary<ServiceNamesEnum, List<ComponentCertificate>> ComponentCertificates;
    /// <summary>
    /// File store key-encryption material is held only in memory here: DefineFileStoreKekInfo
    /// writes these four fields and GetCurrentFileStoreKekInfo hands them back unchanged.
    /// </summary>
    private X509Certificate2 fsEncryptionCertificateToUpdate;
    private string fsEncryptionCertificatePassToUpdate;
    private string fsKekSecured;

    private bool mustUpdateFsEncryptionCertificateInDb;
    /// <summary>
    /// Lifetimes in years: the root and the FS token certificate use numYearsRootValid, while
    /// component, MS token and encryption certificates use numYearsValid.
    /// </summary>
    private int numYearsRootValid;
    private int numYearsValid;

    /// <summary>
    /// Root state, filled by GenerateRoot or ImportRootInternal; it is null until one of them runs,
    /// so component generation and root export must come after.
    /// </summary>
    private X509Certificate2 rootCertificate;
    private string rootCertificatePass;
    /// <summary>
    /// Root private key as raw RSA parameters; ExportRootPem rebuilds a signing key from it when
    /// rootCertificate itself carries no private key.
    /// </summary>
    private RSAParameters rootKey;
    private X500DistinguishedName rootName;
    private ICertificateUtilities certificateUtilities;

    public CertificateHelper(string friendlyName, string rootName, int numYearsValid, int numYearsRootValid)
    {
        // The constructor only stores settings and creates an empty certificate map; no root
        // exists yet.
        certFriendlyName = friendlyName;
        certRootName = rootName;
        this.numYearsValid = numYearsValid;
        this.numYearsRootValid = numYearsRootValid;
        // Instance operations delegate generation and key handling to this utilities object, while
        // static members call CertificateUtilities' static methods directly.
        certificateUtilities = new CertificateUtilities(new CertificateEncryptionUtilities());
        ComponentCertificates = new Dictionary<ServiceNamesEnum, List<ComponentCertificate>>();
    }

    /// <summary>
    /// Replaces all four stored KEK values at once; a later call overwrites the earlier one
    /// entirely, including the re-save flag.
    /// </summary>
    public void DefineFileStoreKekInfo(X509Certificate2 certificate, string certificatePass, string kekSecured,
        bool mustBeUpdatedInDb)
    {
        fsEncryptionCertificateToUpdate = certificate;
        fsEncryptionCertificatePassToUpdate = certificatePass;
        fsKekSecured = kekSecured;
        mustUpdateFsEncryptionCertificateInDb = mustBeUpdatedInDb;
    }

    public (X509Certificate2? certificate, string? passDecrypted, string? kekSecured) GetCurrentFileStoreKekInfo(
        out bool mustBeReSavedToDb)
    {
        // The flag is reported through the out parameter so callers know whether the returned
        // certificate and key must be written back to the database.
        mustBeReSavedToDb = mustUpdateFsEncryptionCertificateInDb;
        return (fsEncryptionCertificateToUpdate, fsEncryptionCertificatePassToUpdate, fsKekSecured);
    }

    /// <summary>
    /// Removes the HTTPS binding on all IPv4 addresses for the given port; a port with characters
    /// outside the allowed set is logged and ignored rather than thrown.
    /// </summary>
    public static void DeleteSSLConfig(string port)
    {
        if (!IsValidNetshArgument(port))
        {
            Log.Error("Invalid port for SSL binding.");
            return;
        }

        // The port is concatenated into the netsh argument text, so the character check above is
        // what keeps it to a single ipport value.
        ShellExecute.ProcessAndReport("netsh.exe", "http delete sslcert ipport=0.0.0.0:" + port, false, null, 2);
    }

    public static void AddSSLConfig(string port, string thumbprint, string appId)
    {
        if (String.IsNullOrEmpty(thumbprint))
        {
            Log.Error("Thumbprint should not be blank.");
            throw new Exception("Thumbprint should not be blank.");
        }

        // Port and appId may still be empty here, because IsValidNetshArgument accepts null or
        // empty values; only the thumbprint is checked for blankness.
        if (!IsValidNetshArgument(port) || !IsValidNetshArgument(thumbprint) || !IsValidNetshArgument(appId))
        {
            Log.Error("Invalid SSL binding parameters.");
            throw new Exception("Invalid SSL binding parameters.");
        }

        // Any existing binding on the port is removed first, because netsh refuses to add an
        // sslcert entry for an ipport that already has one.
        DeleteSSLConfig(port);
        ShellExecute.ProcessAndReport("netsh.exe",
            $"http add sslcert ipport=0.0.0.0:{port} certhash={thumbprint} appid={appId}", false);
    }

    private static bool IsValidNetshArgument(string? value)
    {
        // Accepts null, empty, or strings made only of ASCII letters, digits, '-', '{' and '}';
        // for example "{3f2a-01}" and "8443" pass, while "8443 x" fails because of the space.
        return String.IsNullOrEmpty(value) ||
               value.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '{' or '}');
    }

    #region Validation and missing instance extraction

    /// <summary>
    /// Validates a certificate file according to the request mode; the only modes accepted are
    /// LoadFromFile and LoadFromFileUseExistingInDb, and any other mode fails with
    /// IncorrectCertificateImportMode.
    /// </summary>
    public static CertificateValidationResult ValidateCertificateFile(CertificateValidationRequest validationRequest)
    {
        // When the certificate already exists in the database no file is opened: the result
        // succeeds with a null certificate, warnings only, and the stored key length next to the
        // expected length for the algorithm.
        if (validationRequest.Mode == ServerCertificateMode.LoadFromFileUseExistingInDb)
        {
            var warnings = CertificateValidator.CheckForWarnings(validationRequest);
            return CertificateValidationResult.Success(null, warnings,
                validationRequest.CertificateKeyLengthForExistingCertificate,
                CertificateValidator.ToExpectedKeyLength(validationRequest.KeyAlgorithm));
        }

        if (validationRequest.Mode != ServerCertificateMode.LoadFromFile)
            return CertificateValidationResult.Failure(CertificateValidationError.IncorrectCertificateImportMode);

        if (String.IsNullOrEmpty(validationRequest.FilePath))
            return CertificateValidationResult.Failure(CertificateValidationError.FilePathNotSpecified);

        if (!File.Exists(validationRequest.FilePath))
            return CertificateValidationResult.Failure(CertificateValidationError.FileNotFound);

        // Certificate construction is passed as a delegate so the validator runs it; a result
        // carrying no certificate is returned as is, otherwise the loaded object goes on to full
        // validation.
        var createCertObjectResult = CertificateValidator.CreateCertificateObject(() => new X509Certificate2(
            validationRequest.FilePath,
            validationRequest.Password,
            validationRequest.StorageFlags));

        if (createCertObjectResult.X509Certificate2 == null)
            return createCertObjectResult;

        return CertificateValidator.ValidateX509CertificateObject(createCertObjectResult.X509Certificate2,
            validationRequest);
    }

    /// <summary>
    /// Same flow as the file variant, but the certificate comes from the request's in-memory bytes,
    /// so there is no mode, path or existence check.
    /// </summary>
    public static CertificateValidationResult ValidateCertificateBytes(CertificateValidationRequest validationRequest)
    {
        var createCertObjectResult = CertificateValidator.CreateCertificateObject(() =>
            new X509Certificate2(validationRequest.CertificateBytes,
                validationRequest.Password,
                validationRequest.StorageFlags));

        if (createCertObjectResult.X509Certificate2 == null)
            return createCertObjectResult;

        return CertificateValidator.ValidateX509CertificateObject(createCertObjectResult.X509Certificate2,
            validationRequest);
    }

    /// <summary>
    /// Looks up a certificate by thumbprint in the LocalMachine-style trust store; it returns the
    /// sanitized thumbprint on a hit and null on a miss or on any exception, with the out
    /// certificate null in both failure cases.
    /// </summary>
    public static string? CheckStoreForValidCertByHash(string searchHash,
        StoreName storeName,
        out X509Certificate2? certificate)
    {
        // The thumbprint is normalized before lookup, and this normalized form, not the caller's
        // input, is what a successful call returns.
        searchHash = CertificateUtilities.SanitizeThumbprint(searchHash, false);

        try
        {
            certificate = CertificateUtilities.GetCertificateFromTrustStore(searchHash, storeName);

            if (certificate != null)
            {
                Log.Debug("{Certificate}", certificate);
                return searchHash;
            }

            Log.Debug(
                "Failed to find a valid certificate by the thumbprint, store name = {StoreName}, thumbprint = {SearchHash}",
                storeName, searchHash);
        }
        catch (Exception ex)
        {
            Log.Error(ex,
                "Failed to validate certificate by the thumbprint, store name = {StoreName}, thumbprint = {SearchHash}",
                storeName, searchHash);
        }

        // Reached after a miss or a caught exception; both paths leave the out parameter null so
        // callers can test the certificate alone.
        certificate = null;
        return null;
    }

    /// <summary>
    /// A missing thumbprint is reported as ThumbprintNotFoundInStore before any other validation; a
    /// found certificate is then checked against the same request rules as file imports.
    /// </summary>
    public static CertificateValidationResult ValidateCertificateFromStore(
        CertificateValidationRequest validationRequest,
        StoreName storeName)
    {
        if (CheckStoreForValidCertByHash(validationRequest.CertHash, storeName, out var certificate) == null)
            return CertificateValidationResult.Failure(CertificateValidationError.ThumbprintNotFoundInStore);

        return CertificateValidator.ValidateX509CertificateObject(certificate, validationRequest);
    }

    /// <summary>
    /// Checks only the export target: the path must be valid and the password must contain a
    /// non-whitespace character; success carries no certificate.
    /// </summary>
    public static CertificateValidationResult ValidateCertificateExport(CertificateValidationRequest validationRequest)
    {
        if (!FileSystem.IsFilePathValid(validationRequest.FilePath))
            return CertificateValidationResult.Failure(CertificateValidationError.ExportInvalidFilePath);

        if (String.IsNullOrWhiteSpace(validationRequest.Password))
            return CertificateValidationResult.Failure(CertificateValidationError.ExportPasswordIsMissing);

        return CertificateValidationResult.Success();
    }

    #endregion

    #region File store encryption

    /// <summary>
    /// Reads the active FS API token server certificate recorded for the Management Server; with
    /// null or empty bytes the certificate is null while the password from the read is still
    /// returned.
    /// </summary>
    public (X509Certificate2?, string?) FetchFsTokenCertificateFromMsDb(string connectionString,
        BaseDataProtector dbDataProtector)
    {
        var (certificateBytes, pass) = SQLHelperSync.FetchActiveCertificateContent(connectionString,
            false,
            ComponentType.ManagementServer,
            CertificateType.server,
            Protocol.FsApiToken,
            dbDataProtector);
        X509Certificate2 certificate = null;

        if (certificateBytes != null && certificateBytes.Length > 0)
            certificate = new X509Certificate2(certificateBytes, pass);

        return (certificate, pass);
    }

    public (X509Certificate2? x509Certificate2, string? certificatePass) FetchFsTokenCertificateFromFsDb(
        string connectionString,
        BaseDataProtector dbDataProtector, CertificateType certificateType)
    {
        // The certificate type and protocol are passed by name as strings here, unlike the enum
        // values used for the Management Server read above.
        var (certificateBytes, pass) = SQLHelperSync.FetchActiveFsCertificateContent(connectionString,
            Enum.GetName(certificateType),
            nameof(Protocol.FsApiToken),
            dbDataProtector);
        X509Certificate2 certificate = null;

        if (certificateBytes != null && certificateBytes.Length > 0)
            certificate = new X509Certificate2(certificateBytes, pass);

        return (certificate, pass);
    }

    /// <summary>
    /// Creates a self-signed CA-style certificate for FS API token encryption with a 4096-bit key
    /// and the root lifetime; the true argument sits in the slot GenerateRoot fills from
    /// includeKey.
    /// </summary>
    public (X509Certificate2, string) GenerateFsTokenCertificate()
    {
        var name = new X500DistinguishedName("CN=" + FsApiTokenCertName + ", O=DRATAVO RIL, L=Waterloo, S=ON, C=CA");
        // Format "N" yields 32 hexadecimal characters without hyphens, used as the PFX password
        // returned with the certificate.
        var certificatePass = Guid.NewGuid().ToString("N");
        var cert = certificateUtilities.GenerateCACertificate(name, FsApiTokenCertFriendlyName, numYearsRootValid,
            certificatePass, true, 4096);
        return (cert.Certificate, certificatePass);
    }

    #endregion

    #region Certificate store

    /// <summary>
    /// Convenience overload that keeps no certificate back from deletion.
    /// </summary>
    public void DeleteCertsFromStore(string[] servicesToRemove, bool deleteConnectRoot)
    {
        DeleteCertsFromStore(servicesToRemove, deleteConnectRoot, []);
    }

    /// <summary>
    /// Walks the LocalMachine Personal, Trusted Root and Intermediate stores and applies the same
    /// removal rules to each.
    /// </summary>
    public void DeleteCertsFromStore(string[] servicesToRemove, bool deleteConnectRoot, string[] thumbprintsToKeep)
    {
        foreach (var storeName in new[]
                     { StoreName.My, StoreName.Root, StoreName.CertificateAuthority })
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            CleanStore(store, servicesToRemove, deleteConnectRoot, thumbprintsToKeep);
        }
    }

    /// <summary>
    /// Removes the certificates this helper made for the given services (friendly name
    /// "friendlyName - service") and, if asked, the Connect root; thumbprints to keep stay.
    /// </summary>
    private void CleanStore(X509Store store, string[] servicesToRemove, bool deleteConnectRoot, string[] thumbprintsToKeep)
    {
        // The store is opened read-write because certificates are removed in place; the finally
        // block closes it even when a removal throws.
        store.Open(OpenFlags.ReadWrite);
        try
        {
            foreach (var cert in store.Certificates)
            {
                // Thumbprints are compared case-insensitively, so a kept thumbprint given in lower
                // case still protects the certificate.
                if (thumbprintsToKeep.Contains(cert.Thumbprint, StringComparer.OrdinalIgnoreCase))
                    continue;
                var isConnectRoot = cert.FriendlyName == certFriendlyName;
                // Matches only the "friendlyName - service" form; with friendly name "X" and
                // service "MQTT" the target is "X - MQTT". Certificates issued by
                // GenerateComponentCert carry just the service name and are not matched.
                var isServiceCert = servicesToRemove.Any(s => cert.FriendlyName == certFriendlyName + " - " + s);
                if ((deleteConnectRoot && isConnectRoot) || isServiceCert)
                {
                    Log.Debug("Removing certificate {Thumbprint} ({FriendlyName}) from {Store}", cert.Thumbprint, cert.FriendlyName, store.Name);
                    store.Remove(cert);
                }
            }
        }
        finally
        {
            store.Close();
        }
    }

    #endregion

    #region Root

    /// <summary>
    /// Loads a root from a PFX file, validates it as a custom root with a minimum remaining
    /// lifetime, and makes it the active root; on failure it throws with a message chosen from the
    /// validation error.
    /// </summary>
    public void ImportRootFromFile(string certpath, string certpass)
    {
        // Exportable and PersistKeySet keep the private key usable and exportable later, which the
        // root needs to sign component certificates and to be written out again.
        var validationRequest = new CertificateValidationRequest
        {
            Mode = ServerCertificateMode.LoadFromFile,
            FilePath = certpath,
            Password = certpass,
            StorageFlags = X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet,
            IsCustomRoot = true,
            MinAllowedRestOfExpirationTime = CertificatesConstants.RootCertMinAllowedRestOfExpirationTime
        };
        var validationResult = ValidateCertificateFile(validationRequest);
        if (validationResult.IsSuccess)
        {
            Log.Debug("Importing root cert from {Certpath}", certpath);
            ImportRootInternal(validationResult.X509Certificate2!, validationRequest.Password);
        }
        else
        {
            var customErrorMessages = new Dictionary<CertificateValidationError, string>
            {
                { CertificateValidationError.FilePathNotSpecified, "Certificate import file cannot be blank" },
                { CertificateValidationError.FileNotFound, "Certificate import file not found :: " + certpath + "." },
                {
                    CertificateValidationError.PrivateKeyMissing,
                    "The certificate does not have a private key and cannot be used to generate more certificates."
                },
                { CertificateValidationError.UnknownException, "The certificate verification failed. Please see log file for more detail." }
            };
            // Errors without a tailored message, such as an expiry or chain problem, surface as
            // the generic "Certificate import failed".
            throw new Exception(customErrorMessages.ContainsKey(validationResult.Error)
                ? customErrorMessages[validationResult.Error]
                : "Certificate import failed");
        }
    }

    /// <summary>
    /// Validates an already loaded certificate as a custom root that must hold a private key,
    /// because the root signs every component certificate; it throws on failure and only then
    /// replaces the active root.
    /// </summary>
    public void ImportRoot(X509Certificate2 certificate, string certificatePass)
    {
        var validationRequest = new CertificateValidationRequest
        {
            IsCustomRoot = true,
            Password = certificatePass,
            MustHavePrivateKey = true,
            MinAllowedRestOfExpirationTime = CertificatesConstants.RootCertMinAllowedRestOfExpirationTime
        };
        var validationResult = CertificateValidator.ValidateX509CertificateObject(certificate, validationRequest);
        if (!validationResult.IsSuccess)
        {
            Log.Error("Certificate validation failed. Error: {CertificateValidationError}", validationResult.Error);
            throw new Exception($"Certificate validation failed. Error: {validationResult.Error}");
        }

        ImportRootInternal(certificate, certificatePass);
    }

    /// <summary>
    /// Replaces the active root with no checks; a certificate without a private key is accepted
    /// here, so later signing depends on what GetPrivateKey can extract.
    /// </summary>
    public void ImportRootSkipValidation(X509Certificate2 certificate, string certificatePass)
    {
        ImportRootInternal(certificate, certificatePass);
    }

    #endregion

    #region HTTP

    /// <summary>
    /// Loads a server certificate from file with the password override taking precedence; chain
    /// validation is skipped, and any failure is logged and thrown as a plain Exception.
    /// </summary>
    public X509Certificate2 ImportCertFromFile(CertificateImportAndBindInfo certInfo, string? passwordOverwrite = null)
    {
        var certificatePass = passwordOverwrite ?? certInfo.Password;
        var validationResult = ValidateCertificateFile(new CertificateValidationRequest
        {
            Mode = ServerCertificateMode.LoadFromFile,
            FilePath = certInfo.FilePath,
            Password = certificatePass,
            StorageFlags = X509KeyStorageFlags.Exportable,
            IsCustomRoot = certInfo.IsCustomRoot,
            SkipChainValidation = true
        });

        if (!validationResult.IsSuccess)
        {
            var customErrorMessages = new Dictionary<CertificateValidationError, string>
            {
                { CertificateValidationError.FilePathNotSpecified, "Certificate import file cannot be blank" },
                { CertificateValidationError.FileNotFound, "Certificate import file not found" },
                { CertificateValidationError.CryptographicException, "The certificate could not be opened. {0}." },
                { CertificateValidationError.CryptographicException, "The certificate could not be opened. {0}." }
            };

            var message = customErrorMessages.ContainsKey(validationResult.Error)
                ? customErrorMessages[validationResult.Error]
                : "Invalid Certificate";

            Log.Error(message);
            throw new Exception(message);
        }

        return validationResult.X509Certificate2!;
    }

    /// <summary>
    /// Loads the file certificate, then puts it in the machine Personal store and binds it to the
    /// configured port; the override is passed on so both steps use the same password.
    /// </summary>
    public X509Certificate2 ImportCertFromFileToStoreAndBind(CertificateImportAndBindInfo certInfo,
        string? passwordOverwrite = null)
    {
        var certificatePass = passwordOverwrite ?? certInfo.Password;
        var cert = ImportCertFromFile(certInfo, certificatePass);

        return ImportCertToStoreAndBind(cert, certInfo.Port, certInfo.AppId);
    }

    /// <summary>
    /// Requires a private key for binding, but skips password and chain checks; on Windows it
    /// stores and binds the certificate, elsewhere it only validates and returns it.
    /// </summary>
    public X509Certificate2 ImportCertToStoreAndBind(X509Certificate2 cert, string port, string appId)
    {
        try
        {
            var validationRequest = new CertificateValidationRequest
            {
                MustHavePrivateKey = true, SkipPasswordValidation = true, SkipChainValidation = true
            };
            var validationResult = CertificateValidator.ValidateX509CertificateObject(cert, validationRequest);
            if (!validationResult.IsSuccess)
            {
                Log.Error("Certificate validation failed. Error: {CertificateValidationError}",
                    validationResult.Error);
                throw new Exception($"Certificate validation failed. Error: {validationResult.Error}");
            }

            if (OperatingSystem.IsWindows()) // Import is not supported on Linux (only for Windows)
            {
                AddCertToStore(cert, StoreName.My, StoreLocation.LocalMachine, true);
                AddSSLConfig(port, cert.Thumbprint, appId);
            }

            return cert;
        }
        catch (Exception ex)
        {
            // Every failure, including validation and netsh errors, is rethrown as a plain
            // Exception with the same message, so callers see neither the original type nor its
            // stack.
            Log.Error("{EMessage}", ex.Message);
            throw new Exception(ex.Message ?? "");
        }
    }

    #endregion

    #region Root

    /// <summary>
    /// Creates the active root with the default root distinguished name, a 4096-bit key and
    /// numYearsRootValid lifetime, storing certificate, key, name and password in the instance for
    /// later issuing and export.
    /// </summary>
    public void GenerateRoot(string password, bool includeKey = false)
    {
        rootName = ConnectRootCertificateDefaults.RootDistinguishedName;
        Log.Debug("Generating root cert with name {X500DistinguishedName}. {NumYearsRootValid} years valid.",
            rootName, numYearsRootValid);
        rootCertificatePass = password;
        var ret = certificateUtilities.GenerateCACertificate(rootName, certFriendlyName, numYearsRootValid,
            password, includeKey, 4096);
        rootCertificate = ret.Certificate;
        rootKey = ret.CertificateKey;
    }

    /// <summary>
    /// Adds the active root to the LocalMachine Trusted Root store on Windows without the PFX round
    /// trip, since only the public part is needed there; on other systems it does nothing.
    /// </summary>
    public void AddRootCertToRootStore()
    {
        if (OperatingSystem.IsWindows()) // Adding root cert is not supported on Linux.
            AddCertToStore(rootCertificate, StoreName.Root, StoreLocation.LocalMachine, false);
    }

    #endregion

    #region Certs

    #region Create

    /// <summary>
    /// Issues a server certificate from the active root, valid numYearsValid years from now (UTC),
    /// with the "friendlyName - service" name that CleanStore recognizes; on Windows it also stores
    /// and binds it.
    /// </summary>
    public X509Certificate2 GenerateComponentCertAndBind(string serviceName, string subjectCN,
        List<string>? alternateNames,
        string port, string appId)
    {
        Log.Debug("Generating certificate for {ServiceName} with subject {SubjectCn} to bind to port {Port}. {NumYearsValid} years valid.",
            serviceName, subjectCN, port, numYearsValid);
        // The root's distinguished name is passed as issuer, so GenerateRoot or a root import must
        // have run first; rootName and rootCertificate are null otherwise.
        var cert = certificateUtilities.GenerateCertificateFromRoot(rootCertificate,
            subjectCN, rootName, DateTimeOffset.UtcNow.AddYears(numYearsValid), alternateNames,
            certFriendlyName + " - " + serviceName, false, null,
            4096);
        if (OperatingSystem.IsWindows()) // Binding is not supported on Linux.
        {
            AddCertToStore(cert, StoreName.My, StoreLocation.LocalMachine, true);
            AddSSLConfig(port, cert.Thumbprint, appId);
        }

        return cert;
    }

    /// <summary>
    /// Issues a certificate from the active root without storing or binding it; the friendly name
    /// is the service name itself, and isClientCert selects a client rather than server
    /// certificate.
    /// </summary>
    public X509Certificate2 GenerateComponentCert(string serviceName, string subjectCN,
        List<string>? alternateNames,
        bool isClientCert = false)
    {
        Log.Debug("Generating certificate for {ServiceName} with subject {SubjectCn}, {NumYearsValid} years valid.",
            serviceName, subjectCN, numYearsValid);
        return certificateUtilities.GenerateCertificateFromRoot(rootCertificate,
            subjectCN, rootName, DateTimeOffset.UtcNow.AddYears(numYearsValid), alternateNames,
            serviceName, isClientCert, null,
            4096);
    }

    /// <summary>
    /// Same issuing as GenerateComponentCert but signed by the given root, whose own subject
    /// becomes the issuer; the instance root is not read or changed.
    /// </summary>
    public X509Certificate2 GenerateComponentCertFromCustomRoot(X509Certificate2 customRoot,
        string serviceName, string subjectCN,
        List<string>? alternateNames,
        bool isClientCert = false)
    {
        Log.Debug("Generating certificate for {ServiceName} with subject {SubjectCn}, {NumYearsValid} years valid from custom root",
            serviceName, subjectCN, numYearsValid);
        return certificateUtilities.GenerateCertificateFromRoot(customRoot,
            subjectCN, customRoot.SubjectName, DateTimeOffset.UtcNow.AddYears(numYearsValid), alternateNames,
            serviceName, isClientCert, null,
            4096);
    }

    #endregion

    #region Export

    /// <summary>
    /// Always writes a PFX; with includePemFormat it also writes a same-named .pem beside it, which
    /// for client certificates is written with an empty password.
    /// </summary>
    public void ExportComponentCert(X509Certificate2 certificate, string exportedPFXFileName, string password = "",
        bool includePemFormat = false,
        bool isClientCert = false)
    {
        ExportCertPfx(certificate, exportedPFXFileName, password);
        if (includePemFormat)
        {
            if (isClientCert) password = string.Empty;
            var pemFileName = GetPEMFileName(exportedPFXFileName);
            PemHelper.ExportCert(certificate, pemFileName, password, true);
        }
    }

    public X509Certificate2 ExportPublicPart(X509Certificate2 certificate)
    {
        // Exporting as X509ContentType.Cert drops the private key, so the returned object holds
        // only the public certificate.
        return new X509Certificate2(certificate.Export(X509ContentType.Cert), "");
    }

    /// <summary>
    /// With includePrivatePart the Base64 holds a PFX protected by certificatePass; otherwise it
    /// holds only the DER public certificate and the password is unused.
    /// </summary>
    public string ExportToBase64(X509Certificate2 certificate, string certificatePass, bool includePrivatePart)
    {
        return Convert.ToBase64String(includePrivatePart
            ? certificate.Export(X509ContentType.Pfx, certificatePass)
            : certificate.Export(X509ContentType.Cert));
    }

    public X509Certificate2 ImportCertFromBase64(string base64Cert, string? pass = null)
    {
        // Without a password the key is loaded with default, non-exportable settings; with one it
        // is marked exportable. A null password is passed as an empty string.
        var flags = string.IsNullOrEmpty(pass) ? X509KeyStorageFlags.DefaultKeySet : X509KeyStorageFlags.Exportable;
        return new X509Certificate2(Convert.FromBase64String(base64Cert), pass ?? "", flags);
    }

    /// <summary>
    /// The root for a protocol adapter's broker settings: a PEM at exportedRootFilename, holding the
    /// private key (protected by clearPassword) when exportPem is set, else the public certificate
    /// only; exportP12 adds a .p12 and exportCrl an empty .crl signed by the root beside it.
    /// </summary>
    public void ExportRootPem(string exportedRootFilename, string clearPassword, bool exportCrl, bool exportP12, bool exportPem)
    {
        // With exportPem false the PEM file holds only the public certificate even though
        // clearPassword is supplied.
        PemHelper.ExportCert(rootCertificate, exportedRootFilename, clearPassword, includePrivateKey: exportPem);
        if (exportP12)
            ExportCertPfx(rootCertificate, Path.ChangeExtension(exportedRootFilename, ".p12"), clearPassword);
        if (exportCrl)
        {
            // A CRL must be signed with the root's private key; when the certificate object lacks
            // one, a key rebuilt from rootKey is attached to a copy.
            var signer = rootCertificate.HasPrivateKey ? rootCertificate : rootCertificate.CopyWithPrivateKey(RSA.Create(rootKey));
            // No revoked entries are added, so the list is empty; its CRL number is 1 and its next
            // update lies numYearsRootValid years ahead, signed with SHA-256.
            var crl = new CertificateRevocationListBuilder().Build(signer, System.Numerics.BigInteger.One,
                DateTimeOffset.UtcNow.AddYears(numYearsRootValid), HashAlgorithmName.SHA256);
            File.WriteAllText(Path.ChangeExtension(exportedRootFilename, ".crl"), PemEncoding.WriteString("X509 CRL", crl));
        }
    }

    /// <summary>
    /// Writes the active root as PFX, with or without its private key, and optionally a PEM next to
    /// it; every failure is rethrown as a plain Exception carrying the message.
    /// </summary>
    public void ExportRoot(string exportedRootFilename, string password, bool includePrivateKey = true,
        bool includePEMFormat = false, bool encrypt = true)
    {
        try
        {
            Log.Debug("Exporting root to file");
            if (String.IsNullOrEmpty(exportedRootFilename))
                throw new Exception("Certificate export file cannot be blank");

            if (!FileSystem.IsFilePathValid(exportedRootFilename))
                throw new Exception("Certificate export location is not a valid file path");

            // A password is required only when encrypt is true; with encrypt false the password is
            // replaced by an empty string, so both files are written unprotected.
            if (String.IsNullOrWhiteSpace(password) & encrypt)
                throw new Exception("A password is required for certificate export.");

            if (!encrypt)
                password = String.Empty;

            if (includePrivateKey)
            {
                ExportCertPfx(rootCertificate, exportedRootFilename, password);
            }
            else
            {
                // Re-importing the DER export yields a key-free certificate, so the PFX written
                // from it contains only the public part.
                using var publicCertOnly =
                    new X509Certificate2(rootCertificate.Export(X509ContentType.Cert), password);
                ExportCertPfx(publicCertOnly, exportedRootFilename, password);
            }

            if (includePEMFormat)
            {
                var pemFileName = GetPEMFileName(exportedRootFilename);
                // The PEM follows includePrivateKey and uses the same, possibly empty, password as
                // the PFX.
                PemHelper.ExportCert(rootCertificate, pemFileName, password, includePrivateKey);
            }
        }
        catch (Exception e)
        {
            Log.Error("{EMessage}", e.Message);
            throw new Exception(e.Message ?? "");
        }
    }

    #endregion

    #region File store

    /// <summary>
    /// Delegates to the utilities with numYearsValid as lifetime; it returns the certificate and
    /// its password, plus the key-encryption and data-encryption keys in secured text and raw byte
    /// forms.
    /// </summary>
    public (X509Certificate2 cert, string? certPass) GenerateEncryptionCertForComponent(string componentName,
        out string keyEncryptionKeySecured,
        out byte[] keyEncryptionKeyBytes,
        out string dataEncryptionKeySecured,
        out byte[] dataEncryptionKeyBytes)
    {
        return certificateUtilities.GenerateEncryptionCertForComponent(componentName, numYearsValid,
            out keyEncryptionKeySecured, out keyEncryptionKeyBytes, out dataEncryptionKeySecured,
            out dataEncryptionKeyBytes);
    }

    /// <summary>
    /// Produces a new data-encryption key using an existing encryption certificate and its
    /// encrypted KEK, returning the key both secured and raw.
    /// </summary>
    public void GenerateDekByEncryptionCertForComponent(X509Certificate2 cert, string base64KekEncrypted,
        out string dataEncryptionKeySecured,
        out byte[] dataEncryptionKeyBytes)
    {
        certificateUtilities.GenerateDekByEncryptionCertForComponent(cert, base64KekEncrypted,
            out dataEncryptionKeySecured,
            out dataEncryptionKeyBytes);
    }

    public string BuildEncryptionCertPassword(string baseString)
    {
        return certificateUtilities.BuildEncryptionCertPassword(baseString);
    }

    #endregion

    #region Private methods

    private static void ExportCertPfx(X509Certificate2 cert, string outputFileName, string password)
    {
        CertificateUtilities.ExportCertPfx(cert, outputFileName, password);
    }

    /// <summary>
    /// Keeps the folder and base name and swaps in .pem; "C:\certs\ms.pfx" becomes
    /// "C:\certs\ms.pem", and a bare "ms.pfx" becomes "ms.pem" since the directory part is empty.
    /// </summary>
    private static string GetPEMFileName(string exportedPFXFileName)
    {
        return Path.Combine(Path.GetDirectoryName(exportedPFXFileName)!,
            Path.GetFileNameWithoutExtension(exportedPFXFileName) + ".pem");
    }

    /// <summary>
    /// Adds a certificate to the given store; for certificates to be bound it first re-imports them
    /// as PFX so the key is created under the machine key set and persisted.
    /// </summary>
    private static void AddCertToStore(X509Certificate2 cert, StoreName storename, StoreLocation storelocation, bool exportFirstNeededForPFX)
    {
        Log.Debug("adding cert {CertSubject} to store {StoreName}",cert.Subject ,storename );
        
        //exporting and importing using the pfx type of X509Certificate2 makes it possible to bind this cert to the port.
        
        if (exportFirstNeededForPFX)
            cert = new X509Certificate2(cert.Export(X509ContentType.Pfx), (string)null,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable |
                X509KeyStorageFlags.PersistKeySet);
        try
        {
            var store = new X509Store(storename, storelocation);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
        }
        catch (Exception e)
        {
            // The failure is logged and rethrown unchanged, so callers such as the binding methods
            // still see the original exception.
            Log.Error(" addCertToStore: {EMessage}", e.Message);
            throw;
        }
    }

    #endregion

    #region Import root cert

    /// <summary>
    /// Makes the given certificate the active root: its subject becomes the issuer name for issued
    /// certificates and its private key is extracted into rootKey for later signing and CRL export.
    /// </summary>
    public void ImportRootInternal(X509Certificate2 certificate, string certificatePass)
    {
        rootCertificate = certificate;
        rootName = rootCertificate.SubjectName;
        rootKey = certificateUtilities.GetPrivateKey(rootCertificate);
        rootCertificatePass = certificatePass;
        Log.Debug(" root subject name is {RootNameName}", rootName.Name);
    }

    #endregion

    #region Management Server root and MQTT

    /// <summary>
    /// Returns the active root and its stored password, throwing when no root has been generated or
    /// imported.
    /// </summary>
    public (X509Certificate2, string) GetRootCertificate()
    {
        if (rootCertificate == null)
        {
            Log.Error("Root certificate is null");
            throw new Exception("Root certificate is null");
        }

        return (rootCertificate, rootCertificatePass);
    }

    #endregion

    #region Component cert lifecycle

    /// <summary>
    /// Records a certificate for a service, creating the service list on first use. An entry with
    /// the same name, protocol and type is updated in place: only Cert and ClearPassword change,
    /// while ComponentId, connected component and IsExternal keep their first values.
    /// </summary>
    public void AddComponentCertificate(ServiceNamesEnum serviceName, string name, X509Certificate2 cert,
        string clearPassword, Protocol protocol, CertificateType type, ComponentType connectedTo = default,
        string? componentId = null, bool isExternal = false)
    {
        if (!ComponentCertificates.ContainsKey(serviceName))
            ComponentCertificates[serviceName] = new List<ComponentCertificate>();

        var existing = ComponentCertificates[serviceName]
            .FirstOrDefault(x =>
                x.Name == name && x.Protocol == protocol && x.CertificateType == type);

        if (existing != null)
        {
            existing.Cert = cert;
            existing.ClearPassword = clearPassword;
        }
        else
        {
            var item = new ComponentCertificate
            {
                Name = name,
                Cert = cert,
                CertificateType = type,
                ClearPassword = clearPassword,
                ComponentConnectedTo = connectedTo,
                ComponentId = componentId,
                Protocol = protocol,
                IsExternal = isExternal
            };
            ComponentCertificates[serviceName].Add(item);
        }
    }

    /// <summary>
    /// check the MS token cert against the root
    /// </summary>
    public CertificateValidationResult ValidateMsTokenCertificateWithRoot(byte[] certBytes, string password)
    {
        // Uses whatever root is active at call time; with no root set the validation request
        // carries a null root.
        return ValidateMsTokenCertificateWithRoot(certBytes, password, rootCertificate);
    }

    /// <summary>
    /// Check the MS token cert against the root.
    /// The difference from the above method is that this can be called without a CertHelper to validate
    /// </summary>
    public static CertificateValidationResult ValidateMsTokenCertificateWithRoot(byte[] certBytes, string password,
        X509Certificate2 rootCert)
    {
        // The token certificate must hold a private key and is loaded exportable and persisted,
        // and validation runs against the supplied root instead of treating it as a custom root.
        var validationRequest = new CertificateValidationRequest
        {
            Password = password,
            IsCustomRoot = false,
            MustHavePrivateKey = true,
            RootToValidateAgainst = rootCert,
            StorageFlags = X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet,
            CertificateBytes = certBytes
        };
        return ValidateCertificateBytes(validationRequest);
    }

    /// <summary>
    /// Issues a token certificate from the active root with a critical key-usage extension limited
    /// to data encipherment and digital signature and no alternate names, and returns it with a new
    /// 32-character hex password.
    /// </summary>
    public (X509Certificate2 cert, string? certPass) GenerateMsTokenCertificate(string subject, string friendlyName)
    {
        var extensions = new List<X509Extension>
        {
            new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.DigitalSignature, true)
        };
        var certificatePass = Guid.NewGuid().ToString("N");
        var cert = certificateUtilities.GenerateCertificateFromRoot(rootCertificate,
            subject, rootName, DateTimeOffset.UtcNow.AddYears(numYearsValid), new List<string>(), friendlyName, false,
            extensions,
            4096);
        return (cert, certificatePass);
    }

    #endregion

    /// <summary>
    /// Builds the certificate list for a component from active database rows plus trust-store
    /// thumbprints from app config; it returns an empty list when no Ssl root row exists or when
    /// any step throws.
    /// </summary>
    public static async Task<List<CertificateInstallerDto>> GetConnectCertificatesForComponentAsync(string connStr,
        ComponentType component, InstallerEncryptor encryptor)
    {
        try
        {
            List<CertificateInstallerDto> dbCertificates =
                await SQLHelper.GetActiveConnectCertificatesFromDbAsync(connStr, component);

            var connectRootCert = dbCertificates.FirstOrDefault(x =>
                x.Protocol == Protocol.Ssl && x.CertificateType == CertificateType.root);
            var httpsCert = dbCertificates.FirstOrDefault(x =>
                x.Protocol == Protocol.Http && x.CertificateType == CertificateType.server);
            var httpsRootCert = dbCertificates.FirstOrDefault(x =>
                x.Protocol == Protocol.Http && x.CertificateType == CertificateType.root);

            if (connectRootCert is null)
            {
                Log.Error("System root certificate not found in DB");
                return [];
            }

            // Determine certificate source (Database vs TrustStore)
            // Initially assume both certificates are from DB, Will look for HTTP and ROOT certs in TrustStore if the flag is set and mark them as TrustStore sourced later
            if (httpsCert != null)
                httpsCert.CertificateSource =
                    String.Equals(httpsCert.RootThumbprint, connectRootCert.Thumbprint, StringComparison.OrdinalIgnoreCase)
                        ? CertificateSource.Generated
                        : CertificateSource.TrustStore;

            if (httpsRootCert != null)
                httpsRootCert.CertificateSource =
                    String.Equals(httpsRootCert.Thumbprint, connectRootCert.Thumbprint, StringComparison.OrdinalIgnoreCase)
                        ? CertificateSource.Generated
                        : CertificateSource.TrustStore;

            var trustStoreCertificates = await GetTrustStoreConnectCertificatesAsync(connStr, component);
            // The thumbprints are evaluated lazily each time RemoveAll tests a row; with a small
            // list this simply rescans the trust-store entries per database row.
            var trustStoreThumbprints = trustStoreCertificates.Select(x => x.Thumbprint);

            // Remove certs overlapped by TrustStore certificates (TrustStore takes priority)
            dbCertificates.RemoveAll(x => trustStoreThumbprints.Contains(x.Thumbprint, StringComparer.OrdinalIgnoreCase));

            var allCertificates = dbCertificates.Concat(trustStoreCertificates).ToList();

            var serviceName = InstallerHelper.MapComponentTypeToServiceName(component);
            // Key lengths are filled only for the SOTICONNECTMS service; other components return
            // their certificates without this step.
            await PopulateEmptyCertificateKeyLengthAsync(allCertificates, serviceName, connStr, encryptor);

            return allCertificates;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not retrieve existing certificates from DB");
            return [];
        }
    }

    /// <summary>
    ///     Retrieves certificate thumbprints from AppConfigs when the component is configured to use its certificate
    ///     from the TrustStore. Returned certificates are marked with <see cref="CertificateSource.TrustStore" />.
    /// </summary>
    private static async Task<List<CertificateInstallerDto>> GetTrustStoreConnectCertificatesAsync(string connStr,
        ComponentType component)
    {
        // The Management Server uses its own lower-camel keys and has no root thumbprint key;
        // other components read three keys, including the root thumbprint.
        var (useTrustStoreKey, httpThumbprintKey, rootThumbprintKey) =
            component == ComponentType.ManagementServer
                ? ("useHttpCertificateFromTrustStore", "httpCertificateThumbprint", null)
                : ("UseCertificateFromTrustStore", "HttpCertificateThumbprint", "HttpRootCertificateThumbprint");

        var appConfigs = await SQLHelper.GetApplicationConfigsFromDbAsync(
            connStr,
            new[] { useTrustStoreKey, httpThumbprintKey, rootThumbprintKey });

        return ExtractTrustStoreCertificateInfoFromAppConfigs(appConfigs, component, useTrustStoreKey, httpThumbprintKey, rootThumbprintKey);
    }

    private static List<CertificateInstallerDto> ExtractTrustStoreCertificateInfoFromAppConfigs(
        Dictionary<string, string> appConfigs,
        ComponentType component, string useTrustStoreKey, string httpThumbprintKey, string? rootThumbprintKey)
    {
        var certificates = new List<CertificateInstallerDto>();

        // The flag must parse as a boolean and be true; a missing key, text such as "yes", or
        // false yields no trust-store certificates. The installer writes these flags as "True" or
        // "False".
        if (!appConfigs.TryGetValue(useTrustStoreKey, out var flagValue) ||
            !bool.TryParse(flagValue, out var isTrustStore) || !isTrustStore)
        {
            return certificates;
        }

        // A thumbprint key that exists is used even when empty, but the installer clears
        // thumbprints only while also setting the flag to false, which returns before this point.
        if (appConfigs.TryGetValue(httpThumbprintKey, out var httpThumbprint))
        {
            certificates.Add(new CertificateInstallerDto
            {
                CertificateType = CertificateType.server,
                Thumbprint = httpThumbprint,
                Component = component,
                Protocol = Protocol.Http,
                CertificateSource = CertificateSource.TrustStore
            });
        }

        if (rootThumbprintKey is not null &&
            appConfigs.TryGetValue(rootThumbprintKey, out var rootThumbprint))
        {
            certificates.Add(new CertificateInstallerDto
            {
                CertificateType = CertificateType.root,
                Thumbprint = rootThumbprint,
                Component = component,
                Protocol = Protocol.Http,
                CertificateSource = CertificateSource.TrustStore
            });
        }

        return certificates;
    }


    /// <summary>
    /// For SOTICONNECTMS only, loads each certificate lacking a key length, measures it, sets
    /// length and algorithm on the DTO, and writes them to the database when the key-length column
    /// exists.
    /// </summary>
    private static async Task PopulateEmptyCertificateKeyLengthAsync(IEnumerable<CertificateInstallerDto> certificates,
        ServiceNamesEnum serviceName, string connectionString, InstallerEncryptor encryptor)
    {
        if (serviceName != ServiceNamesEnum.SOTICONNECTMS)
            return;
        
        // The filter is materialized once so the loop works on a fixed list; with no missing
        // lengths no database query is made.
        var withoutKeyLength = certificates.Where(c => !c.KeyLengthBits.HasValue).ToList();
        
        if (withoutKeyLength.Count == 0)
            return;
        
        var columnExistsInDb = await SQLHelper.KeyLengthColumnExistsAsync(connectionString);
        
        foreach (var dto in withoutKeyLength)
        {
            var isRoot = dto.CertificateType == CertificateType.root;
            var isFromTrustStore = dto.CertificateSource == CertificateSource.TrustStore;
            X509Certificate2? cert;

            if (isFromTrustStore)
            {
                // Trust-store entries are looked up locally by thumbprint, with isRoot choosing
                // the store to search.
                cert = CertificateUtilities.GetCertificateFromLocalTrustStoreStatic(dto.Thumbprint, isRoot);
            }
            else
            {
                (cert, _) = await GetExistingCertificateFileFromDbAsync(
                    serviceName, connectionString, isRoot, encryptor);
            }
            
            var keyLength = CertificateValidator.GetKeyLength(cert, out var algorithm);
            dto.KeyLengthBits = keyLength;
            dto.KeyAlgorithm = algorithm;
            if (columnExistsInDb)
                await SQLHelper.UpdateCertificateKeyLengthBitsAsync(connectionString, dto.Id, keyLength, algorithm);
        }
    }

    /// <summary>
    /// Defaults to the enum name as common name with no alternate names; services with a host
    /// setting use that host as both the common name and the single alternate name.
    /// </summary>
    public static (string subjectCN, List<string> alternateNames) BuildCertSubjectNames(ServiceNamesEnum serviceEnum,
        Dictionary<string, string> configDict, string clusterHostName = null)
    {
        var subjectCN = serviceEnum.ToString();
        var alternateNames = new List<string>();
        switch (serviceEnum)
        {
            case ServiceNamesEnum.SOTICONNECTFSS:
                // The dictionary indexer throws KeyNotFoundException when "HostName" is missing,
                // so the config must contain it for this service.
                subjectCN = configDict["HostName"];
                alternateNames.Add(subjectCN);
                break;
            case ServiceNamesEnum.SOTICONNECTMS:
                subjectCN = clusterHostName;
                alternateNames.Add(subjectCN);
                break;
            case ServiceNamesEnum.SOTICONNECTPAREST:
                // Only the host part of an absolute URL is kept, without scheme, port or path; an
                // unparsable value leaves the enum name and no alternate names.
                if (Uri.TryCreate(configDict["whr_url"], UriKind.Absolute, out var whrUri))
                {
                    subjectCN = whrUri.Host;
                    alternateNames.Add(subjectCN);
                }

                break;
            case ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL:
            case ServiceNamesEnum.SOTICONNECTSIMMQTT:
                // ServerAddress must carry a scheme: a bare "broker" gives "broker:1883", which
                // parses with "broker" as scheme and an empty host, so the empty-host check keeps
                // the defaults.
                if (Uri.TryCreate(configDict["ServerAddress"] + ":" + configDict["Port"], UriKind.Absolute,
                        out var serverUri) && !string.IsNullOrEmpty(serverUri.Host))
                {
                    subjectCN = serverUri.Host;
                    alternateNames.Add(subjectCN);
                }

                break;
        }

        return (subjectCN, alternateNames);
    }

    /// <summary>
    /// Loads the active certificate for a service from the database: SOTICONNECTMS reads Management
    /// Server rows with its own data protector, any other service reads File Store rows with the FS
    /// protector.
    /// </summary>
    public static async Task<(X509Certificate2?, string?)> GetExistingCertificateFileFromDbAsync(
        ServiceNamesEnum serviceName, string connectionString, bool isRoot, InstallerEncryptor encryptor)
    {
        Log.Debug("Getting Existing Certificate from DB. Service Name = {ServiceNamesEnum}, isRoot = {IsRoot}",
            serviceName, isRoot);
        var component = serviceName == ServiceNamesEnum.SOTICONNECTMS
            ? ComponentType.ManagementServer
            : ComponentType.FileStoreService;
        var certificateType = isRoot ? CertificateType.root : CertificateType.server;
        // Only the Management Server root is stored under the Ssl protocol; its server certificate
        // and every FS certificate use Http.
        var protocol = serviceName == ServiceNamesEnum.SOTICONNECTMS && isRoot
            ? Protocol.Ssl
            : Protocol.Http;

        var dataProtector = serviceName == ServiceNamesEnum.SOTICONNECTMS
            ? encryptor.DatabaseDataProtector
            : encryptor.DatabaseFsDataProtector;
        var (certificateBytes, pass) = await SQLHelper.FetchActiveCertificateContentAsync(connectionString,
            serviceName == ServiceNamesEnum.SOTICONNECTMS, component, certificateType, protocol, dataProtector);

        // The key is loaded exportable and persisted so the certificate can be exported again and
        // bound; the stored password is returned beside it.
        return (new X509Certificate2(certificateBytes, pass,
            X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet), pass);
    }

    /// <summary>
    /// First obtains the HTTP certificate according to certConf.Mode, then, for SOTICONNECTMS,
    /// records trust-store flags and thumbprints in configDict and records the certificate and
    /// password for later use.
    /// </summary>
    public void GenerateCertsFromImportAndBindInfo(InstallerConfigs installerConfigs,
        InstallerEncryptor installerEncryptor, ServiceNamesEnum serviceEnum, string subjectCN,
        List<string>? alternateNames, CertificateImportAndBindInfo certConf, Dictionary<string, string> configDict)
    {
        var serviceName = serviceEnum.ToString();
        X509Certificate2? httpCertificate = null;
        // The password stays null for modes that issue or reuse a certificate without a file
        // password, and is filled later where a record needs one.
        string pass = null;
        var mode = certConf.Mode;
        switch (mode)
        {
            case ServerCertificateMode.Skip:
                Log.Debug("{ValueServiceName} :{CertConfPort} skipping bind of certificate", serviceName,
                    certConf.Port);
                break;
            case ServerCertificateMode.UseRootCert:
                if (certConf.SkipBinding)
                {
                    Log.Debug("{ValueServiceName} generating certificate", serviceName);
                    httpCertificate = GenerateComponentCert(serviceName, subjectCN, alternateNames);
                }
                else
                {
                    Log.Debug("{ValueServiceName} :{CertConfPort} generating certificate to bind", serviceName,
                        certConf.Port);
                    httpCertificate = GenerateComponentCertAndBind(serviceName, subjectCN, alternateNames,
                        certConf.Port, certConf.AppId);
                }

                break;
            case ServerCertificateMode.UseCustomRootCert:
                Log.Debug("{ValueServiceName} :{CertConfPort} generating certificate from custom root to bind",
                    serviceName, certConf.Port);
                // The custom root comes from the configured file, and its private key signs the
                // new HTTP certificate; the instance root is left untouched.
                var customRootCert = ImportCertFromFile(certConf);
                httpCertificate = GenerateComponentCertFromCustomRoot(customRootCert, serviceName, subjectCN,
                    alternateNames);

                if (!certConf.SkipBinding)
                    ImportCertToStoreAndBind(httpCertificate, certConf.Port, certConf.AppId);
                break;
            case ServerCertificateMode.UsePreInstalled:
                if (certConf.SkipBinding)
                {
                    Log.Debug("{ValueServiceName} check pre-installed certificate {CertConfCertHash}", serviceName,
                        certConf.CertHash);

                    // With a custom root the thumbprint is looked up in the Trusted Root store,
                    // otherwise in Personal; a miss throws because no certificate would be
                    // available to record.
                    var storeName = certConf.IsCustomRoot ? StoreName.Root : StoreName.My;

                    CheckStoreForValidCertByHash(certConf.CertHash, storeName, out httpCertificate);

                    if(httpCertificate == null)
                    {
                        throw new Exception("Failed to find certificate in the store by the thumbprint: " +
                                            certConf.CertHash);
                    }
                }
                else
                {
                    Log.Debug(
                        "{ValueServiceName} :{CertConfPort} check pre-installed certificate {CertConfCertHash} and bind to port {Port}",
                        serviceName, certConf.Port, certConf.CertHash, certConf.Port);
                    // In bind mode the certificate is bound by thumbprint only and never loaded,
                    // so httpCertificate stays null after this branch.
                    AddSSLConfig(certConf.Port, certConf.CertHash, certConf.AppId);
                }

                break;
            case ServerCertificateMode.LoadFromFile:
                Log.Debug("{ValueServiceName} :{CertConfPort} installing and binding certificate from file {CertConfFilePath}",
                    serviceName, certConf.Port, certConf.FilePath);
                pass = certConf.Password;
                if (certConf.SkipBinding)
                    httpCertificate = ImportCertFromFile(certConf, pass);
                else
                    httpCertificate = ImportCertFromFileToStoreAndBind(certConf, pass);

                break;
            case ServerCertificateMode.LoadFromFileUseExistingInDb:
                Log.Debug("{ValueServiceName} installing certificate from file, but file is already present in DB",
                    serviceName);
                // reuse existing cert or root from DB
                // Database name cannot come from currently configured connection string, as existing database can have different name.
                // That means, we must take database name from current installer configuration
                var dbName = ConnectDbs.ServicePrimaryDbMap[serviceEnum];
                var (connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, dbName);

                // calling .Wait() can cause a deadlock. (but not when awaited in the Main method, as the Main method has been changed to async)
                // using .ConfigureAwait(false) to prevent deadlock
                var getExistingCertFromDbTask = Task.Run(() =>
                        GetExistingCertificateFileFromDbAsync(serviceEnum, connectionString, certConf.IsCustomRoot,
                            installerEncryptor))
                    .ConfigureAwait(false);
                // Blocking on a Task.Run result runs the query on a pool thread without a captured
                // synchronization context, which is what avoids the deadlock named above.
                var (cert, certPass) = getExistingCertFromDbTask.GetAwaiter().GetResult();
                httpCertificate = cert;
                pass = certPass;
                break;
            case ServerCertificateMode.UsePreLoaded:
                if (certConf.SkipBinding)
                {
                    Log.Debug("{ValueServiceName} installing preloaded certificate", serviceName);
                    if (certConf.PreLoadedCertificate == null)
                        throw new Exception("Certificate is absent");
                    httpCertificate = certConf.PreLoadedCertificate;
                }
                else
                {
                    Log.Debug("{ValueServiceName} :{CertConfPort} installing and binding preloaded certificate",
                        serviceName, certConf.Port);
                    pass = certConf.Password;
                    // Binding validates the preloaded certificate, so a null PreLoadedCertificate
                    // fails there with the rethrown message instead of the "Certificate is absent"
                    // check used when binding is skipped.
                    httpCertificate = ImportCertToStoreAndBind(certConf.PreLoadedCertificate, certConf.Port,
                        certConf.AppId);
                }
                break;
            case ServerCertificateMode.RequestFromActiveMs:
                // This mode always throws; requesting the certificate from an active Management
                // Service is not handled here.
                throw new Exception("Failed to request HTTP certificate from active Management Service");
            case ServerCertificateMode.Root:
                (httpCertificate, pass) = GetRootCertificate();
                break;
        }

        // Case guards are tested in order, so the first SOTICONNECTMS arm takes the call when a
        // certificate was obtained and the second only when httpCertificate is null.
        switch (serviceEnum)
        {
            case ServiceNamesEnum.SOTICONNECTMS when httpCertificate != null: // Management Service
                if (certConf.Mode == ServerCertificateMode.UsePreInstalled)
                {
                    // Pre-installed certificates are recorded as config only, and the database
                    // reader later turns these keys back into a TrustStore entry.
                    configDict["useHttpCertificateFromTrustStore"] = true.ToString();
                    configDict["httpCertificateThumbprint"] = certConf.CertHash;
                }
                else
                {
                    // mark as not used and clear the thumbprint
                    configDict["useHttpCertificateFromTrustStore"] = false.ToString();
                    configDict["httpCertificateThumbprint"] = string.Empty;
                    // Modes that leave pass null get a fresh GUID in "D" format (36 characters
                    // with hyphens) so the stored PFX always has a password.
                    pass = pass ?? Guid.NewGuid().ToString();

                    AddComponentCertificate(serviceEnum, "http-cert.pfx", httpCertificate,
                        pass, Protocol.Http, CertificateType.server, default, null,
                        mode is ServerCertificateMode.LoadFromFile
                            or ServerCertificateMode.LoadFromFileUseExistingInDb);
                }

                break;
            case ServiceNamesEnum.SOTICONNECTMS: // License Service
            {
                if (certConf.IsCustomRoot)
                {
                    if (certConf.Mode == ServerCertificateMode.UsePreInstalled)
                    {
                        configDict["UseCertificateFromTrustStore"] = true.ToString();
                        configDict["HttpRootCertificateThumbprint"] = certConf.CertHash;
                    }
                    else
                    {
                        // mark as not used and clear the thumbprint
                        configDict["UseCertificateFromTrustStore"] = false.ToString();
                        configDict["HttpRootCertificateThumbprint"] = string.Empty;
                        // Unlike the server branch, no fallback password is set here, so the
                        // recorded root password can remain null.
                        AddComponentCertificate(serviceEnum, "http-root-cert.pfx", httpCertificate,
                            pass, Protocol.Http, CertificateType.root);
                    }
                }
                else
                {
                    if (certConf.Mode == ServerCertificateMode.UsePreInstalled)
                    {
                        configDict["UseCertificateFromTrustStore"] = true.ToString();
                        configDict["HttpCertificateThumbprint"] = certConf.CertHash;
                    }
                    else
                    {
                        // mark as not used and clear the thumbprint
                        configDict["UseCertificateFromTrustStore"] = false.ToString();
                        configDict["HttpCertificateThumbprint"] = string.Empty;
                        pass = pass ?? Guid.NewGuid().ToString();

                        AddComponentCertificate(serviceEnum, "http-cert.pfx", httpCertificate,
                            pass, Protocol.Http, CertificateType.server);
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// Issues three certificates from the active root for the same FQDN, recorded under
    /// SOTICONNECTMS with the given component id and one shared password: an Ssl server
    /// certificate, and a MsCluster server and client pair.
    /// </summary>
    public void GenerateComponentCertsForMs(string instanceFqdn, string componentId, string componentPasswordClear)
    {
        var componentName = "SOTICONNECTMS";
        var alternateNames = new List<string> { instanceFqdn };

        var componentCert =
            GenerateComponentCert(componentName, instanceFqdn, alternateNames);
        AddComponentCertificate(ServiceNamesEnum.SOTICONNECTMS, "cert.pfx", componentCert, componentPasswordClear,
            Protocol.Ssl, CertificateType.server, default, componentId);

        var clusterSrvComponentName = componentName + "CLUSTERSERVER";
        var clusterServerCert = GenerateComponentCert(clusterSrvComponentName,
            instanceFqdn, alternateNames);

        AddComponentCertificate(ServiceNamesEnum.SOTICONNECTMS, "cluster-servercert.pfx", clusterServerCert,
            componentPasswordClear,
            Protocol.MsCluster, CertificateType.server, default, componentId);

        var clusterClientComponentName = componentName + "CLUSTERCLIENT";
        // GenerateComponentCert is called with its default isClientCert here, so this certificate
        // differs from the cluster server one in friendly name and in how it is recorded, not in
        // how it is issued.
        var clusterClientCert = GenerateComponentCert(clusterClientComponentName,
            instanceFqdn, alternateNames);

        AddComponentCertificate(ServiceNamesEnum.SOTICONNECTMS, "cluster-clientcert.pfx",
            clusterClientCert, componentPasswordClear,
            Protocol.MsCluster, CertificateType.client, ComponentType.ManagementServer, componentId);
    }

    public void GenerateComponentCertsForLs(string subjectCN, List<string> alternateNames,
        string componentPasswordClear, ProductVersion? version, string certFileName)
    {
        var componentName = "SOTICONNECTLS";

        var licenseServerCert = GenerateComponentCert(componentName, subjectCN, alternateNames);

        // Versions before 2024.1.0 get the certificate as an exported file; a null or newer
        // version records it instead.
        if (version is not null && version < new ProductVersion("2024.1.0"))
        {
            ExportComponentCert(licenseServerCert, certFileName, componentPasswordClear);
        }
        else
        {
            // The record uses the same service, name, protocol and type as the HTTP certificate
            // recorded in GenerateCertsFromImportAndBindInfo, so whichever is added later replaces
            // the other's certificate and password.
            AddComponentCertificate(ServiceNamesEnum.SOTICONNECTMS, "http-cert.pfx", licenseServerCert,
                componentPasswordClear, Protocol.Http, CertificateType.server);
        }
    }

    public void GenerateWhrCertForRestPa(string subjectCN, List<string> alternateNames,
        string componentPasswordClear, string whrServerCertPath)
    {
        var componentName = "SOTICONNECTWHR";

        // The certificate is both exported to the given PFX path and recorded, so the file and the
        // recorded entry share the same certificate and password.
        var whrServerCert = GenerateComponentCert(componentName, subjectCN, alternateNames);
        ExportComponentCert(whrServerCert, whrServerCertPath,
                            componentPasswordClear);

        AddComponentCertificate(ServiceNamesEnum.SOTICONNECTMS, "whrCert.pfx", whrServerCert,
                                componentPasswordClear, Protocol.Http, CertificateType.server);
    }

    public void GenerateAndExportComponentCertsForPa(string serviceName, string subjectCN,
        List<string> alternateNames, string componentPasswordClear, string certFileName, X509Certificate2? tempCertPfx = null)
    {
        // A supplied certificate is exported as is; otherwise a new one is issued from the active
        // root.
        var cert = tempCertPfx ?? GenerateComponentCert(serviceName, subjectCN, alternateNames);

        ExportComponentCert(cert, certFileName, componentPasswordClear);
    }

    /// <summary>
    /// Copies optional MQTT root and client certificates from their source files to export paths
    /// and points the broker config at the copies; an empty source path leaves that key untouched.
    /// </summary>
    public void ExportMqttCertificates(Dictionary<string, string> configDict,
        string mqttRootCert, string mqttRootPass, string exportedMqttRootPath,
        string mqttClientCert, string mqttClientPass, string exportedMqttClientPath)
    {
        if (!string.IsNullOrEmpty(mqttRootCert))
        {
            Log.Debug("Exporting MQTT root cert to {Path}", exportedMqttRootPath);
            var mqttRoot = string.IsNullOrEmpty(mqttRootPass)
                ? new X509Certificate2(mqttRootCert)
                : new X509Certificate2(mqttRootCert, mqttRootPass);
            // The root copy is written as PEM without its private key even when a password was
            // needed to open the source.
            PemHelper.ExportCert(mqttRoot, exportedMqttRootPath, mqttRootPass, false);
            configDict["mqttServer.mqttCaCert"] = exportedMqttRootPath;
        }

        if (!string.IsNullOrEmpty(mqttClientCert))
        {
            Log.Debug("Exporting MQTT client cert to {Path}", exportedMqttClientPath);
            var clientCert = string.IsNullOrEmpty(mqttClientPass)
                ? new X509Certificate2(mqttClientCert)
                : new X509Certificate2(
                    mqttClientCert, mqttClientPass, X509KeyStorageFlags.Exportable);
            var outputBytes = clientCert.Export(X509ContentType.Pfx, mqttClientPass);
            clientCert.Dispose();
            File.WriteAllBytes(exportedMqttClientPath, outputBytes);
            configDict["mqttServer.mqttCert"] = exportedMqttClientPath;
        }
    }

    #endregion

    /// <summary>
    /// Entry recorded by AddComponentCertificate: which certificate, under which name, protocol and
    /// type, for which connected component and id, with its password in plain text and whether it
    /// came from outside.
    /// </summary>
    public class ComponentCertificate
    {
        public string Name { get; set; }
        public CertificateType CertificateType { get; set; }
        public Protocol Protocol { get; set; }
        public ComponentType ComponentConnectedTo { get; set; }
        public X509Certificate2 Cert { get; set; }
        public string ClearPassword { get; set; }
        public string? ComponentId { get; set; }
        public bool IsExternal { get; set; }
    }
}
