using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Actions;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using Xunit;

namespace Dratavo.Connect.Installer.Tests;

// 007: what the installer writes into a component's settings and how it protects the values.
public class InstallerCommonTests
{
    [Fact]
    public void ConfigOverrideWithJsonPathIsWrittenIntoTheSettingsFile()
    {
        // -msConfigOverride-apiRateLimit.enabled=false lands in ConfigOverrides as "apiRateLimit.enabled".
        var path = Path.Combine(Path.GetTempPath(), $"installer-{Guid.NewGuid():N}.json");
        File.WriteAllText(path, """{ "AppSettings": { "componentId": "ms-1", "apiRateLimit": { "enabled": true } } }""");
        try
        {
            AppConfigHelper.UpdateAppSettingsConfig(path, new Dictionary<string, string> { ["apiRateLimit.enabled"] = "false", ["componentId"] = "ms-2" });

            var settings = JsonNode.Parse(File.ReadAllText(path))!["AppSettings"]!;
            Assert.Equal("false", settings["apiRateLimit"]!["enabled"]!.ToString().ToLowerInvariant());
            Assert.Equal("ms-2", settings["componentId"]!.ToString());
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ConfigOverrideIsWrittenIntoAnXmlSettingsFile()
    {
        // A component without JSON settings keeps ProgramData\<component>\Config\appsettings.config.
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"installer-{Guid.NewGuid():N}")).FullName;
        var path = Path.Combine(dir, "appsettings.config");
        File.WriteAllText(path, """<?xml version="1.0" encoding="utf-8"?><configuration><appSettings><add key="dbServerName" value="old-sql" /></appSettings></configuration>""");
        try
        {
            AppConfigHelper.UpdateAppSettingsConfig(path, new Dictionary<string, string> { ["dbServerName"] = "new-sql" });

            Assert.Equal("new-sql", AppConfigHelper.ExtractSettingFromConfigFile(path, "dbServerName"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void BooleanSettingIsReadFromAnXmlSettingsFile()
    {
        // The update carries useConnectTenantId=true over from the management server's XML settings.
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"installer-{Guid.NewGuid():N}")).FullName;
        var path = Path.Combine(dir, "appsettings.config");
        File.WriteAllText(path, """<?xml version="1.0" encoding="utf-8"?><configuration><appSettings><add key="useConnectTenantId" value="true" /></appSettings></configuration>""");
        try
        {
            Assert.True(AppConfigHelper.ExtractSettingFromConfigFile<bool>(path, "useConnectTenantId"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void RecommendedPerformanceProfileFollowsThisMachine()
    {
        // Large needs 4 processors and 15 GiB; the memory is read from /proc/meminfo here.
        var memTotalKb = long.Parse(File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:")).Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
        var expected = Environment.ProcessorCount >= 4 && memTotalKb / 1024 >= 15_360 ? PerformanceProfileType.Large : PerformanceProfileType.Small;

        Assert.Equal(expected, HardwareProfileEvaluator.GetRecommendedProfile());
    }

    [Fact]
    public void InstallerEncryptorRoundTripsDatabaseAndInstallerData()
    {
        var kek = RandomNumberGenerator.GetBytes(32);
        var dek = RandomNumberGenerator.GetBytes(32);
        var encryptor = new InstallerEncryptor();
        encryptor.InitializeMsEncryptionByNewCertificate("kek-secured", kek, "dek-secured", dek);

        var secured = encryptor.EncryptDatabaseData("sa-password");
        Assert.NotEqual("sa-password", secured);
        // The management server reads it back with its own data key.
        Assert.Equal("sa-password", new NgAESDataProtector("data protector", dek).Decrypt(secured));

        // The installer key is stored wrapped by the key protector and unwraps to the key that encrypted the data.
        var installerKey = new NgAESDataProtector("key protector", kek).Decrypt(Convert.FromBase64String(encryptor.InstallerDekSecured));
        var data = encryptor.EncryptInstallerData([1, 2, 3]);
        Assert.Equal(new byte[] { 1, 2, 3 }, new NgAESDataProtector("secure data encryption key", installerKey).Decrypt(data));
    }

    [Fact]
    public void InstanceIdFromAnHttpAccessUrlIsTheOneOfItsHost()
    {
        // An http:// URL keeps its own host instead of hashing the scheme word "http".
        Assert.Equal(ConnectInstanceIdHelper.CreateConnectInstanceId("ms1.example.com:4649"),
            ConnectInstanceIdHelper.CreateConnectInstanceIdFromAccessUrlAndPort("http://ms1.example.com", 4649));
    }

    [Fact]
    public async Task RestoredDatabaseBackupIsNotMadeReadableByOtherAccounts()
    {
        // A backup taken on Linux comes out of the archive readable by its owner and group only.
        var context = new CloneContext(Path.GetTempPath()) { StatusUpdate = (_, _) => { } };
        context.Manifest.Databases.Add(new DatabaseInfo { DbName = "DratavoConnectManagementServer", BackupName = "DratavoConnectManagementServer.bak" });
        var path = Path.Combine(Directory.CreateDirectory(context.GetTempPathDbBackups()).FullName, "DratavoConnectManagementServer.bak");
        using (new FileStream(path, new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write, UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead }))
        {
        }
        var configs = new InstallerConfigs { SQLServerHost = "np:restore", SQLUsername = "sa", SQLPassword = "restore" };
        try
        {
            // SQL Server is reached through a named pipe, which this machine cannot open, so the
            // restore fails after the file was prepared for it.
            await Assert.ThrowsAnyAsync<Exception>(() => new CloneService(null, null, null, null, null, null).RestoreSqlServerFromBackupAsync(configs, context));
            Assert.Equal(UnixFileMode.None, File.GetUnixFileMode(path) & UnixFileMode.OtherRead);
        }
        finally
        {
            Directory.Delete(context.TempDir, true);
        }
    }
}
