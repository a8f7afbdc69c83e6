using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.LocalSettings;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class ProgramStartTests
{
    /// <summary>
    /// The program reads its settings file, unseals the database password with the component's key
    /// encryption key and runs to its first database call (settings from the database), which
    /// fails here: SQL Server is not on this machine.
    /// </summary>
    [Fact]
    public void ProgramStartsAndRunsToItsFirstDatabaseCall()
    {
        WriteSettings();
        var testBin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        // Five levels up from the test's bin/configuration/framework folder is the folder holding
        // the program's project folder.
        var root = testBin.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        // The program is looked up under the same configuration and framework folder names as this
        // test build.
        var program = Path.Combine(root, "165_DratavoConnectManagementServer", "bin", testBin.Parent.Name, testBin.Name, "Dratavo.Connect.ManagementServer.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{program}\"") { RedirectStandardOutput = true, RedirectStandardError = true };

        using var process = Process.Start(start)!;
        // Stderr is read in the background while stdout is read to the end, so neither pipe fills
        // up and blocks the child.
        var stderr = process.StandardError.ReadToEndAsync();
        var log = process.StandardOutput.ReadToEnd() + stderr.Result;
        // The collected output is the failure message, so a hang shows what the program wrote.
        Assert.True(process.WaitForExit(120_000), log);

        Assert.NotEqual(0, process.ExitCode);
        Assert.Contains("Microsoft.Data.SqlClient.SqlException", log);
        // The SQL error shows the password was unsealed; a failure with the key encryption key
        // would show up in the log.
        Assert.DoesNotContain("key encryption key", log);
    }

    /// <summary>Writes the settings file as the installer leaves it (see 040's migrator test).</summary>
    private static void WriteSettings()
    {
        var config = Paths.GetPathForAppConfigJson("ManagementServer");
        // The Certificates folder sits beside the config file's folder, in its parent.
        var certificates = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(config))!, "Certificates");
        Directory.CreateDirectory(Path.GetDirectoryName(config)!);
        Directory.CreateDirectory(certificates);

        using var rsa = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=ms test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var key = RandomNumberGenerator.GetBytes(NgEncryptionHelper.ByteKeyLength);
        var keySecured = Convert.ToBase64String(rsa.Encrypt(key, ComponentCertificateDataProtector.EncryptionPadding));
        var certificatePath = Path.Combine(certificates, "encryption.pfx");
        // The PFX password is the SHA-512 hash of the wrapped key, so the program has to derive it
        // from encryptionKeySecured.
        File.WriteAllBytes(certificatePath, certificate.Export(X509ContentType.Pfx, HashHelper.ComputeSha512Hash(keySecured)));

        var settings = new
        {
            AppSettings = new
            {
                dbServerName = "127.0.0.1,1",
                useWindowsIntegratedSecurity = "false",
                dbUserId = "sa",
                dbPasswordSecured = new NgAESDataProtector(string.Empty, key).Encrypt("secret"),
                dbName = "DratavoConnect",
                sqlConnectTimeoutInSec = "1",
                encryptionKeySecured = keySecured,
                encryptionCertificateFileName = certificatePath,
            },
        };
        File.WriteAllText(config, JsonSerializer.Serialize(settings));
    }
}
