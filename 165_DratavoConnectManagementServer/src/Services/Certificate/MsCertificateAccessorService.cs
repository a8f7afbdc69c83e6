/*
 * Loads Management Server certificates that are stored encrypted in the database and rebuilds them
 * as X509Certificate2 objects. Each public fetch opens its own database context and asks
 * ICertificateDatabaseService for the active record. It decrypts the record's content and password
 * through IEncryptionService, then builds the certificate. A missing record or a failed build is
 * logged and yields null instead of an exception. The two private FetchCertAsync overloads differ
 * only in how they look up the record, and SaveCertificateToDiskAsync writes a certificate
 * together with its still-encrypted password as a pair of files.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Serilog;
using Dratavo.Connect.Common;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Encryption;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public class MsCertificateAccessorService : IMsCertificateAccessorService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// The suppression covers Sonar's unassigned-member rule for the three properties assigned
    /// below.
    /// </summary>
    [SuppressMessage("SonarQube", "S3459:“Unassigned members” should not be accessed", Justification = "Compiler Generated Primary Constructors")]
    public MsCertificateAccessorService(
        IMsDbContextFactory dbContextFactory,
        ICertificateDatabaseService certificateDatabaseService,
        IEncryptionService encryptionService)
    {
        DbContextFactory = dbContextFactory;
        CertificateDatabaseService = certificateDatabaseService;
        EncryptionService = encryptionService;
    }

    private IMsDbContextFactory DbContextFactory { get; }

    private ICertificateDatabaseService CertificateDatabaseService { get; }

    private IEncryptionService EncryptionService { get; }

    public async Task<X509Certificate2?> FetchCaCertificate()
    {
        using var context = DbContextFactory.CreateNewApplicationDbContext();

        // The root is looked up through GetActiveSystemRootAsync with no type or protocol filter.
        // It is later loaded without key storage flags, so the default flags apply.
        var fetchFromDb = await CertificateDatabaseService.GetActiveSystemRootAsync(context).ConfigureAwait(false);
        if (fetchFromDb == null)
        {
            Log.Warning("Cannot find root certificate in db");
            return null;
        }

        // A failed decrypt is only logged. Construction below still runs with whatever the out
        // value holds, and any exception it throws is caught and turned into null.
        if (!EncryptionService.TryDecrypt(fetchFromDb.Content, out byte[]? rootCertificateContent))
        {
            Log.Error("Failed to decrypt CA certificate bytes");
        }

        if (!EncryptionService.TryDecrypt(fetchFromDb.Password, out string? rootCertificatePass))
        {
            Log.Error("Failed to decrypt CA certificate pass");
        }

        try
        {
            return new X509Certificate2(rootCertificateContent!, rootCertificatePass);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Invalid root certificate");
            return null;
        }
    }

    /// <summary>
    /// Fetches the connect system active certificate for the Management Server REST API API token signing.
    /// </summary>
    public async Task<X509Certificate2?> FetchFsApiTokenCertificate()
    {
        // Fetches the FS API token certificate: server type, FsApiToken protocol and no component
        // id, loaded as Exportable. It uses the overload that takes no root thumbprint.
        await using var context = DbContextFactory.CreateNewApplicationDbContext();
        {
            return await FetchCertAsync(
                context,
                CertificateType.server,
                Protocol.FsApiToken,
                X509KeyStorageFlags.Exportable).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Fetches the websocket certificate for Management Server.
    /// </summary>
    public async Task<X509Certificate2?> FetchWebsocketCertificate(
        string rootThumbprint,
        string componentId,
        X509KeyStorageFlags flags = X509KeyStorageFlags.DefaultKeySet)
    {
        // The lookup is bound to the given root thumbprint and component id. The caller chooses
        // the key storage flags, which default to DefaultKeySet.
        using var context = DbContextFactory.CreateNewApplicationDbContext();

        return await FetchCertAsync(
            context,
            rootThumbprint,
            CertificateType.server,
            Protocol.Websocket,
            componentId,
            flags).ConfigureAwait(false);
    }

    public async Task<(X509Certificate2? ServerCertificate, X509Certificate2? ClientCertificate)> FetchClusterCertificates(
        string rootThumbprint,
        string componentId,
        X509KeyStorageFlags flags = X509KeyStorageFlags.DefaultKeySet)
    {
        using var context = DbContextFactory.CreateNewApplicationDbContext();

        // The server and client cluster certificates are fetched one after the other on the same
        // context. Either can be null on its own, so the tuple may hold one certificate without
        // the other.
        var serverCert = await FetchCertAsync(context,
            rootThumbprint,
            CertificateType.server,
            Protocol.MsCluster,
            componentId,
            flags).ConfigureAwait(false);

        var clientCert = await FetchCertAsync(context,
            rootThumbprint,
            CertificateType.client,
            Protocol.MsCluster,
            componentId,
            flags).ConfigureAwait(false);

        return (serverCert, clientCert);
    }

    /// <summary>
    /// Fetches the connect management server active certificate for the Management Server REST API API token signing.
    /// </summary>
    public async Task<X509Certificate2?> FetchMsApiTokenSignCertificateAsync()
    {
        // Same as the FS API token fetch, but with the MsApiToken protocol.
        using var context = DbContextFactory.CreateNewApplicationDbContext();
        {
            return await FetchCertAsync(
                context,
                CertificateType.server,
                Protocol.MsApiToken,
                X509KeyStorageFlags.Exportable).ConfigureAwait(false);
        }
    }

    private async Task<X509Certificate2?> FetchCertAsync(
        ApplicationDbContext context,
        string rootThumbprint,
        CertificateType certType,
        Protocol protocol,
        string? componentId,
        X509KeyStorageFlags flags)
    {
        // The record must match the root thumbprint, component type ManagementServer, certificate
        // type, protocol and component id. A null component id is logged as "null".
        var fetchFromDb = await CertificateDatabaseService.FetchActiveCertificateAsync(
            context,
            rootThumbprint,
            ComponentType.ManagementServer,
            certType,
            protocol,
            componentId).ConfigureAwait(false);

        if (fetchFromDb == null)
        {
            Log.Warning("Cannot find MS component certificate in db with rootThumbprint {RootThumbprint}, type: {CertificateType}, protocol: {Protocol}, componentId: {ComponentId}",
                rootThumbprint, certType, protocol, componentId ?? "null");

            return null;
        }

        // Here the password is decrypted before the content, the reverse of the order in
        // FetchCaCertificate. A failure in either step is only logged.
        if (!EncryptionService.TryDecrypt(fetchFromDb.Password, out string? websocketCertPass))
        {
            Log.Error("Failed to decrypt certificate password");
        }

        if (!EncryptionService.TryDecrypt(fetchFromDb.Content, out byte[]? websocketCertContent))
        {
            Log.Error("Failed to decrypt certificate bytes");
        }

        try
        {
            // The caller's flags decide key storage, for example Exportable for the token-signing
            // certificates.
            return new X509Certificate2(websocketCertContent!, websocketCertPass, flags);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Invalid certificate");
            return null;
        }
    }

    private async Task<X509Certificate2?> FetchCertAsync(
        ApplicationDbContext context,
        CertificateType certType,
        Protocol protocol,
        X509KeyStorageFlags flags,
        string? componentId = null)
    {
        // This lookup has no root thumbprint or component type, and componentId defaults to null.
        var fetchFromDb = await CertificateDatabaseService.FetchActiveCertificateAsync(context, certType, protocol, componentId)
                .ConfigureAwait(false);

        if (fetchFromDb == null)
        {
            Log.Warning(
                "Cannot find MS component certificate in db with type: {CertificateType}, protocol: {Protocol}, componentId: {ComponentId}",
                certType, protocol, componentId ?? "null");
            return null;
        }

        if (!EncryptionService.TryDecrypt(fetchFromDb.Password, out string? websocketCertPass))
        {
            Log.Error("Failed to decrypt certificate password");
        }

        if (!EncryptionService.TryDecrypt(fetchFromDb.Content, out byte[]? websocketCertContent))
        {
            Log.Error("Failed to decrypt certificate bytes");
        }

        try
        {
            return new X509Certificate2(websocketCertContent!, websocketCertPass, flags);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Invalid certificate");
            return null;
        }
    }

    /// <summary>
    /// Writes &lt;thumbprint&gt;.pfx with the raw certificate bytes and &lt;thumbprint&gt;.txt with
    /// the encrypted password, both into the component's certificate directory.
    /// </summary>
    private async Task SaveCertificateToDiskAsync(
        string thumbprint,
        string component,
        byte[] certificateBytes,
        string passwordEncrypted)
    {
        try
        {
            var certsDir = LocalSettings.Paths.GetCertificateDirectoryPath(component);

            Log.Debug("Writing certificate thumbprint {Thumbprint} to disk {CertsDir}", thumbprint, certsDir);

            // The directory is created on demand, and CreateDirectory also creates any missing
            // parent directories.
            if (!Directory.Exists(certsDir))
            {
                Log.Debug("Certificate path for {CertsDir} does not exist and needs to be created", certsDir);
                Directory.CreateDirectory(certsDir);
            }

            // The password is never decrypted here; the encrypted string is stored as its UTF-8
            // bytes.
            var encryptedPasswordBytes = Encoding.UTF8.GetBytes(passwordEncrypted);

            // FileMode.Create replaces any existing file that has the same thumbprint name.
            await using (var file = new FileStream(Path.Combine(certsDir, thumbprint + ".pfx"), FileMode.Create, FileAccess.Write))
            {
                await file.WriteAsync(certificateBytes, 0, certificateBytes.Length).ConfigureAwait(false);
            }

            await using (var file = new FileStream(Path.Combine(certsDir, thumbprint + ".txt"), FileMode.Create, FileAccess.Write))
            {
                await file.WriteAsync(encryptedPasswordBytes, 0, encryptedPasswordBytes.Length).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // Any exception, including I/O errors, is logged and swallowed, so the task completes
            // normally. A failure after the .pfx write leaves that file in place without its .txt
            // partner.
            Log.Error(ex, "Fail to save certificate");
        }
    }
}
