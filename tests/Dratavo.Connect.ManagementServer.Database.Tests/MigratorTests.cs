using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Dratavo.Connect.Common.Encryption;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Database.Tests;

/// <summary>
/// Runs the migrator program as its own process (it ends some paths with Environment.Exit)
/// against a closed port on 127.0.0.1, with -localconfig and a freshly made encryption certificate.
/// </summary>
public class MigratorTests
{
    [Fact]
    public void MsStartsWithTheMainDatabaseAndStopsAtItsFailure()
    {
        var (exitCode, log) = Run("-localconfig -ms");

        // -1 reaches the test as 255, since only the low 8 bits of an exit code survive, as on
        // Linux.
        Assert.Equal(255, exitCode); // return -1
        Assert.Contains("Initialize DB EF Context...", log);
        Assert.Contains("Error updating Main DB.", log);
        // The main database is tried first and its failure ends the run, so the DTD and file store
        // steps never start.
        Assert.DoesNotContain("Creating DTD DB EF Context...", log);
        Assert.DoesNotContain("File Store Service DB", log);
    }

    [Fact]
    public void FsAloneSkipsTheMainGroupAndFailsOnTheFileStoreDatabase()
    {
        var (exitCode, log) = Run("-localconfig -fs");

        Assert.Equal(255, exitCode);
        Assert.DoesNotContain("Initialize DB EF Context...", log);
        // -fs alone skips the main group and still reports its own database failure.
        Assert.Contains("Error updating File Store Service DB.", log);
    }

    [Fact]
    public void DtdtRunsOnlyTheDtdMigrationAndExitsWith300OnFailure()
    {
        var (exitCode, log) = Run("-localconfig -dtdt");

        Assert.Equal(300 & 0xFF, exitCode); // exit code 300; Linux keeps its low 8 bits (44)
        Assert.Contains("Migrating Dtd...", log);
        Assert.DoesNotContain("Initialize DB EF Context...", log);
        Assert.DoesNotContain("File Store Service DB", log);
    }

    [Fact]
    public void ArgumentsNamingNoDatabaseEndTheRunWithAnError()
    {
        var (exitCode, log) = Run("-localconfig");

        Assert.NotEqual(0, exitCode);
        // Arguments that name no database leave nothing to update, and the run ends with a nonzero
        // code.
        Assert.Contains("Please specify database(s) to update", log);
    }

    [Fact]
    public void MissingEncryptionCertificateStopsBeforeAnyDatabase()
    {
        var (exitCode, log) = Run("-localconfig -ms", withCertificate: false);

        Assert.Equal(255, exitCode);
        Assert.Contains("Could not read or process configuration", log);
        // Configuration is read before any database is opened, so an absent certificate file fails
        // first.
        Assert.DoesNotContain("Initialize DB EF Context...", log);
    }

    private static (int ExitCode, string Log) Run(string arguments, bool withCertificate = true)
    {
        // -localconfig reads dbappsettings.json beside the program (AppContext.BaseDirectory), so the
        // program runs from a copy of its output folder with the test's settings.
        var dir = Directory.CreateTempSubdirectory("migrator").FullName;
        foreach (var file in Directory.GetFiles(MigratorFolder(), "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(dir, Path.GetRelativePath(MigratorFolder(), file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        WriteSettings(dir, withCertificate);

        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(dir, "Dratavo.Connect.ManagementServer.Database.Migrator.dll")}\" {arguments}")
        {
            WorkingDirectory = dir,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var process = Process.Start(start)!;
        // Standard error is drained on another task while standard output is read, so a full pipe
        // on either side cannot stall the child.
        var stderr = process.StandardError.ReadToEndAsync();
        var log = process.StandardOutput.ReadToEnd() + stderr.Result;
        // Two minutes at most; the collected output goes into the failure message.
        Assert.True(process.WaitForExit(120_000), log);
        return (process.ExitCode, log);
    }

    /// <summary>The migrator's own output folder: tests/X/bin/Cfg/net10.0 -> 040/Migrator/bin/Cfg/net10.0.</summary>
    private static string MigratorFolder()
    {
        // With the trailing separator trimmed, testBin is the framework folder itself and its
        // Parent is the configuration folder.
        var testBin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var configuration = testBin.Parent!.Name;
        // Five levels up (net10.0, configuration, bin, test project, tests) gives the folder that
        // holds tests.
        var root = testBin.Parent.Parent!.Parent!.Parent!.Parent!.FullName;
        return Path.Combine(root, "040_DratavoConnectManagementServerDa", "Migrator", "bin", configuration, testBin.Name);
    }

    /// <summary>
    /// Writes dbappsettings.json as the installer would: a random key sealed with the certificate
    /// (RSA OAEP-SHA512), the certificate file protected by the key's SHA-512 hash, and the
    /// database password sealed with the key.
    /// </summary>
    private static void WriteSettings(string dir, bool withCertificate)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=migrator test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var key = RandomNumberGenerator.GetBytes(NgEncryptionHelper.ByteKeyLength);
        // The key is sealed with the certificate's public key, using the padding the protector
        // expects.
        var keySecured = Convert.ToBase64String(rsa.Encrypt(key, ComponentCertificateDataProtector.EncryptionPadding));
        var certificatePath = Path.Combine(dir, "encryption.pfx");
        // The PFX password is the SHA-512 hash of the sealed key's Base64 text; without this file,
        // reading the configuration fails.
        if (withCertificate)
            File.WriteAllBytes(certificatePath, certificate.Export(X509ContentType.Pfx, HashHelper.ComputeSha512Hash(keySecured)));

        var settings = new
        {
            AppSettings = new
            {
                dbServerName = "127.0.0.1,1",
                useWindowsIntegratedSecurity = "false",
                dbUserId = "sa",
                dbPasswordSecured = new NgAESDataProtector(string.Empty, key).Encrypt("secret"),
                encryptionKeySecured = keySecured,
                encryptionCertificateFileName = certificatePath,
                msDbName = "Ms", msHistoricalDbName = "History", msDtdDbName = "Dtd", msInstallerDbName = "Installer",
                loggingServiceDbName = "Logging", fileStoreServiceDbName = "FileStore", auditDbName = "Audit",
                sqlCommandTimeoutInSec = "1",
            },
        };
        File.WriteAllText(Path.Combine(dir, "dbappsettings.json"), JsonSerializer.Serialize(settings));
    }
}
