/*
 * Quartz job that keeps the HTTP server certificate in memory in step with the one marked active
 * in the database. If the database has no active thumbprint, it logs an error and leaves memory
 * unchanged. If the active thumbprint equals the loaded one it stops; otherwise it loads the
 * server certificate from the database and swaps it in.
 */
using Quartz;
using System.Reflection;
using Serilog;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.LoggingService.Database;

namespace Dratavo.IoT.LoggingService.Api.Jobs;

public class SyncHttpCertificateJob : IJob
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

    public SyncHttpCertificateJob(
        CertificateInMemoryStorage certificateInMemoryStorage,
        ILogDatabaseService databaseService)
    {
        CertificateInMemoryStorage = certificateInMemoryStorage;
        DatabaseService = databaseService;
    }

    private CertificateInMemoryStorage CertificateInMemoryStorage { get; }
    private ILogDatabaseService DatabaseService { get; }

    public async Task Execute(IJobExecutionContext context)
    {
        Log.Debug("Synchronizing HTTP certificate with the active one from DB");
        string activeDbThumbprint = await DatabaseService.GetActiveServerCertificateThumbprintAsync();
        if (string.IsNullOrEmpty(activeDbThumbprint))
        {
            Log.Error("No active HTTP certificate was found in DB");
            return;
        }

        // Ignores case, so the same hex thumbprint in lower and upper case counts as equal and
        // causes no reload.
        if (string.Equals(activeDbThumbprint, CertificateInMemoryStorage.HttpServerCertificateThumbprint, StringComparison.InvariantCultureIgnoreCase))
        {
            Log.Debug("HTTP certificate is up to date. No need to switch");
            return;
        }

        // Loads the database's server certificate rather than looking one up by
        // activeDbThumbprint, so the logged thumbprint is the one actually loaded.
        var certificate = DatabaseService.GetServerCertificate(LsConnectionStringDataProtector.GetDataProtector());
        Log.Debug("Switching to new HTTP certificate. Thumbprint = {Thumbprint}", certificate.Thumbprint);
        CertificateInMemoryStorage.UpdateHttpServerCertificate(certificate);
        Log.Debug("Server HTTP server certificate activated {Thumbprint}", certificate.Thumbprint);
    }
}
