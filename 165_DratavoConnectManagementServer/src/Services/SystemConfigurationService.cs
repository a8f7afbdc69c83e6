/*
 * Collects the management server's configuration into one view. The cluster hostname comes from
 * the URL service, database settings and the encryption key come from MSParameterInfo, and
 * certificates come from the certificate service and a file. GetSystemConfigurationAsync combines
 * the other getters. Only the certificate step is asynchronous; the others are read synchronously
 * while the object is built. Values are copied into the views as read, with certificate bytes as
 * Base64 text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services;

public class SystemConfigurationService: ISystemConfigurationService
{
    /// <summary>
    /// Initialize instance of this class.
    /// </summary>
    /// <param name="certificateService">An instance of certificate service (<see cref="ICertificateService"/>).</param>
    /// <param name="msUrlService">An instance of MS URL service (<see cref="IMsUrlService"/>).</param>
    public SystemConfigurationService(ICertificateService certificateService, IMsUrlService msUrlService)
    {
        CertificateService = certificateService;
        this.MsUrlService = msUrlService;
    }

    /// <summary>
    /// Get encryption keys used.
    /// </summary>
    /// <returns>All encryption keys</returns>
    public IEnumerable<ConfigEncryptionKeyView> GetEncryptionKeys()
    {
        // Returns a single entry, the secured encryption key, tagged with the MsEncryptionKey
        // purpose.
        return
        [
            new ConfigEncryptionKeyView
            {
                Purpose = ConfigEncryptionKeyPurposes.MsEncryptionKey,
                Key = MSParameterInfo.EncryptionKeySecured
            }
        ];
    }

    /// <summary>
    /// Get certificates used.
    /// </summary>
    /// <param name="context">A <see cref="ApplicationDbContext"/> object is required</param>
    /// <returns>All certificates</returns>
    public async Task<IEnumerable<ConfigCertificateView>> GetCertificatesAsync(ApplicationDbContext context)
    {
        // The result order is fixed: root CA first, then HTTPS, then the encryption certificate.
        var result = new List<ConfigCertificateView>();

        (byte[] certificateBytes, var password) = await CertificateService.ExtractRootCertificateBytesAndPassAsync(context).ConfigureAwait(false);
        // The certificate is loaded only to read its thumbprint. If the bytes and password do not
        // form a loadable certificate, this constructor throws and the method fails before
        // anything is returned.
        var loadedCertificate = new X509Certificate2(certificateBytes, password);
        var certString = Convert.ToBase64String(certificateBytes);

        result.Add(new ConfigCertificateView
        {
            Purpose = ConfigCertificatePurposes.MsCa,
            FormatTypeId = ConfigCertificateFormats.PfxBase64Bytes,
            Value = certString,
            Thumbprint = loadedCertificate.Thumbprint,
            Password = password,
        });

        // The HTTPS entry also carries LoadedFromStore, passed through unchanged from the
        // certificate service.
        var extractedInfo = await CertificateService.ExtractHttpsCertificateAsync(context).ConfigureAwait(false);
        var loadedHttpsCert = new X509Certificate2(extractedInfo.CertificateBytes, extractedInfo.Password);
        var httpsCertString = Convert.ToBase64String(extractedInfo.CertificateBytes);

        result.Add(new ConfigCertificateView
        {
            Purpose = ConfigCertificatePurposes.MsHttps,
            FormatTypeId = ConfigCertificateFormats.PfxBase64Bytes,
            Value = httpsCertString,
            Thumbprint = loadedHttpsCert.Thumbprint,
            Password = extractedInfo.Password,
            LoadedFromStore = extractedInfo.LoadedFromStore,
        });

        // The encryption certificate is read straight from its file and never loaded, so its
        // thumbprint and password are reported as empty strings. A missing file makes
        // ReadAllBytesAsync throw.
        var encryptionCertificateBytes = await File.ReadAllBytesAsync(MSParameterInfo.EncryptionCertificateFileName).ConfigureAwait(false);
        var encryptionCertificateString = Convert.ToBase64String(encryptionCertificateBytes);

        result.Add(new ConfigCertificateView
        {
            Purpose = ConfigCertificatePurposes.MsEncryption,
            FormatTypeId = ConfigCertificateFormats.PfxBase64Bytes,
            Value = encryptionCertificateString,
            Thumbprint = "",
            Password = "",
        });

        return result;
    }

    /// <summary>
    /// Get database connection strings used.
    /// </summary>
    /// <returns>All database connections</returns>
    public IEnumerable<ConfigDatabaseView> GetDatabaseConfiguration()
    {
        // Every entry shares the same host, credentials and integrated-security flag; only the
        // database name and purpose vary.
        var sqlUseWindowsIntegratedSecurity = MSParameterInfo.SqlUseWindowsIntegratedSecurity;
        var serverHost = MSParameterInfo.SqlServerName;
        var userId = MSParameterInfo.SqlUserId;
        var userPassword = MSParameterInfo.SqlPassword;
        var dbMsName = MSParameterInfo.SqlDbMsName;
        var dbHistoryName = MSParameterInfo.SqlDbHistoryName;
        var dbLoggingName = MSParameterInfo.SqlDbLoggingName;

        // Four entries are returned. The two logging purposes, one for MS and one for LS, both
        // name the same logging database.
        return new[]
        {
            new ConfigDatabaseView
            {
                DbName = dbMsName,
                Purpose = ConfigDatabasePurposes.Ms,
                ServerHost = serverHost,
                UseWindowsIntegratedSecurity = sqlUseWindowsIntegratedSecurity,
                UserId = userId,
                UserPassword = userPassword,
            },
            new ConfigDatabaseView
            {
                DbName = dbHistoryName,
                Purpose = ConfigDatabasePurposes.Historical,
                ServerHost = serverHost,
                UseWindowsIntegratedSecurity = sqlUseWindowsIntegratedSecurity,
                UserId = userId,
                UserPassword = userPassword
            },
            new ConfigDatabaseView
            {
                DbName = dbLoggingName,
                Purpose = ConfigDatabasePurposes.LoggingForMs,
                ServerHost = serverHost,
                UseWindowsIntegratedSecurity = sqlUseWindowsIntegratedSecurity,
                UserId = userId,
                UserPassword = userPassword,
            },
            new ConfigDatabaseView
            {
                DbName = dbLoggingName,
                Purpose = ConfigDatabasePurposes.LoggingForLs,
                ServerHost = serverHost,
                UseWindowsIntegratedSecurity = sqlUseWindowsIntegratedSecurity,
                UserId = userId,
                UserPassword = userPassword,
            },
        };
    }

    /// <summary>
    /// Get system configuration.
    /// </summary>
    /// <param name="context">A <see cref="ApplicationDbContext"/> object is required</param>
    /// <returns>All system configuration</returns>
    public async Task<ConfigSystemView> GetSystemConfigurationAsync(ApplicationDbContext context)
    {
        // The certificate read is awaited inside the initializer. An exception there propagates,
        // and no view is returned.
        return new ConfigSystemView
        {
            MsClusterInfo = GetConfigMsClusterInfo(context),
            Databases = GetDatabaseConfiguration(),
            Certificates = await GetCertificatesAsync(context).ConfigureAwait(false),
            EncryptionKeys = GetEncryptionKeys(),
        };
    }

    /// <summary>
    /// Get MS cluster information used.
    /// </summary>
    /// <param name="context">A <see cref="ApplicationDbContext"/> object is required</param>
    /// <returns>MS Cluster information</returns>
    private ConfigMsClusterView GetConfigMsClusterInfo(ApplicationDbContext context)
    {
        // Only the hostname is filled in, taken from the URL service's fully qualified domain
        // name.
        return new ConfigMsClusterView
        {
            ClusterHostname = this.MsUrlService.GetFqdn(),
        };
    }

    private ICertificateService CertificateService { get; }

    private IMsUrlService MsUrlService { get; }

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
}
