/*
 * Keeps this service's certificates in a database table, encrypted with the data protector, and
 * keeps an in-memory holder in step with whichever rows are active. Deployment only adds inactive
 * rows, and activation then flips IsActive per protocol and type. Activation pushes the active
 * system root to GlobalLogManager and TelemetryStaticHelper, and puts the HTTP root and server
 * certificates into CertificateInMemoryStorage. When the storage reports
 * CertificateFromTrustStore, HTTP certificates are looked up by thumbprint in the trust store
 * instead: deployment only checks they exist, and activation records their thumbprints in
 * ApplicationConfigs rows. ApplyCertificateSettingsFromConfigAsync rebuilds the in-memory state
 * from reloaded configuration.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.FileStoreService.DataAccess;
using Dratavo.Connect.FileStoreService.DataAccess.Models;
using Dratavo.Connect.FileStoreService.ErrorHandling;
using Dratavo.Connect.FileStoreService.ErrorHandling.Exceptions;
using ComponentType = Dratavo.Connect.Common.ComponentType;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Telemetry;
using Dratavo.Connect.FileStoreService.Options;

namespace Dratavo.Connect.FileStoreService.Services;

/// <summary>
/// All methods share one FileStoreDbContext. Entities loaded with tracking in an activation step
/// are written by the later SaveChangesAsync in SwitchCertificateInDbAsync.
/// </summary>
public class CertificateService(
    CertificateInMemoryStorage certificateStorage,
    IDataProtector dataProtector,
    FileStoreDbContext dbContext,
    ICertificateUtilities certificateUtilities,
    IConfiguration configuration) : ICertificateService
{
    /// <summary>
    /// The logger context is the declaring type, found by reflection, so every entry carries this
    /// class as its source context.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public async Task<X509Certificate2> GetApiTokenEncryptionCertificateAsync()
    {
        // The token-encryption certificate is the active root row stored under protocol
        // FsApiToken, loaded with an exportable key. The result is null when no such active row
        // exists.
        return await GetCertificateFromDbAsync(Protocol.FsApiToken, CertificateType.root);
    }

    public bool AreHttpCertificatesInTrustStore(string httpServerCertificateThumbprint, string httpRootCertificateThumbprint)
    {
        var (serverCert, rootCert) = certificateUtilities.GetHttpCertificatesFromTrustStore(httpServerCertificateThumbprint, httpRootCertificateThumbprint);
        // True only when the trust-store lookup yields both certificates. Either thumbprint
        // failing to resolve gives false.
        return serverCert != null && rootCert != null;
    }
    public async Task<string> GetHttpRootCertificatePemGuaranteeIntegrityAsync()
    {
        // The source is chosen from freshly reloaded configuration, not from the in-memory storage
        // flag, so it reflects the current settings even before
        // ApplyCertificateSettingsFromConfigAsync has run.
        FileStoreOptions options = RetrieveFileStoreOptionsFromConfiguration();

        X509Certificate2 httpRootCertificate;

        if (options.UseCertificateFromTrustStore)
        {
            (_, httpRootCertificate) = certificateUtilities.GetHttpCertificatesFromTrustStore(options.HttpCertificateThumbprint, options.HttpRootCertificateThumbprint);
        }
        else
        {
            (_, httpRootCertificate) = await GetHttpCertificatesFromDbAsync();
        }

        // Only the certificate element of the tuple returned by ExportCert is used; the rest is
        // discarded.
        return PemHelper.ExportCert(httpRootCertificate).certificate;
    }

    private async Task<X509Certificate2> GetCertificateFromDbAsync(Protocol protocol, CertificateType certificateType)
    {
        // Enum values are compared by their ToString names because the columns hold strings. If
        // several active rows match, whichever the database returns first is used.
        ConnectCertificate? certificate = await dbContext.ConnectCertificates
                                                .AsNoTracking()
                                                .FirstOrDefaultAsync(x => x.Protocol == protocol.ToString() &&
                                                                          x.CertificateType == certificateType.ToString() &&
                                                                          x.IsActive)
                                                .ConfigureAwait(false);

        if (certificate == null)
        {
            return null;
        }

        // includePrivateKey makes CertificateEntityToX509 load the key as exportable.
        return CertificateEntityToX509(certificate, includePrivateKey: true);
    }

    public X509Certificate2 GetSystemRootCertificateFromDb()
    {
        // This query tracks the entity, unlike the other reads. If no row matches, null is
        // returned.
        ConnectCertificate? certificate = dbContext.ConnectCertificates.FirstOrDefault(x => x.CertificateType == CertificateType.root.ToString() && x.Protocol == Protocol.Ssl.ToString() && x.IsActive);

        if (certificate == null)
        {
            return null;
        }

        // No includePrivateKey argument is passed, so DefaultKeySet flags apply. System root rows
        // are stored public-only in any case.
        return CertificateEntityToX509(certificate);
    }

    public async Task<List<X509Certificate2>> GetCertificatesAsync(params string[] thumbprints)
    {
        // Distinct is ordinal, so "AB" and "ab" both survive here. An empty or all-duplicate input
        // still yields at least one entry unless the array itself is empty.
        string[] thumbprintsDistinct = thumbprints.Distinct().ToArray();
        if (!thumbprintsDistinct.Any())
        {
            // Neither the storage nor the database is touched for an empty request.
            return [];
        }

        List<X509Certificate2> result;

        // In trust-store mode only the two certificates held in memory can match. Comparison
        // ignores case, so a lowercase thumbprint still finds the root, and each certificate is
        // added at most once.
        if (certificateStorage.CertificateFromTrustStore)
        {
            result = [];
            X509Certificate2 rootCert = certificateStorage.HttpRootCertificate;
            if (thumbprints.Any(x => string.Compare(rootCert.Thumbprint, x, true) == 0))
            {
                result.Add(rootCert);
            }
            X509Certificate2 httpCert = certificateStorage.HttpCertificate;
            if (thumbprints.Any(x => string.Compare(httpCert.Thumbprint, x, true) == 0))
            {
                result.Add(httpCert);
            }
        }
        else
        {
            // Matches any stored row with a listed thumbprint, active or not, across all
            // protocols. Rows that are both root and Ssl are excluded, so the system root can
            // never be returned here. Each match is loaded with an exportable key.
            result = (await dbContext.ConnectCertificates
                .AsNoTracking()
                .Where(x => thumbprintsDistinct.AsEnumerable().Contains(x.Thumbprint))
                .Where(x => !(x.CertificateType == CertificateType.root.ToString() && x.Protocol == Protocol.Ssl.ToString()))
                .ToListAsync()
                .ConfigureAwait(false)).Select(x => CertificateEntityToX509(x, includePrivateKey: true)).ToList();
        }

        return result;
    }

    /// <summary>
    /// A request must hold one to three entries, and among them a root of protocol Ssl. The system
    /// root is always stored first, before anything about the HTTP certificates is checked. A
    /// failure later on therefore leaves that root row already saved.
    /// </summary>
    public async Task DeploySystemCertificatesAsync(CertificateBase64Dto[] certificates)
    {

        if (certificates == null || certificates.Length < 1)
        {
            throw new InvalidArgumentException(ErrorCode.IncompleteSystemCertificatesCollection, nameof(certificates));
        }

        if (certificates.Length > 3)
        {
            throw new InvalidArgumentException(ErrorCode.ExtraItemsInSystemCertificatesCollection, nameof(certificates));
        }

        // The roots are picked from root-typed entries and the server from all entries. When
        // several entries match, the first one wins.
        List<CertificateBase64Dto> systemCerts = certificates.Where(x => x.CertificateType == CertificateType.root).ToList();

        CertificateBase64Dto systemRootCertificate = systemCerts.FirstOrDefault(x => x.Protocol == Protocol.Ssl);

        CertificateBase64Dto httpRootCertificate = systemCerts.FirstOrDefault(x => x.Protocol == Protocol.Http);

        CertificateBase64Dto httpServerCertificate = certificates.FirstOrDefault(x => x.CertificateType == CertificateType.server);

        if (systemRootCertificate == null)
        {
            throw new InvalidArgumentException(ErrorCode.IncompleteSystemCertificatesCollection, nameof(certificates));
        }

        Log.Debug("Certificate deployment to FS. Adding system root certificate");

        await AddSystemRootCertificateAsync(systemRootCertificate).ConfigureAwait(false);

        // Without a server certificate, any HTTP root in the request is ignored.
        if (httpServerCertificate == null)
        {
            Log.Debug("Only System Root Certificate included in FS deploy request");
            return;
        }

        // Trust-store mode writes nothing for HTTP. The request's thumbprints are only checked
        // against the store, and an absent HTTP root passes a null root thumbprint to the lookup.
        if (certificateStorage.CertificateFromTrustStore)
        {
            Log.Debug("FS uses certificates from trust store. Verifying certificates availability");

            (X509Certificate2? serverCertFromStore, X509Certificate2? rootHttpCertFromStore) = certificateUtilities.GetHttpCertificatesFromTrustStore(httpServerCertificate.Thumbprint, httpRootCertificate?.Thumbprint);

            if (serverCertFromStore != null && rootHttpCertFromStore != null)
            {
                Log.Debug("Certificates are found in the trust store and are accessible. Continuing");
                return;
            }

            string errorMessage = $"Certificates not found in the trust store. Http Server Thumbprint = {httpServerCertificate.Thumbprint}; " +
                                  $"Root Http Thumbprint = {httpRootCertificate?.Thumbprint}";

            Log.Error(errorMessage);
            throw new FailedOperationException(ErrorCode.ThumbprintNotFoundInCertificateTrustStore, errorMessage);
        }

        // The three accepted shapes are: an explicit HTTP root with a server; a server whose root
        // is the system root; or a server whose root is the HTTP root already held in memory. Any
        // other combination throws.
        if (httpRootCertificate != null)
        {
            Log.Debug("System root, http root and server certificates included in FS deploy request");
            await AddCertificateAsync(httpRootCertificate);
            await AddCertificateAsync(httpServerCertificate);
        }
        else if (httpServerCertificate.RootCertificateThumbprint == systemRootCertificate.Thumbprint)
        {
            Log.Debug("System root == http root and server certificates included in FS deploy request");
            // The same DTO was already saved as the Ssl row. Changing its protocol and file name
            // now stores that certificate a second time as an Http root, and this second copy
            // keeps the full uploaded content rather than the public portion.
            systemRootCertificate.FileName = "http-root-cert.pfx";
            systemRootCertificate.Protocol = Protocol.Http;
            await AddCertificateAsync(systemRootCertificate);
            await AddCertificateAsync(httpServerCertificate);
        }
        else if (httpServerCertificate.RootCertificateThumbprint == certificateStorage.HttpRootCertificateThumbprint)
        {
            Log.Debug("System root and server certificates included in FS deploy request. Http root didn't change");
            await AddCertificateAsync(httpServerCertificate);
        }
        else
        {
            Log.Error("Error during FileStore certificate deployment. Certificate configuration not supported");
            throw new FailedOperationException(ErrorCode.InvalidConfigurationForCertificateDeployment);
        }
    }

    /// <summary>
    /// Stores one HTTP certificate as a new inactive row unless it is flagged as coming from the
    /// trust store or a row with the same thumbprint already exists under protocol Http.
    /// </summary>
    private async Task AddCertificateAsync(CertificateBase64Dto certificate)
    {
        Log.Debug("Storing FS {CertificateCertificateType} certificate to DB started", certificate.CertificateType);
        if (certificate.IsFromTrustStore)
        {
            string skipMessage = $"Certificate {certificate.CertificateType} with thumbprint = {certificate.Thumbprint} " +
                                 $"comes from Trust Store. Deployment not needed";
            Log.Debug(skipMessage);
            return;
        }

        // Invalid base64 makes Convert.FromBase64String throw FormatException. A wrong password
        // makes the X509Certificate2 constructor throw a CryptographicException. Either exception
        // leaves the database unchanged.
        byte[] certificateBytes = Convert.FromBase64String(certificate.ContentBase64);

        X509Certificate2 x509Certificate = new(certificateBytes, certificate.Password);

        string label = $"FileStore  {certificate.Protocol} {certificate.CertificateType}  certificate Server";

        // Duplicates are detected by thumbprint among Http rows of either type. An existing row is
        // left exactly as it is, since turning it on is the job of the activation step.
        ConnectCertificate dbExistingCertificate = await dbContext.ConnectCertificates.FirstOrDefaultAsync(x => x.Thumbprint == x509Certificate.Thumbprint && x.Protocol == Protocol.Http.ToString()).ConfigureAwait(false);

        if (dbExistingCertificate != null)
        {
            string message = dbExistingCertificate.IsActive
                ? "HTTP Certificate already exists and is active. Deployment is not needed"
                : "HTTP Certificate already exists and is not active. Can proceed to activation.";

            Log.Debug(message);
            return;
        }

        // The original uploaded bytes, private key included, are encrypted as Content. A null
        // password is stored as an encrypted empty string, and the row always starts inactive.
        var dbCertificate = new ConnectCertificate
        {
            CertificateType = certificate.CertificateType.ToString(),
            FileName = certificate.FileName,
            Password = dataProtector.Encrypt(certificate.Password ?? string.Empty),
            UploadedTimeStamp = DateTimeOffset.UtcNow,
            IsActive = false,
            ExpiryDate = new DateTimeOffset(x509Certificate.NotAfter.ToUniversalTime()),
            Thumbprint = x509Certificate.Thumbprint,
            Label = label,
            Protocol = certificate.Protocol.ToString(),
            RootCertificateThumbprint = certificate.RootCertificateThumbprint,
            Content = dataProtector.Encrypt(certificateBytes)
        };

        await dbContext.ConnectCertificates.AddAsync(dbCertificate);

        await dbContext.SaveChangesAsync();

        Log.Debug("Successfully complete storing FS {CertificateCertificateType} certificate to DB", certificate.CertificateType);
    }

    /// <summary>
    /// Stores the system root under protocol Ssl as a new inactive row. There is no
    /// IsFromTrustStore check here, so this root is always written to the database.
    /// </summary>
    private async Task AddSystemRootCertificateAsync(CertificateBase64Dto certificate)
    {
        Log.Debug("Storing System {CertificateCertificateType} certificate to DB started", certificate.CertificateType);

        byte[] certificateBytes = Convert.FromBase64String(certificate.ContentBase64);

        X509Certificate2 x509Certificate = new(certificateBytes, certificate.Password);

        // Only the public certificate is kept, so the stored system root carries no private key.
        // That is why the row gets an empty password and the fixed name root.pfx.
        X509Certificate2 publicRootCert = CertificatePublicPortion(x509Certificate);

        string label = $"FileStore  {Protocol.Ssl.ToString()} {certificate.CertificateType}  certificate Server";

        // Duplicates are detected by thumbprint among Ssl rows only. An HTTP copy of the same
        // certificate does not block this insert.
        ConnectCertificate dbExistingCertificate = await dbContext.ConnectCertificates.FirstOrDefaultAsync(x => x.Thumbprint == x509Certificate.Thumbprint && x.Protocol == Protocol.Ssl.ToString()).ConfigureAwait(false);

        if (dbExistingCertificate != null)
        {
            string message = dbExistingCertificate.IsActive
                ? "System root Certificate already exists and is active. Deployment is not needed"
                : "System root already exists and is not active. Can proceed to activation.";

            Log.Debug(message);
            return;
        }

        var dbCertificate = new ConnectCertificate
        {
            CertificateType = CertificateType.root.ToString(),
            FileName = "root.pfx",
            Password = dataProtector.Encrypt(string.Empty),
            UploadedTimeStamp = DateTimeOffset.UtcNow,
            IsActive = false,
            ExpiryDate = new DateTimeOffset(x509Certificate.NotAfter.ToUniversalTime()),
            Thumbprint = x509Certificate.Thumbprint,
            Label = label,
            Protocol = Protocol.Ssl.ToString(),
            RootCertificateThumbprint = certificate.RootCertificateThumbprint,
            Content = dataProtector.Encrypt(publicRootCert.Export(X509ContentType.Cert))
        };

        await dbContext.ConnectCertificates.AddAsync(dbCertificate);

        await dbContext.SaveChangesAsync();

        Log.Debug("Successfully complete storing system {CertificateCertificateType} certificate to DB", certificate.CertificateType);
    }

    /// <summary>
    /// The system root is activated first. If its thumbprint is not found the method throws before
    /// any HTTP step. A null or empty server thumbprint ends the call after the root, and otherwise
    /// the storage flag picks the HTTP source.
    /// </summary>
    public async Task ActivateSystemCertificatesAsync(
        string systemRootCertificateThumbprint,
        string httpRootCertificateThumbprint,
        string httpServerCertificateThumbprint)
    {
        await ActivateSystemRootFromDbAsync(systemRootCertificateThumbprint);

        if (string.IsNullOrEmpty(httpServerCertificateThumbprint))
        {
            Log.Debug("Certificate activation request does not contain http certificates. Skipping");
            return;
        }

        if (certificateStorage.CertificateFromTrustStore)
        {
            await ActivateHttpCertificatesFromTrustStoreAsync(httpRootCertificateThumbprint, httpServerCertificateThumbprint);
        }
        else
        {
            await ActivateHttpCertificatesFromDbAsync(httpRootCertificateThumbprint, httpServerCertificateThumbprint);
        }
    }

    private async Task ActivateHttpCertificatesFromDbAsync(string httpRootCertificateThumbprint, string httpServerCertificateThumbprint)
    {
        // Both lookups track their entities so that SwitchCertificateInDbAsync can save the
        // IsActive changes. Each lookup must match thumbprint, type and protocol Http.
        ConnectCertificate? httpServerCertificateToActivate = await dbContext.ConnectCertificates
            .FirstOrDefaultAsync(x => x.Thumbprint == httpServerCertificateThumbprint
                                      && x.CertificateType == CertificateType.server.ToString()
                                      && x.Protocol == Protocol.Http.ToString())
            .ConfigureAwait(false);
        ConnectCertificate? httpRootCertificateToActivate = await dbContext.ConnectCertificates
            .FirstOrDefaultAsync(x => x.Thumbprint == httpRootCertificateThumbprint
                                      && x.CertificateType == CertificateType.root.ToString()
                                      && x.Protocol == Protocol.Http.ToString())
            .ConfigureAwait(false);

        // Both rows must exist before anything is switched, so a missing one throws with the
        // database unchanged.
        if (httpRootCertificateToActivate == null ||
            httpServerCertificateToActivate == null)
        {
            Log.Debug("Did not find system certificates with thumbprints specified");
            throw new FailedOperationException(
                ErrorCode.CouldNotFindCertificatesByRootThumbprint,
                "httpRootCertificateThumbprint");
        }

        // Root goes before server. Each switch commits on its own, so a failure while switching
        // the server leaves the new root already active in the database and in storage.
        await SwitchCertificateInDbAsync(Protocol.Http, CertificateType.root, httpRootCertificateToActivate);
        // The certificate is built from the entity that has just been switched, and the in-memory
        // storage is updated to match.
        X509Certificate2 activeHttpRootCert = CertificateEntityToX509(httpRootCertificateToActivate, includePrivateKey: true);
        SaveCertificateInStorage(CertificateType.root, activeHttpRootCert);
        Log.Debug("Switched / activated certificate of type {CertificateType}, protocol {Protocol}", CertificateType.root, Protocol.Http);

        await SwitchCertificateInDbAsync(Protocol.Http, CertificateType.server, httpServerCertificateToActivate);
        X509Certificate2 activeHttpServerCert = CertificateEntityToX509(httpServerCertificateToActivate, includePrivateKey: true);
        SaveCertificateInStorage(CertificateType.server, activeHttpServerCert);
        Log.Debug("Switched / activated certificate of type {CertificateType}, protocol {Protocol}", CertificateType.server, Protocol.Http);
    }
    private async Task ActivateHttpCertificatesFromTrustStoreAsync(string httpRootCertificateThumbprint, string httpServerCertificateThumbprint)
    {
        Log.Debug("Switching to different trust store referenced certificates");

        // AreEqualThumbprints decides whether anything changes. Only when both thumbprints already
        // match the ones in storage is the switch skipped.
        if (CertificateUtilities.AreEqualThumbprints(certificateStorage.HttpRootCertificateThumbprint, httpRootCertificateThumbprint) &&
            CertificateUtilities.AreEqualThumbprints(certificateStorage.HttpServerCertificateThumbprint, httpServerCertificateThumbprint))
        {
            Log.Debug("Http certificates are already active. No switching needed");
            return;
        }

        // The configuration rows are updated before the in-memory certificates. Those rows are
        // what a later ApplyCertificateSettingsFromConfigAsync reads after reloading
        // configuration.
        await UpdateAppSettingsWithTrustStoreThumbprintsAsync(httpServerCertificateThumbprint, httpRootCertificateThumbprint);

        (X509Certificate2 serverCert, X509Certificate2 rootCert) = certificateUtilities.GetHttpCertificatesFromTrustStore(httpServerCertificateThumbprint, httpRootCertificateThumbprint);

        // The server certificate is stored in memory before the root, the reverse of the database
        // path.
        SaveCertificateInStorage(CertificateType.server, serverCert);
        Log.Debug("Switched / activated certificate of type {CertificateType}, protocol {Protocol}, thumbprint {HttpServerCertificateThumbprint}", CertificateType.server, Protocol.Http, httpServerCertificateThumbprint);

        SaveCertificateInStorage(CertificateType.root, rootCert);
        Log.Debug("Switched / activated certificate of type {CertificateType}, protocol {Protocol}, thumbprint {HttpRootCertificateThumbprint}", CertificateType.root, Protocol.Http, httpRootCertificateThumbprint);


    }

    private async Task ActivateSystemRootFromDbAsync(string systemRootCertificateThumbprint)
    {

        // The row must be a root of protocol Ssl with the given thumbprint, and it is tracked so
        // that the switch can be saved.
        ConnectCertificate? systemRootCertificateToActivate = await dbContext.ConnectCertificates
            .FirstOrDefaultAsync(x => x.Thumbprint == systemRootCertificateThumbprint && x.CertificateType == CertificateType.root.ToString() && x.Protocol == Protocol.Ssl.ToString())
            .ConfigureAwait(false);

        if (systemRootCertificateToActivate == null)
        {
            Log.Debug("Did not find system certificates with thumbprints specified");
            throw new FailedOperationException(ErrorCode.CouldNotFindCertificatesByRootThumbprint, "systemRootCertificateThumbprint");
        }

        await SwitchCertificateInDbAsync(Protocol.Ssl, CertificateType.root, systemRootCertificateToActivate);

        // The key is not exportable here, matching the public-only content stored by
        // AddSystemRootCertificateAsync.
        X509Certificate2 activeSystemRootCert = CertificateEntityToX509(systemRootCertificateToActivate, includePrivateKey: false);

        // The new root reaches the logging and telemetry clients only after the database switch
        // has been saved.
        SwitchSystemToDifferentSystemRootCertificate(activeSystemRootCert);
    }

    /// <summary>
    /// Makes the given row the single active one for its protocol and type. A row that is already
    /// active returns at once without a save. The protocol and type guard runs only for inactive
    /// rows.
    /// </summary>
    private async Task SwitchCertificateInDbAsync(Protocol protocol, CertificateType certificateType, ConnectCertificate newCertificate)
    {
        if (newCertificate.IsActive)
        {
            Log.Debug("Certificate of type {CertificateType}, protocol {Protocol} is already active. No action required", certificateType, protocol);
            return;
        }

        Log.Debug("Switching certificate of type {CertificateType}, protocol {Protocol}", certificateType, protocol);

        if (newCertificate.Protocol != protocol.ToString() || newCertificate.CertificateType != certificateType.ToString())
        {
            throw new ArgumentException("Cant switch certificate due to type or protocol mismatch");
        }

        // Only the first active row found is turned off. If several rows were active, the others
        // stay active.
        ConnectCertificate currentActiveCertificate = await dbContext.ConnectCertificates
            .FirstOrDefaultAsync(x => x.Protocol == protocol.ToString() && x.CertificateType == certificateType.ToString() && x.IsActive)
            .ConfigureAwait(false);
        if (currentActiveCertificate != null)
        {
            currentActiveCertificate.IsActive = false;
        }
        newCertificate.IsActive = true;

        // One save commits both flag changes together, along with any other changes the shared
        // context is tracking.
        await dbContext.SaveChangesAsync();
    }

    private void SwitchSystemToDifferentSystemRootCertificate(X509Certificate2 certificate)
    {
        GlobalLogManager.SetLsClientRootCertificate(certificate);
        TelemetryStaticHelper.SetOtelClientRootCertificate(certificate);
    }

    /// <summary>
    /// ExecuteUpdateAsync runs directly against the database, bypassing the change tracker, so no
    /// SaveChangesAsync is needed. A key with no matching row simply updates nothing.
    /// </summary>
    private async Task UpdateAppSettingsWithTrustStoreThumbprintsAsync(string httpServerCertificateThumbprint, string httpRootCertificateThumbprint)
    {
        await dbContext.ApplicationConfigs
            .Where(x => x.Key == nameof(FileStoreOptions.HttpCertificateThumbprint))
            .ExecuteUpdateAsync(upd => upd.SetProperty(x => x.Value, httpServerCertificateThumbprint));

        await dbContext.ApplicationConfigs
            .Where(x => x.Key == nameof(FileStoreOptions.HttpRootCertificateThumbprint))
            .ExecuteUpdateAsync(upd => upd.SetProperty(x => x.Value, httpRootCertificateThumbprint));
    }

    /// <summary>
    /// Rebuilds the in-memory state from the given options, or from reloaded configuration when
    /// none are given. It loads the HTTP certificates from the chosen source, stores them,
    /// re-applies an active system root if there is one, and sets the source flag last. Any
    /// exception is logged as fatal and rethrown.
    /// </summary>
    public async Task ApplyCertificateSettingsFromConfigAsync(FileStoreOptions dbConfig = null)
    {
        try
        {
            if (dbConfig == null)
            {
                dbConfig = RetrieveFileStoreOptionsFromConfiguration();
            }

            X509Certificate2 serverCert;
            X509Certificate2 rootHttpCert;

            if (dbConfig.UseCertificateFromTrustStore)
            {
                (serverCert, rootHttpCert) = certificateUtilities.GetHttpCertificatesFromTrustStore(dbConfig.HttpCertificateThumbprint, dbConfig.HttpRootCertificateThumbprint);
            }
            else
            {
                (serverCert, rootHttpCert) = await GetHttpCertificatesFromDbAsync();
            }

            // Whatever the lookup produced, including null, replaces the stored certificate of
            // that type.
            SaveCertificateInStorage(CertificateType.server, serverCert);
            SaveCertificateInStorage(CertificateType.root, rootHttpCert);

            // If there is no active system root row, the logging and telemetry clients keep the
            // root they already had.
            X509Certificate2 activeSystemRootCert = GetSystemRootCertificateFromDb();
            if (activeSystemRootCert != null)
            {
                SwitchSystemToDifferentSystemRootCertificate(activeSystemRootCert);
            }

            // The source flag is only updated once every certificate step has succeeded. On an
            // exception it keeps its previous value.
            certificateStorage.UpdateCertificatesSource(dbConfig.UseCertificateFromTrustStore);
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Failed to update certificates inside in memory storage");
            throw;
        }
    }

    private FileStoreOptions RetrieveFileStoreOptionsFromConfiguration()
    {
        ((IConfigurationRoot)configuration).Reload();
        // The AppSettings section is bound to FileStoreOptions. If that section is absent, Get
        // returns null.
        return configuration.GetSection("AppSettings").Get<FileStoreOptions>();
    }

    /// <summary>
    /// Returns the active Http server and root rows, each loaded with an exportable key, server
    /// first. Either element is null when no active row exists.
    /// </summary>
    private async Task<(X509Certificate2 serverCert, X509Certificate2 rootHttpCert)> GetHttpCertificatesFromDbAsync()
    {
        X509Certificate2 httpServerCertificate = await GetCertificateFromDbAsync(Protocol.Http, CertificateType.server);

        X509Certificate2 rootHttpCert = await GetCertificateFromDbAsync(Protocol.Http, CertificateType.root);
        return (httpServerCertificate, rootHttpCert);
    }

    /// <summary>
    /// Only server and root types are handled. Any other type leaves the storage untouched.
    /// </summary>
    private void SaveCertificateInStorage(CertificateType certificateType, X509Certificate2? certificate)
    {
        if (certificateType == CertificateType.server)
        {
            certificateStorage.UpdateHttpServerCertificate(certificate);
        }

        if (certificateType == CertificateType.root)
        {
            certificateStorage.UpdateHttpRootCertificate(certificate);
        }
    }

    /// <summary>
    /// The stored password and content are decrypted before loading. includePrivateKey only chooses
    /// Exportable over DefaultKeySet; a key in the content is loaded either way.
    /// </summary>
    private X509Certificate2 CertificateEntityToX509(ConnectCertificate certificateEntity, bool includePrivateKey = false)
    {
        string certPassword = dataProtector.Decrypt(certificateEntity.Password);
        byte[] certContent = dataProtector.Decrypt(certificateEntity.Content);
        X509KeyStorageFlags keyStorageFlags = includePrivateKey ? X509KeyStorageFlags.Exportable : X509KeyStorageFlags.DefaultKeySet;
        return new X509Certificate2(certContent, certPassword, keyStorageFlags);
    }

    private static X509Certificate2 CertificatePublicPortion(X509Certificate2 certificate)
    {
        // Exporting as X509ContentType.Cert yields the public certificate alone. Reloading those
        // bytes gives a certificate with no private key, which is what
        // AddSystemRootCertificateAsync then stores.
        var publicCert = new X509Certificate2(certificate.Export(X509ContentType.Cert));
        return publicCert;
    }
}
