/*
 * Creates, imports, validates, exports and installs X.509 certificates for an installer, and binds
 * them to HTTPS ports by running netsh. A root certificate is kept in instance state by
 * GenerateRoot or the ImportRoot methods. The component and token certificate generators,
 * ExportRoot and AddRootCertToRootStore sign with or read that root, so one of those methods must
 * run first. GenerateCertsFromImportAndBindInfo gets a certificate for each service according to
 * its ServerCertificateMode, records it in ComponentCertificates and writes trust-store settings
 * into the caller's config dictionary. Static helpers validate files, bytes or store entries and
 * merge database certificate rows with trust-store settings.
 */
using Serilog;
using Serilog.Events;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.AWS.SQS;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Certificate.Extensions;
using Dratavo.IoT.Common.Certificate.Validation;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.ManagementServer;
using Dratavo.IoT.Common.ManagementServer.Model;
using Dratavo.IoT.Common.ManagementServer.V1.Contract.V1.Response.Connection;
using Dratavo.IoT.Common.Validation;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Ui;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Dratavo.IoT.Installer.Common
{
    public partial class CertificateHelper
    {
        /// <summary>
        /// Friendly name passed to GenerateRoot. GenerateComponentCertAndBind appends " - " and the
        /// service name to it, so a bound certificate for "X" gets the friendly name
        /// "&lt;friendly&gt; - X".
        /// </summary>
        private string certFriendlyName;
        private string certRootName;
        /// <summary>
        /// Years of validity for component, MS token and encryption certificates. Each generator
        /// adds it to the current UTC time when it is called.
        /// </summary>
        private int numYearsValid;
        /// <summary>
        /// Years of validity for the generated root and for the FS API token certificate.
        /// </summary>
        private int numYearsRootValid;
        /// <summary>
        /// Only DefineFileStoreKekInfo writes this flag and its three companion fields, and only
        /// GetCurrentFileStoreKekInfo reads them back. Before the first Define call they read as
        /// false and null.
        /// </summary>
        private bool mustUpdateFsEncryptionCertificateInDb;
        private X509Certificate2 fsEncryptionCertificateToUpdate;
        private string fsEncryptionCertificatePassToUpdate;
        private string fsKekSecured;
        /// <summary>
        /// The active root. GenerateRoot and ImportRootInternal both replace rootName, rootKey and
        /// rootCertificatePass together with it, so the four fields always describe the same
        /// certificate.
        /// </summary>
        private X509Certificate2 rootCertificate = null;
        private string rootCertificatePass;
        private X500DistinguishedName rootName = null;
        private RSAParameters rootKey;
        /// <summary>
        /// Created once in the constructor. Instance methods that generate certificates, keys or
        /// passwords go through it, while the static helpers call CertificateUtilities statics
        /// directly.
        /// </summary>
        private readonly ICertificateUtilities certificateUtilities;
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(CertificateHelper));
        private static readonly RNGCryptoServiceProvider Rand = new RNGCryptoServiceProvider();
        private static readonly List<X509ChainStatusFlags> AllowedChainStatus = new() { X509ChainStatusFlags.NoError, X509ChainStatusFlags.UntrustedRoot };
        private static string FsApiTokenCertName = "DRATAVO Connect FS API token encryption";
        private static string FsApiTokenCertFriendlyName = "DRATAVO Connect FS API token encryption";

        /// <summary>
        /// Certificates gathered per service during an install. AddComponentCertificate fills it
        /// and keeps at most one entry per name, protocol and certificate type in each service's
        /// list.
        /// </summary>
        public readonly Dictionary<ServiceNamesEnum, List<ComponentCertificate>> ComponentCertificates;

        /// <summary>
        /// One certificate to hand to a component, together with the unencrypted password needed to
        /// open or export it. Name holds a file name such as "http-cert.pfx" in the calls below.
        /// </summary>
        public class ComponentCertificate
        {
            public string Name { get; set; }
            public CertificateType CertificateType { get; set; }
            public Protocol Protocol { get; set; }
            public ComponentType ComponentConnectedTo { get; set; } = ComponentType.Unknown;
            public X509Certificate2 Cert { get; set; }
            public string ClearPassword { get; set; }
            public string ComponentId { get; set; }
            public bool IsExternal { get; set; }
        }

        /// <summary>
        /// Only stores the names and validity periods. No root exists until GenerateRoot or an
        /// ImportRoot method runs, and ComponentCertificates starts empty.
        /// </summary>
        public CertificateHelper(string friendlyName, string rootName, int numYearsValid, int numYearsRootValid)
        {
            this.certFriendlyName = friendlyName;
            certRootName = rootName;
            this.numYearsValid = numYearsValid;
            this.numYearsRootValid = numYearsRootValid;
            certificateUtilities = new CertificateUtilities(new CertificateEncryptionUtilities());
            ComponentCertificates = new Dictionary<ServiceNamesEnum, List<ComponentCertificate>>();
        }

        /// <summary>
        /// Caches the file store encryption certificate, its password and the secured
        /// key-encryption key, so a later step can read them back through
        /// GetCurrentFileStoreKekInfo.
        /// </summary>
        public void DefineFileStoreKekInfo(X509Certificate2 certificate, string certificatePass, string kekSecured, bool mustBeUpdatedInDb)
        {
            fsEncryptionCertificateToUpdate = certificate;
            fsEncryptionCertificatePassToUpdate = certificatePass;
            fsKekSecured = kekSecured;
            mustUpdateFsEncryptionCertificateInDb = mustBeUpdatedInDb;
        }

        /// <summary>
        /// Returns exactly what DefineFileStoreKekInfo last stored, in the order certificate,
        /// password, secured key. The out flag tells the caller whether the entry still has to be
        /// written to the database.
        /// </summary>
        public (X509Certificate2, string, string) GetCurrentFileStoreKekInfo(out bool mustBeReSavedToDb)
        {
            mustBeReSavedToDb = mustUpdateFsEncryptionCertificateInDb;
            return (fsEncryptionCertificateToUpdate, fsEncryptionCertificatePassToUpdate, fsKekSecured);
        }

        public static void DeleteSSLConfig(string port)
        {
            EnsureSafeNetshArgument(port);
            _ = ShellExecute.ProcessAndReport("netsh.exe", $"http delete sslcert ipport=0.0.0.0:{port}", null, 2);
        }

        /// <summary>
        /// A null or empty thumbprint throws before any netsh call. The thumbprint and app id are
        /// filtered here, and the port is filtered inside DeleteSSLConfig.
        /// </summary>
        public static void AddSSLConfig(string port, string thumbprint, string appId)
        {
            if (string.IsNullOrEmpty(thumbprint))
            {
                Log.Error("Thumbprint should not be blank.");
                throw new Exception("Thumbprint should not be blank.");
            }

            EnsureSafeNetshArgument(thumbprint);
            EnsureSafeNetshArgument(appId);

            //create SSL cert binding
            DeleteSSLConfig(port);
            // Runs after DeleteSSLConfig, so an existing binding on the same port is replaced
            // instead of being left in place beside the new one.
            _ = ShellExecute.ProcessAndReport("netsh.exe", $"http add sslcert ipport=0.0.0.0:{port} certhash={thumbprint} appid={appId}", default, default);
        }

        /// <summary>
        /// Accepts only letters, digits, braces and hyphens. A hex thumbprint, a numeric port and a
        /// braced GUID all pass, while a space, quote or semicolon throws. Null and empty strings
        /// pass, because All is true for an empty sequence.
        /// </summary>
        private static void EnsureSafeNetshArgument(string value)
        {
            if (value != null && !value.All(ch => char.IsLetterOrDigit(ch) || ch == '{' || ch == '}' || ch == '-'))
            {
                throw new ArgumentException("Invalid netsh argument.");
            }
        }

        /// <summary>
        /// LoadFromFileUseExistingInDb succeeds at once without touching any file, because that
        /// certificate is later read from the database. Any mode other than LoadFromFile fails.
        /// After that the path must be non-empty and exist before the file is opened.
        /// </summary>
        public static CertificateValidationResult ValidateCertificateFile(CertificateValidationRequest validationRequest)
        {
            if (validationRequest.Mode == ServerCertificateMode.LoadFromFileUseExistingInDb)
            {
                return CertificateValidationResult.Success();
            }

            if (validationRequest.Mode != ServerCertificateMode.LoadFromFile)
            {
                return CertificateValidationResult.Failure(CertificateValidationError.NotSupportedCertificateMode);
            }

            if (string.IsNullOrEmpty(validationRequest.FilePath))
            {
                return CertificateValidationResult.Failure(CertificateValidationError.EmptyCertFilePath);
            }

            if (!File.Exists(validationRequest.FilePath))
            {
                return CertificateValidationResult.Failure(CertificateValidationError.CertFileNotFound);
            }

            // CreateCertificateObject wraps the constructor. When it cannot build the certificate,
            // its result carries the error and no certificate, and that result is returned
            // unchanged.
            var result = CertificateValidator.CreateCertificateObject(() => new X509Certificate2(
                        validationRequest.FilePath, validationRequest.Password, validationRequest.StorageFlags));

            if (result.X509Certificate2 == null)
            {
                return result;
            }

            return CertificateValidator.ValidateX509CertificateObject(result.X509Certificate2, validationRequest);
        }

        /// <summary>
        /// Same as ValidateCertificateFile but reads CertificateBytes, with no mode, path or
        /// existence checks. The password and storage flags still come from the request.
        /// </summary>
        public static CertificateValidationResult ValidateCertificateBytes(CertificateValidationRequest validationRequest)
        {
            var result = CertificateValidator.CreateCertificateObject(() => new X509Certificate2(
                        validationRequest.CertificateBytes, validationRequest.Password, validationRequest.StorageFlags));

            if (result.X509Certificate2 == null)
            {
                return result;
            }

            return CertificateValidator.ValidateX509CertificateObject(result.X509Certificate2, validationRequest);
        }

        /// <summary>
        /// Looks the thumbprint up only in the given LocalMachine store. When it is absent or the
        /// lookup throws, the result is CertificateNotFoundInStore, and otherwise the stored
        /// certificate is validated against the request.
        /// </summary>
        public static CertificateValidationResult ValidateCertificateFromStore(
            CertificateValidationRequest validationRequest, StoreName storeName)
        {
            if (CheckStoreForValidCertByHash(validationRequest.CertHash, storeName, out var cert) == null)
            {
                return CertificateValidationResult.Failure(CertificateValidationError.CertificateNotFoundInStore);
            }

            return CertificateValidator.ValidateX509CertificateObject(cert, validationRequest);
        }

        /// <summary>
        /// Checks only that the target path is well formed and that a non-blank password was given.
        /// No certificate is read, so an existing file or a weak password is not caught here.
        /// </summary>
        public static CertificateValidationResult ValidateCertificateExport(CertificateValidationRequest validationRequest)
        {
            if (!HostAccess.FileSystem.IsFilePathValid(validationRequest.FilePath))
            {
                return CertificateValidationResult.Failure(CertificateValidationError.InvalidCertFilePath);
            }

            if (string.IsNullOrWhiteSpace(validationRequest.Password))
            {
                return CertificateValidationResult.Failure(CertificateValidationError.EmptyCertPassword);
            }

            return CertificateValidationResult.Success();
        }

        /// <summary>
        /// Reads the active Management Server certificate of type Server for the DratavoMobileToken
        /// protocol. A null or empty blob gives a null certificate, but the password read with it
        /// is still returned.
        /// </summary>
        public (X509Certificate2, string) FetchFsTokenCertificateFromMsDb(string connectionString, BaseDataProtector dbDataProtector)
        {
            var (rawCert, password) = SQLHelperSync.FetchActiveCertificateContent(connectionString, false, ComponentType.ManagementServer, CertificateType.Server, Protocol.DratavoMobileToken, dbDataProtector);
            X509Certificate2 certificate = null;
            if (rawCert?.Length > 0)
            {
                certificate = new X509Certificate2(rawCert, password);
            }

            return (certificate, password);
        }

        /// <summary>
        /// The FS database query takes the certificate type and protocol as their enum names, for
        /// example "Server" and "DratavoMobileToken", instead of enum values.
        /// </summary>
        public (X509Certificate2, string) FetchFsTokenCertificateFromFsDb(string connectionString, BaseDataProtector dbDataProtector, CertificateType certificateType)
        {
            var (rawCert, password) = SQLHelperSync.FetchActiveFsCertificateContent(
                connectionString,
                Enum.GetName(typeof(CertificateType), certificateType),
                Enum.GetName(typeof(Protocol), Protocol.DratavoMobileToken),
                dbDataProtector
            );

            X509Certificate2 certificate = null;
            if (rawCert?.Length > 0)
            {
                certificate = new X509Certificate2(rawCert, password);
            }

            return (certificate, password);
        }

        /// <summary>
        /// Builds a new self-signed CA certificate with a fixed subject and the root validity
        /// period. The password is a GUID in "N" format, which is 32 hex characters with no
        /// hyphens. Only the certificate is kept from the returned pair.
        /// </summary>
        public (X509Certificate2, string) GenerateFsTokenCertificate(string connectionString)
        {
            var subjectName = new X500DistinguishedName($"CN={FsApiTokenCertName}, O=DRATAVO RIL, L=Exampleville, S=ON, C=CA");
            var password = Guid.NewGuid().ToString("N");

            var certificate = certificateUtilities.GenerateCACertificate(subjectName, FsApiTokenCertFriendlyName, numYearsRootValid, password, true).Item1;

            return (certificate, password);
        }

        /// <summary>
        /// Returns the sanitized thumbprint and sets the out certificate when the store holds a
        /// match. A miss or any exception is logged rather than thrown and gives null for both, so
        /// callers test either value.
        /// </summary>
        public static string CheckStoreForValidCertByHash(string searchHash, StoreName storeName, out X509Certificate2 certificate)
        {
            searchHash = CertificateUtilities.SanitizeThumbprint(searchHash);

            try
            {
                certificate = CertificateUtilities.GetCertificateFromTrustStore(searchHash, storeName);
                if (certificate != null)
                {
                    Log.Debug("{Certificate}", certificate);
                    return searchHash;
                }

                Log.Debug("Failed to find a valid certificate by the thumbprint, store name = {StoreName}, thumbprint = {SearchHash}",
                    storeName, searchHash);
            }
            catch (Exception ex)
            {
                Log.Error(ex,
                    "Failed to validate certificate by the thumbprint, store name = {StoreName}, thumbprint = {SearchHash}",
                    storeName, searchHash);
            }

            certificate = null;
            return null;
        }

        /// <summary>
        /// Convenience overload that keeps no thumbprints.
        /// </summary>
        public void DeleteCertsFromStore(string[] servicesToRemove, bool deleteConnectRoot)
        {
            DeleteCertsFromStore(servicesToRemove, deleteConnectRoot, Array.Empty<string>());
        }

        /// <summary>
        /// Visits the LocalMachine personal, trusted root and intermediate CA stores in turn and
        /// hands each one to CleanStore with the same service list, root flag and thumbprints to
        /// keep.
        /// </summary>
        public void DeleteCertsFromStore(string[] servicesToRemove, bool deleteConnectRoot, string[] thumbprintsToKeep)
        {
            StoreName[] storeNames = { StoreName.My, StoreName.Root, StoreName.CertificateAuthority };

            foreach (var storeName in storeNames)
            {
                var store = new X509Store(storeName, StoreLocation.LocalMachine);
                CleanStore(store, servicesToRemove, deleteConnectRoot, thumbprintsToKeep);
            }
        }

        /// <summary>
        /// Root imports use Exportable and PersistKeySet so the private key can be used to sign
        /// component certificates later. They also require the root-specific minimum remaining
        /// lifetime. On success the certificate becomes the active root.
        /// </summary>
        public void ImportRootFromFile(string certpath, string certpass)
        {
            var validationRequest = new CertificateValidationRequest()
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
                ImportRootInternal(validationResult.X509Certificate2, validationRequest.Password);
                return;
            }

            // Only these four errors get a specific message. Any other validation error, such as a
            // short remaining lifetime, falls back to "Certificate import failed".
            var errorDict = new Dictionary<CertificateValidationError, string>
            {
                { CertificateValidationError.EmptyCertFilePath, "Certificate import file cannot be blank" },
                { CertificateValidationError.CertFileNotFound, "Certificate import file not found :: " + certpath + "." },
                { CertificateValidationError.MissingPrivateKey, "The certificate does not have a private key and cannot be used to generate more certificates." },
                { CertificateValidationError.CertificateVerificationFailed, "The certificate verification failed. Please see log file for more detail." },
            };

            throw new Exception(errorDict.ContainsKey(validationResult.Error)
                ? errorDict[validationResult.Error]
                : "Certificate import failed");
        }

        /// <summary>
        /// Validates an already loaded certificate with the same root rules, and additionally
        /// demands a private key, then makes it the active root. Validation failure is logged and
        /// thrown, and the current root is left unchanged.
        /// </summary>
        public void ImportRoot(X509Certificate2 certificate, string certificatePass)
        {
            var validationRequest = new CertificateValidationRequest
            {
                IsCustomRoot = true,
                Password = certificatePass,
                MustHavePrivateKey = true,
                MinAllowedRestOfExpirationTime = CertificatesConstants.RootCertMinAllowedRestOfExpirationTime,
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
        /// Replaces the active root without any check. A certificate without a private key is
        /// accepted here even though later signing depends on rootKey.
        /// </summary>
        public void ImportRootSkipValidation(X509Certificate2 certificate, string certificatePass)
        {
            ImportRootInternal(certificate, certificatePass);
        }

        /// <summary>
        /// Only a null override falls back to certInfo.Password, so an empty string override is
        /// used as the password. Chain validation is skipped and only Exportable is set, so the key
        /// is not persisted by this load.
        /// </summary>
        public X509Certificate2 ImportCertFromFile(CertificateImportAndBindInfo certInfo, string passwordOverwrite = null)
        {
            var password = passwordOverwrite ?? certInfo.Password;
            var validationRequest = new CertificateValidationRequest
            {
                Mode = ServerCertificateMode.LoadFromFile,
                FilePath = certInfo.FilePath,
                Password = password,
                StorageFlags = X509KeyStorageFlags.Exportable,
                IsCustomRoot = certInfo.IsCustomRoot,
                SkipChainValidation = true
            };

            var validationResult = ValidateCertificateFile(validationRequest);

            if (!validationResult.IsSuccess)
            {
                var errorDict = new Dictionary<CertificateValidationError, string>()
                {
                    { CertificateValidationError.EmptyCertFilePath, "Certificate import file cannot be blank" },
                    { CertificateValidationError.CertFileNotFound, "Certificate import file not found" },
                    { CertificateValidationError.CertificateMustBeDisplayedAsPEM, "The certificate could not be opened. {0}." },
                    { CertificateValidationError.CannotOpenCertificate, "The certificate could not be opened. {0}." }
                };

                // Errors outside the table become "Invalid Certificate". The message is logged and
                // then thrown as a plain Exception.
                var errorMessage = errorDict.ContainsKey(validationResult.Error) ? errorDict[validationResult.Error] : "Invalid Certificate";
                Log.Error(errorMessage);
                throw new Exception(errorMessage);
            }

            return validationResult.X509Certificate2;
        }

        /// <summary>
        /// Loads the file and then installs and binds it. A file that fails validation throws
        /// before the store or netsh is touched.
        /// </summary>
        public X509Certificate2 ImportCertFromFileToStoreAndBind(CertificateImportAndBindInfo certInfo, string passwordOverwrite = null)
        {
            var password = passwordOverwrite ?? certInfo.Password;
            var cert = ImportCertFromFile(certInfo, password);

            return ImportCertToStoreAndBind(cert, certInfo.Port, certInfo.AppId);
        }

        /// <summary>
        /// The certificate must have a private key, because HTTPS binding needs one. The password
        /// and chain are not checked. Order matters: the certificate is added to the store before
        /// binding, so netsh only receives a thumbprint that is present in the personal store.
        /// </summary>
        public X509Certificate2 ImportCertToStoreAndBind(X509Certificate2 cert, string port, string appId)
        {
            try
            {
                var validationRequest = new CertificateValidationRequest
                {
                    MustHavePrivateKey = true,
                    SkipPasswordValidation = true,
                    SkipChainValidation = true
                };

                var validationResult = CertificateValidator.ValidateX509CertificateObject(cert, validationRequest);
                if (!validationResult.IsSuccess)
                {
                    Log.Error("Certificate validation failed. Error: {CertificateValidationError}", validationResult.Error);
                    throw new Exception($"Certificate validation failed. Error: {validationResult.Error}");
                }

                AddCertToStore(cert, StoreName.My, StoreLocation.LocalMachine, true);
                AddSSLConfig(port, cert.Thumbprint, appId);

                return cert;
            }
            catch (Exception ex)
            {
                Log.Error("{EMessage}", ex.Message);
                throw new Exception(ex.Message ?? "");
            }
        }

        /// <summary>
        /// The subject always comes from ConnectRootCertificateDefaults. The password is stored for
        /// later export, and includeKey is passed through to the generator together with it.
        /// </summary>
        public void GenerateRoot(string password, bool includeKey = false)
        {
            rootName = ConnectRootCertificateDefaults.RootDistinguishedName;

            Log.Debug("Generating root cert with name {X500DistinguishedName}. {NumYearsRootValid} years valid.", rootName, numYearsRootValid);

            rootCertificatePass = password;
            (rootCertificate, rootKey) = certificateUtilities.GenerateCACertificate(rootName, certFriendlyName, numYearsRootValid, password, includeKey);
        }

        /// <summary>
        /// Installs the current root into the LocalMachine trusted root store as it is, without the
        /// PFX export and re-import step that personal-store certificates go through.
        /// </summary>
        public void AddRootCertToRootStore()
        {
            AddCertToStore(rootCertificate, StoreName.Root, StoreLocation.LocalMachine, false);
        }

        /// <summary>
        /// Requires an active root. Signs a certificate with it, installs it in the LocalMachine
        /// personal store and binds it to the port, in that order, so a store failure throws before
        /// any binding is made.
        /// </summary>
        public X509Certificate2 GenerateComponentCertAndBind(string serviceName, string subjectCN, List<string> alternateNames, string port, string appId)
        {
            Log.Debug(
                "Generating certificate for {ServiceName} with subject {SubjectCn} to bind to port {Port}. {NumYearsValid} years valid.",
                serviceName, subjectCN, port, numYearsValid);

            var cert = certificateUtilities.GenerateCertificateFromRoot(rootCertificate, subjectCN, rootName,
                DateTimeOffset.UtcNow.AddYears(numYearsValid), alternateNames, certFriendlyName + " - " + serviceName, false);

            AddCertToStore(cert, StoreName.My, StoreLocation.LocalMachine, true);
            AddSSLConfig(port, cert.Thumbprint, appId);
            return cert;
        }

        /// <summary>
        /// Signs with the active root and uses serviceName itself as the friendly name. Nothing is
        /// stored or bound here, so the caller decides what happens to the certificate.
        /// </summary>
        public X509Certificate2 GenerateComponentCert(string serviceName, string subjectCN, List<string> alternateNames, bool isClientCert = false)
        {
            Log.Debug("Generating certificate for {ServiceName} with subject {SubjectCn}, {NumYearsValid} years valid.",
                serviceName, subjectCN, numYearsValid);

            return certificateUtilities.GenerateCertificateFromRoot(rootCertificate, subjectCN, rootName,
                DateTimeOffset.UtcNow.AddYears(numYearsValid), alternateNames, serviceName, isClientCert);
        }

        /// <summary>
        /// Same as GenerateComponentCert, but the issuer is the given certificate and its subject
        /// name, and the active root fields are neither read nor changed.
        /// </summary>
        public X509Certificate2 GenerateComponentCertFromCustomRoot(X509Certificate2 customRoot,
            string serviceName, string subjectCN, List<string> alternateNames, bool isClientCert = false)
        {
            Log.Debug("Generating certificate for {ServiceName} with subject {SubjectCn}, {NumYearsValid} years valid from custom root",
                serviceName, subjectCN, numYearsValid);

            return certificateUtilities.GenerateCertificateFromRoot(customRoot, subjectCN, customRoot.SubjectName,
                DateTimeOffset.UtcNow.AddYears(numYearsValid), alternateNames, serviceName, isClientCert);
        }

        /// <summary>
        /// The PFX is always written with the given password, which defaults to empty. The PEM goes
        /// next to it with the same base name, for example "C:\certs\ls.pfx" also gives
        /// "C:\certs\ls.pem".
        /// </summary>
        public void ExportComponentCert(X509Certificate2 certificate, string exportedPFXFileName, string password = "", bool includePemFormat = false, bool isClientCert = false)
        {
            ExportCertPfx(certificate, exportedPFXFileName, password);

            //export pem if requested
            if (includePemFormat)
            {
                // should only export the unencrypted private key for an pem client cert
                if (isClientCert)
                {
                    password = string.Empty;
                }

                var exportedPEMFileName = GetPEMFileName(exportedPFXFileName);
                PemHelper.ExportCert(certificate, exportedPEMFileName, password);
            }
        }

        /// <summary>
        /// Builds a new certificate from the DER public part only, so the copy carries no private
        /// key.
        /// </summary>
        public X509Certificate2 ExportPublicPart(X509Certificate2 certificate)
        {
            return new X509Certificate2(certificate.Export(X509ContentType.Cert), "");
        }

        /// <summary>
        /// With includePrivatePart the Base64 holds a PFX protected by certificatePass. Without it,
        /// the Base64 holds only the DER public certificate and the password is ignored.
        /// </summary>
        public string ExportToBase64(X509Certificate2 certificate, string certificatePass, bool includePrivatePart)
        {
            var rawData = includePrivatePart ? certificate.Export(X509ContentType.Pfx, certificatePass) : certificate.Export(X509ContentType.Cert);
            return Convert.ToBase64String(rawData);
        }

        /// <summary>
        /// Without a password the key flags stay at DefaultKeySet. With a password the key is
        /// loaded as exportable, and a null password becomes the empty string for the constructor.
        /// </summary>
        public X509Certificate2 ImportCertFromBase64(string base64Cert, string pass = null)
        {
            var flags = string.IsNullOrEmpty(pass) ? X509KeyStorageFlags.DefaultKeySet : X509KeyStorageFlags.Exportable;
            var cert = new X509Certificate2(Convert.FromBase64String(base64Cert), pass ?? "", flags);
            return cert;
        }

        /// <summary>
        /// Checks run in order: a non-empty file name, a well-formed path, and then a non-blank
        /// password when encrypt is true. All checks complete before any file is written.
        /// </summary>
        public void ExportRoot(string exportedRootFilename, string password, bool includePrivateKey = true, bool includePEMFormat = false, bool encrypt = true)
        {
            try
            {
                Log.Debug("Exporting root to file");
                if (string.IsNullOrEmpty(exportedRootFilename))
                {
                    throw new Exception("Certificate export file cannot be blank");
                }

                if (!HostAccess.FileSystem.IsFilePathValid(exportedRootFilename))
                {
                    throw new Exception("Certificate export location is not a valid file path");
                }

                if ((string.IsNullOrWhiteSpace(password)) & encrypt)
                {
                    throw new Exception("A password is required for certificate export.");
                }

                // With encrypt false the password is cleared, so both the PFX and the optional PEM
                // are written without protection, whatever was passed.
                if (!encrypt) { password = string.Empty; };

                //export root file
                if (includePrivateKey)
                {
                    ExportCertPfx(rootCertificate, exportedRootFilename, password);
                }
                else
                {
                    // The public part is reloaded into a temporary certificate and written through
                    // the same PFX routine, so the file keeps the .pfx format but holds no private
                    // key.
                    using var publicCert = new X509Certificate2(rootCertificate.Export(X509ContentType.Cert), password);
                    ExportCertPfx(publicCert, exportedRootFilename, password);
                }

                //export pem if requested
                if (includePEMFormat)
                {
                    var exportedPEMFileName = GetPEMFileName(exportedRootFilename);
                    // The PEM is built from the full root, and includePrivateKey decides whether
                    // the key goes into it. It uses the same, possibly cleared, password as the
                    // PFX.
                    PemHelper.ExportCert(rootCertificate, exportedPEMFileName, password, includePrivateKey);
                }
            }
            catch (Exception ex)
            {
                // As in ImportCertToStoreAndBind, any failure is logged and rethrown as a plain
                // Exception that keeps only the message.
                Log.Error("{EMessage}", ex.Message);
                throw new Exception(ex.Message ?? "");
            }
        }

        /// <summary>
        /// Delegates to the utilities with numYearsValid as the lifetime. The secured and raw
        /// key-encryption and data-encryption keys come back through the out parameters.
        /// </summary>
        public (X509Certificate2, string) GenerateEncryptionCertForComponent(string componentName,
            out string keyEncryptionKeySecured, out byte[] keyEncryptionKeyBytes,
            out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes)
        {
            return certificateUtilities.GenerateEncryptionCertForComponent(componentName, numYearsValid,
                out keyEncryptionKeySecured, out keyEncryptionKeyBytes,
                out dataEncryptionKeySecured, out dataEncryptionKeyBytes);
        }

        /// <summary>
        /// Derives a new data-encryption key from an existing encryption certificate and its
        /// encrypted key-encryption key, without creating a new certificate.
        /// </summary>
        public void GenerateDekByEncryptionCertForComponent(X509Certificate2 cert, string base64KekEncrypted,
            out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes)
        {
            certificateUtilities.GenerateDekByEncryptionCertForComponent(cert, base64KekEncrypted,
                out dataEncryptionKeySecured, out dataEncryptionKeyBytes);
        }


        /// <summary>
        /// Delegates to the utilities, so the password format is defined there.
        /// </summary>
        public string BuildEncryptionCertPassword(string baseString)
        {
            return certificateUtilities.BuildEncryptionCertPassword(baseString);
        }

        private static void ExportCertPfx(X509Certificate2 cert, string outputFileName, string password)
        {
            CertificateUtilities.ExportCertPfx(cert, outputFileName, password);
        }

        /// <summary>
        /// Replaces the extension with ".pem" in the same directory. "D:\out\root.pfx" becomes
        /// "D:\out\root.pem", and a name without an extension simply gains ".pem".
        /// </summary>
        private static string GetPEMFileName(string exportedPFXFileName)
        {
            return Path.Combine(Path.GetDirectoryName(exportedPFXFileName),
                Path.GetFileNameWithoutExtension(exportedPFXFileName) + ".pem");
        }

        /// <summary>
        /// Adds the certificate to the given store after an optional PFX round trip. The round trip
        /// affects only the stored copy, so the caller's object is not replaced.
        /// </summary>
        private static void AddCertToStore(X509Certificate2 cert, StoreName storename, StoreLocation storelocation, bool exportFirstNeededForPFX)
        {
            Log.Debug("adding cert {CertSubject} to store {StoreName}", cert.Subject, storename);

            //https://stackoverflow.com/questions/44305314/reading-users-personal-cert-store-results-in-cryptographicexception-keyset-does
            //Windows bug where exporting and importing the pfx is required
            if (exportFirstNeededForPFX)
            {
                // Re-importing with MachineKeySet and PersistKeySet keeps the private key in the
                // machine key store, so services running under other accounts can open it after
                // the install.
                cert = new X509Certificate2(cert.Export(X509ContentType.Pfx), (string)null,
                    X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable |
                    X509KeyStorageFlags.PersistKeySet);
            }

            // Store failures are logged and thrown on, so a caller such as ImportCertToStoreAndBind
            // never binds the port to a certificate that did not reach the store.
            try
            {
                var store = new X509Store(storename, storelocation);
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
                store.Close();
            }
            catch (Exception ex)
            {
                Log.Error(" addCertToStore: {EMessage}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Public and unvalidated. It replaces all four root fields, including the private key
        /// parameters pulled from the certificate, and ImportRoot, ImportRootFromFile and
        /// ImportRootSkipValidation all end here.
        /// </summary>
        public void ImportRootInternal(X509Certificate2 certificate, string certificatePass)
        {
            rootCertificate = certificate;
            rootName = rootCertificate.SubjectName;
            rootKey = certificateUtilities.GetPrivateKey(rootCertificate);
            rootCertificatePass = certificatePass;

            Log.Debug(" root subject name is {RootNameName}", rootName.Name);
        }

        /// <summary>
        /// Throws when no root has been generated or imported. Otherwise it returns the root with
        /// the password it was generated or imported with.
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

        /// <summary>
        /// Creates the service's list on first use. An entry with the same name, protocol and type
        /// gets only its certificate and password replaced, so connectedTo, componentId and
        /// isExternal from the first call remain.
        /// </summary>
        public void AddComponentCertificate(ServiceNamesEnum serviceName, string name, X509Certificate2 cert,
            string clearPassword, Protocol protocol, CertificateType type,
            ComponentType connectedTo = ComponentType.Unknown, string componentId = null, bool isExternal = false)
        {
            if (!ComponentCertificates.ContainsKey(serviceName))
            {
                ComponentCertificates[serviceName] = new List<ComponentCertificate>();
            }

            var componentCertificateItem = ComponentCertificates[serviceName].FirstOrDefault(x => x.Name == name && x.Protocol == protocol && x.CertificateType == type);
            if (componentCertificateItem != null)
            {
                componentCertificateItem.Cert = cert;
                componentCertificateItem.ClearPassword = clearPassword;
            }
            else
            {
                var newItem = new ComponentCertificate
                {
                    Name = name,
                    Cert = cert,
                    CertificateType = type,
                    ClearPassword = clearPassword,
                    ComponentConnectedTo = connectedTo,
                    ComponentId = componentId,
                    Protocol = protocol,
                    IsExternal = isExternal,
                };

                ComponentCertificates[serviceName].Add(newItem);
            }
        }

        /// <summary>
        /// Validates the given bytes as a non-custom certificate that must have a private key and
        /// must chain to the active root. The active root must already be set before this is
        /// called.
        /// </summary>
        public CertificateValidationResult ValidateMsTokenCertificateWithRoot(byte[] certBytes, string password)
        {
            var validationRequest = new CertificateValidationRequest()
            {
                Password = password,
                IsCustomRoot = false,
                MustHavePrivateKey = true,
                RootToValidateAgainst = rootCertificate,
                StorageFlags = X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet,
                CertificateBytes = certBytes
            };

            return ValidateCertificateBytes(validationRequest);
        }

        /// <summary>
        /// Signs with the active root and adds a critical key usage extension for data encipherment
        /// and digital signature. The certificate has no alternate names, and the returned password
        /// is a new 32-character GUID string.
        /// </summary>
        public (X509Certificate2, string) GenerateMsTokenCertificate(string subject, string friendlyName)
        {
            var extensions = new List<X509Extension>
            {
                new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.DigitalSignature, true)
            };

            var clientCertPassword = Guid.NewGuid().ToString("N");
            return (
                certificateUtilities.GenerateCertificateFromRoot(
                    rootCertificate,
                    subject,
                    rootName,
                    DateTimeOffset.UtcNow.AddYears(numYearsValid),
                    new List<string>(),
                    friendlyName,
                    false,
                    extensions
                ),
                clientCertPassword
            );
        }

        public static async Task<List<CertificateInstallerDto>> GetConnectCertificatesForComponentAsync(string connStr, ComponentType component)
        {
            try
            {
                var certificates = await SQLHelper.GetActiveHttpConnectCertificatesAsync(connStr, component);

                // The HTTP root row is treated as the system root. Without it the method returns
                // an empty list, even when HTTPS rows exist.
                var rootCert = certificates.FirstOrDefault(x => x.Protocol == Protocol.Http && x.CertificateType == CertificateType.Root);
                var httpRootCert = certificates.FirstOrDefault(x => x.Protocol == Protocol.Https && x.CertificateType == CertificateType.Root);
                var httpCert = certificates.FirstOrDefault(x => x.Protocol == Protocol.Https && x.CertificateType == CertificateType.Server);

                if (rootCert == null)
                {
                    Log.Error("System root certificate not found in DB");
                    return new List<CertificateInstallerDto>();
                }

                if (httpRootCert != null)
                {
                    // An HTTPS root whose thumbprint equals the system root's, compared without
                    // case, is marked as coming from the system root. Any other HTTPS root is
                    // marked External.
                    httpRootCert.CertificateSource = string.Equals(httpRootCert.Thumbprint, rootCert.Thumbprint, StringComparison.OrdinalIgnoreCase)
                        ? CertificateSource.ConnectRootHttpClient
                        : CertificateSource.External;
                }

                if (httpCert != null)
                {
                    // For the HTTPS server certificate the issuing root's thumbprint is compared
                    // instead. A certificate signed by the system root counts as system-issued
                    // even though its own thumbprint differs.
                    httpCert.CertificateSource = string.Equals(httpCert.RootThumbprint, rootCert.Thumbprint, StringComparison.OrdinalIgnoreCase)
                        ? CertificateSource.ConnectRootHttpClient
                        : CertificateSource.External;
                }

                // Trust-store entries come from application config instead of certificate rows, so
                // they carry only a thumbprint and their source.
                var trustStoreCerts = await GetTrustStoreConnectCertificatesAsync(connStr, component);

                // Filter out certificates from the main list that are already present in trust store list
                var trustStoreThumbprints = trustStoreCerts.Select(x => x.Thumbprint);
                // A database row whose thumbprint also appears in trust-store config is dropped,
                // so each thumbprint is listed once, in its trust-store form, after the Concat
                // below.
                certificates.RemoveAll(x => trustStoreThumbprints.Contains(x.Thumbprint, StringComparer.OrdinalIgnoreCase));

                return certificates.Concat(trustStoreCerts).ToList();
            }
            catch (Exception e)
            {
                // Database or config failures are logged as warnings and produce an empty list, so
                // callers cannot tell a failure from having no certificates.
                Log.Warning(e, "Could not retrieve existing certificates from DB");
                return new List<CertificateInstallerDto>();
            }
        }

        private static async Task<List<CertificateInstallerDto>> GetTrustStoreConnectCertificatesAsync(string connStr, ComponentType component)
        {
            // The Management Server uses lower-camel keys and has no root thumbprint key. Every
            // other component uses the three Pascal-case keys.
            var (useTrustStoreKey, httpThumbprintKey, rootThumbprintKey) = component != ComponentType.ManagementServer
                ? (
                    useTrustStoreKey: "UseCertificateFromTrustStore",
                    httpThumbprintKey: "HttpCertificateThumbprint",
                    rootThumbprintKey: "HttpRootCertificateThumbprint"
                  )
                : (
                    useTrustStoreKey: "useHttpCertificateFromTrustStore",
                    httpThumbprintKey: "httpCertificateThumbprint",
                    null
                );

            var appConfigs = await SQLHelper.GetApplicationConfigsFromDbAsync(connStr,
                new[] { useTrustStoreKey, httpThumbprintKey, rootThumbprintKey });

            return ExtractTrustStoreCertificateInfoFromAppConfigs(appConfigs, component, useTrustStoreKey, httpThumbprintKey, rootThumbprintKey);
        }

        /// <summary>
        /// Turns the config values into trust-store certificate entries, adding a server entry and
        /// a root entry only when their thumbprint keys are present.
        /// </summary>
        private static List<CertificateInstallerDto> ExtractTrustStoreCertificateInfoFromAppConfigs(Dictionary<string, string> appConfigs,
            ComponentType component, string useTrustStoreKey, string httpThumbprintKey, string rootThumbprintKey)
        {
            var certificates = new List<CertificateInstallerDto>();

            // bool.TryParse ignores case, so "True" and "true" both enable the trust store. A
            // missing key, "false" or text such as "yes" returns an empty list.
            if (!appConfigs.TryGetValue(useTrustStoreKey, out var useTrustStoreConfig) ||
                !bool.TryParse(useTrustStoreConfig, out var useTrustStore) ||
                !useTrustStore)
            {
                return certificates;
            }

            if (appConfigs.TryGetValue(httpThumbprintKey, out var httpCertThumbprint))
            {
                certificates.Add(new CertificateInstallerDto()
                {
                    CertificateType = CertificateType.Server,
                    Thumbprint = httpCertThumbprint,
                    Component = component,
                    Protocol = Protocol.Https,
                    CertificateSource = CertificateSource.HostServerTrustStore,
                });
            }

            // The root check comes first because the Management Server call passes a null root
            // key. The entry is added only when the key is present.
            if (rootThumbprintKey is not null && appConfigs.TryGetValue(rootThumbprintKey, out var httpRootCertThumbprint))
            {
                certificates.Add(new CertificateInstallerDto()
                {
                    CertificateType = CertificateType.Root,
                    Thumbprint = httpRootCertThumbprint,
                    Component = component,
                    Protocol = Protocol.Https,
                    CertificateSource = CertificateSource.HostServerTrustStore
                });
            }

            return certificates;
        }

        /// <summary>
        /// Starts with the enum name as the subject and no alternate names. Each listed service
        /// replaces the subject with a host name and adds that same name as the only alternate
        /// name.
        /// </summary>
        public static (string, List<string>) BuildCertSubjectNames(ServiceNamesEnum serviceEnum, Dictionary<string, string> configDict, string clusterHostName)
        {
            var subjectCN = serviceEnum.ToString();
            var alternateNames = new List<string>();
            switch (serviceEnum)
            {
                case ServiceNamesEnum.DratavoMobileFileStorageL:
                    // Indexing configDict throws KeyNotFoundException when "HostName" is absent,
                    // and the same holds for the other keys read below.
                    subjectCN = configDict["HostName"];
                    alternateNames.Add(subjectCN);
                    break;
                case ServiceNamesEnum.ConnectServer:
                case ServiceNamesEnum.ReportingWebService:
                    subjectCN = clusterHostName;
                    alternateNames.Add(subjectCN);
                    break;
                case ServiceNamesEnum.ControlWebApi:
                    // When "whr_url" is not an absolute URI the enum name stays as the subject and
                    // no alternate name is added.
                    if (Uri.TryCreate(configDict["whr_url"], UriKind.Absolute, out var uri))
                    {
                        subjectCN = uri.Host;
                        alternateNames.Add(subjectCN);
                    }
                    break;
                case ServiceNamesEnum.DratavoIot:
                case ServiceNamesEnum.DratavoIotConfig:
                    // The host check matters because a value such as "myhost" becomes
                    // "myhost:8443", which parses as an absolute URI with scheme "myhost" and an
                    // empty host. In that case the defaults stay.
                    if (Uri.TryCreate(configDict["ServerAddress"] + ":" + configDict["Port"], UriKind.Absolute, out var uriParsed)
                        && !string.IsNullOrEmpty(uriParsed.Host))
                    {
                        subjectCN = uriParsed.Host;
                        alternateNames.Add(subjectCN);
                    }
                    break;
            }

            return (subjectCN, alternateNames);
        }

        /// <summary>
        /// Reads the active certificate for the service from the database and opens it as
        /// exportable with a persisted key. The password is returned alongside so it can be reused.
        /// </summary>
        public static (X509Certificate2, string) GetExistingCertificateFileFromDb(ServiceNamesEnum serviceName, string connectionString, bool isRoot, InstallerEncryptor encryptor)
        {
            Log.Debug("Getting Existing Certificate from DB. Service Name = {ServiceNamesEnum}, isRoot = {IsRoot}", serviceName, isRoot);

            // ConnectServer maps to the Management Server component. Every other service maps to
            // the Management Service component.
            var componentType = serviceName == ServiceNamesEnum.ConnectServer ?
                ComponentType.ManagementServer : ComponentType.ManagementService;

            var certType = isRoot ? CertificateType.Root : CertificateType.Server;
            // Only the ConnectServer root is stored under Http. A ConnectServer HTTP certificate,
            // and every other service's root or server certificate, is looked up under Https.
            var protocol = serviceName == ServiceNamesEnum.ConnectServer && isRoot ? Protocol.Http : Protocol.Https;

            // ConnectServer data is decrypted with the main database protector and every other
            // service with the FS database protector.
            var dataProtector = serviceName == ServiceNamesEnum.ConnectServer ?
                encryptor.DatabaseDataProtector : encryptor.DatabaseFsDataProtector;

            // The boolean argument is true only for DratavoMobileFileStorageL.
            var (rawCert, password) = SQLHelperSync.FetchActiveCertificateContent(connectionString, serviceName == ServiceNamesEnum.DratavoMobileFileStorageL, componentType, certType, protocol, dataProtector);

            // Unlike the FS token fetches, the blob is not checked first, so an empty result
            // reaches the X509Certificate2 constructor.
            var certificate = new X509Certificate2(rawCert, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            return (certificate, password);
        }

        /// <summary>
        /// Runs in two phases. The first switch obtains the certificate and its password according
        /// to certConf.Mode. The second switch records the result for ConnectServer or
        /// DratavoMobileFileStorageL and updates configDict. Other services only get the first
        /// phase.
        /// </summary>
        public void GenerateCertsFromImportAndBindInfo(InstallerConfigs installerConfigs, InstallerEncryptor installerEncryptor,
            ServiceNamesEnum serviceEnum, string subjectCN, List<string> alternateNames,
            CertificateImportAndBindInfo certConf, Dictionary<string, string> configDict)
        {
            var serviceName = serviceEnum.ToString();
            X509Certificate2 cert = null;
            string cleanPassword = null;
            switch (certConf.Mode)
            {
                case ServerCertificateMode.Skip:
                    Log.Debug("{ValueServiceName} :{CertConfPort} skipping bind of certificate", serviceName, certConf.Port);
                    break;
                // Needs an active root. SkipBinding decides whether the new certificate is also
                // installed and bound to the port.
                case ServerCertificateMode.UseRootCert:     //generate a new certificate from the existing root
                    if (certConf.SkipBinding)
                    {
                        Log.Debug("{ValueServiceName} generating certificate", serviceName);
                        cert = GenerateComponentCert(serviceName, subjectCN, alternateNames);
                    }
                    else
                    {
                        Log.Debug("{ValueServiceName} :{CertConfPort} generating certificate to bind", serviceName, certConf.Port);
                        cert = GenerateComponentCertAndBind(serviceName, subjectCN, alternateNames, certConf.Port, certConf.AppId);
                    }
                    break;
                // The file in certConf is loaded as the issuer. The new certificate is bound
                // unless SkipBinding is set, and cleanPassword stays null.
                case ServerCertificateMode.UseCustomRootCert:
                    Log.Debug("{ValueServiceName} :{CertConfPort} generating certificate from custom root to bind", serviceName, certConf.Port);
                    var customRootCert = ImportCertFromFile(certConf);
                    cert = GenerateComponentCertFromCustomRoot(customRootCert, serviceName, subjectCN, alternateNames);
                    if (!certConf.SkipBinding)
                    {
                        ImportCertToStoreAndBind(cert, certConf.Port, certConf.AppId);
                    }
                    break;
                // With SkipBinding the thumbprint must resolve in the store, the trusted root
                // store for a custom root, or the method throws. With binding the thumbprint is
                // bound directly and cert stays null.
                case ServerCertificateMode.UsePreInstalled:    //install existing certificate using hash provided
                    if (certConf.SkipBinding)
                    {
                        Log.Debug("{ValueServiceName} check pre-installed certificate {CertConfCertHash}", serviceName, certConf.CertHash);
                        var storeName = certConf.IsCustomRoot ? StoreName.Root : StoreName.My;
                        CheckStoreForValidCertByHash(certConf.CertHash, storeName, out cert);
                        if (cert == null)
                        {
                            throw new Exception("Failed to find certificate in the store by the thumbprint: " + certConf.CertHash);
                        }
                    }
                    else
                    {
                        Log.Debug("{ValueServiceName} :{CertConfPort} check pre-installed certificate {CertConfCertHash} and bind to port {Port}", serviceName, certConf.Port, certConf.CertHash, certConf.Port);
                        AddSSLConfig(certConf.Port, certConf.CertHash, certConf.AppId);
                    }
                    break;
                case ServerCertificateMode.LoadFromFile:    //install certificate from path/pass provided
                    Log.Debug("{ValueServiceName} :{CertConfPort} installing and binding certificate from file {CertConfFilePath}", serviceName, certConf.Port, certConf.FilePath);
                    // The file password is kept as cleanPassword so the recorded entry can reopen
                    // the certificate later.
                    cleanPassword = certConf.Password;
                    if (certConf.SkipBinding)
                    {
                        cert = ImportCertFromFile(certConf, cleanPassword);
                    }
                    else
                    {
                        cert = ImportCertFromFileToStoreAndBind(certConf, cleanPassword);
                    }
                    break;
                // Reads the certificate from the service's primary database and does not bind it.
                // IsCustomRoot chooses between the root and the server certificate.
                case ServerCertificateMode.LoadFromFileUseExistingInDb:
                    Log.Debug("{ValueServiceName} installing certificate from file, but file is already present in DB", serviceName);
                    var connectionStringKey = ConnectDbs.ServicePrimaryDbMap[serviceEnum];
                    // get encrypted connection string from app.config and decrypt it
                    var (connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, connectionStringKey);
                    (cert, cleanPassword) = GetExistingCertificateFileFromDb(serviceEnum, connectionString, certConf.IsCustomRoot, installerEncryptor);
                    break;
                case ServerCertificateMode.UsePreLoaded:
                    // With SkipBinding a missing preloaded certificate throws. With binding it
                    // goes straight to validation, which checks that it has a private key.
                    if (certConf.SkipBinding)
                    {
                        Log.Debug("{ValueServiceName} installing preloaded certificate", serviceName);
                        if (certConf.PreLoadedCertificate == null)
                        {
                            throw new Exception("Certificate is absent");
                        }
                        cert = certConf.PreLoadedCertificate;
                    }
                    else
                    {
                        Log.Debug("{ValueServiceName} :{CertConfPort} installing and binding preloaded certificate", serviceName, certConf.Port);
                        cleanPassword = certConf.Password;
                        cert = ImportCertToStoreAndBind(certConf.PreLoadedCertificate, certConf.Port, certConf.AppId);
                    }
                    break;
                // This mode always throws, so nothing is recorded for it.
                case ServerCertificateMode.RequestFromActiveMs:
                    throw new Exception("Failed to request HTTP certificate from active Management Service");
                // Reuses the active root and its password. GetRootCertificate throws when no root
                // has been set.
                case ServerCertificateMode.Root:    //no path/pass required for root cert, will get cached root
                    (cert, cleanPassword) = GetRootCertificate();
                    break;
            }

            switch (serviceEnum)
            {
                case ServiceNamesEnum.ConnectServer:
                    // Nothing is recorded when cert is null, which happens for Skip and for
                    // UsePreInstalled with binding.
                    if (cert != null)
                    {
                        // A pre-installed certificate is referenced by thumbprint in config. Every
                        // other mode clears that setting and records the certificate itself.
                        if (certConf.Mode == ServerCertificateMode.UsePreInstalled)
                        {
                            configDict["useHttpCertificateFromTrustStore"] = true.ToString();
                            configDict["httpCertificateThumbprint"] = certConf.CertHash;
                        }
                        else
                        {
                            configDict["useHttpCertificateFromTrustStore"] = false.ToString();
                            configDict["httpCertificateThumbprint"] = string.Empty;
                            // Modes that give no password, such as UseRootCert, get a new GUID in
                            // default format, 36 characters with hyphens, so the recorded entry
                            // always has a password.
                            cleanPassword ??= Guid.NewGuid().ToString();
                            AddComponentCertificate(serviceEnum, "http-cert.pfx", cert, cleanPassword,
                                Protocol.Https, CertificateType.Server,
                                isExternal: certConf.Mode is ServerCertificateMode.LoadFromFile or ServerCertificateMode.LoadFromFileUseExistingInDb);
                        }
                    }
                    break;
                case ServiceNamesEnum.DratavoMobileFileStorageL:
                    // For the file storage service, IsCustomRoot decides whether the certificate
                    // is recorded as the HTTPS root or as the HTTPS server certificate. The
                    // matching thumbprint key is written in each case.
                    if (certConf.IsCustomRoot)
                    {
                        if (certConf.Mode == ServerCertificateMode.UsePreInstalled)
                        {
                            configDict["UseCertificateFromTrustStore"] = true.ToString();
                            configDict["HttpRootCertificateThumbprint"] = certConf.CertHash;
                        }
                        else
                        {
                            configDict["UseCertificateFromTrustStore"] = false.ToString();
                            configDict["HttpRootCertificateThumbprint"] = string.Empty;

                            //http cert root for FS
                            AddComponentCertificate(serviceEnum,
                                "http-root-cert.pfx", cert, cleanPassword,
                                Protocol.Https, CertificateType.Root);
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
                            configDict["UseCertificateFromTrustStore"] = false.ToString();
                            configDict["HttpCertificateThumbprint"] = string.Empty;
                            cleanPassword ??= Guid.NewGuid().ToString();

                            //http cert for FS
                            AddComponentCertificate(serviceEnum,
                                "http-cert.pfx", cert, cleanPassword,
                                Protocol.Https, CertificateType.Server);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Signs three certificates from the active root, all with the FQDN as subject and only
        /// alternate name and all sharing one password and component id. They are the TCP server,
        /// AMQP cluster server and AMQP cluster client certificates, and only the client entry is
        /// marked as connected to the Management Server.
        /// </summary>
        public void GenerateComponentCertsForMs(string instanceFqdn, string componentId, string componentPasswordClear)
        {
            var serviceName = "SOTICONNECTMS";
            var alternateNames = new List<string> { instanceFqdn };
            var msCert = GenerateComponentCert(serviceName, instanceFqdn, alternateNames);
            AddComponentCertificate(ServiceNamesEnum.ConnectServer,
                "cert.pfx", msCert, componentPasswordClear,
                Protocol.Tcp, CertificateType.Server, ComponentType.Unknown, componentId);

            var serverCert = GenerateComponentCert(serviceName + "CLUSTERSERVER", instanceFqdn, alternateNames);
            AddComponentCertificate(ServiceNamesEnum.ConnectServer,
                "cluster-servercert.pfx", serverCert, componentPasswordClear,
                Protocol.Amqp, CertificateType.Server, ComponentType.Unknown, componentId);

            var clientCert = GenerateComponentCert(serviceName + "CLUSTERCLIENT", instanceFqdn, alternateNames);
            AddComponentCertificate(ServiceNamesEnum.ConnectServer,
                "cluster-clientcert.pfx", clientCert, componentPasswordClear,
                Protocol.Amqp, CertificateType.Client, ComponentType.ManagementServer, componentId);
        }

        /// <summary>
        /// Older installs get a PFX file. A null version, or one at or above the version compared
        /// here, gets an entry in ComponentCertificates instead. For example 2023.4.0 exports the
        /// file, while 2024.1.0 records the entry.
        /// </summary>
        public void GenerateComponentCertsForLs(string subjectCN, List<string> alternateNames, string componentPasswordClear,
            ProductVersion version, string certFileName)
        {
            var lsCert = GenerateComponentCert("SOTICONNECTLS", subjectCN, alternateNames);
            if (version is not null && version < new ProductVersion("2024.1.0"))
            {
                ExportComponentCert(lsCert, certFileName, componentPasswordClear);
            }
            else
            {
                AddComponentCertificate(ServiceNamesEnum.ReportingWebService,
                    "http-cert.pfx",
                    lsCert, componentPasswordClear, Protocol.Https, CertificateType.Server);
            }
        }

        /// <summary>
        /// Writes the certificate to whrServerCertPath and also records it under ControlWebApi, so
        /// it is available both on disk and in ComponentCertificates.
        /// </summary>
        public void GenerateWhrCertForRestPa(string subjectCN, List<string> alternateNames, string componentPasswordClear, string whrServerCertPath)
        {
            var whrSerivce = "SOTICONNECTWHR";
            var whrCert = GenerateComponentCert(whrSerivce, subjectCN, alternateNames);
            ExportComponentCert(whrCert, whrServerCertPath, componentPasswordClear);
            AddComponentCertificate(ServiceNamesEnum.ControlWebApi,
                "whrCert.pfx", whrCert, componentPasswordClear, Protocol.Https, CertificateType.Server);
        }

        /// <summary>
        /// A supplied tempCertPfx is exported as is. Only when it is null is a new certificate
        /// generated from the active root, and nothing is recorded in ComponentCertificates.
        /// </summary>
        public void GenerateAndExportComponentCertsForPa(string serviceName, string subjectCN, List<string> alternateNames,
            string componentPasswordClear, string certFileName, X509Certificate2 tempCertPfx = null)
        {
            var cert = tempCertPfx ?? GenerateComponentCert(serviceName, subjectCN, alternateNames);
            ExportComponentCert(cert, certFileName, componentPasswordClear);
        }
    }
}
