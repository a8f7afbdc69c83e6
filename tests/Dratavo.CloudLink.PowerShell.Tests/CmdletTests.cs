using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Unity;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;
using Dratavo.CloudLink.PowerShell;
using Dratavo.CloudLink.PowerShell.Cmdlets;
using Xunit;

namespace Dratavo.CloudLink.PowerShell.Tests
{
    /// <summary>
    /// The agent cmdlets in a runspace, against a Dratavo.CloudLink.Agent.exe.config the test writes into its own installation folder.
    /// </summary>
    public sealed class CmdletTests : IDisposable
    {
        private const string Config = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <section name=""Api"" type=""Dratavo.CloudLink.Common.Config.ApiSection, Dratavo.CloudLink.Common"" />
    <section name=""Clients"" type=""Dratavo.CloudLink.Common.Config.ClientConfigurationSection, Dratavo.CloudLink.Common"" />
  </configSections>
  <Api>
    <ApiRoot value=""cloudlink"" />
    <HttpsPort value=""8443"" />
  </Api>
  <Clients>
    <information>
      <add name=""portal"" id=""1111"" salt=""s"" hash=""h"" />
    </information>
  </Clients>
</configuration>";

        private readonly string _folder = Directory.CreateTempSubdirectory("cloudlink-agent-").FullName;

        private sealed class Installation : IConfigurationSupplier
        {
            public string InstallationDirectoryPath { get; init; }
        }

        public CmdletTests()
        {
            File.WriteAllText(Path.Combine(_folder, ConfigurationSupplierExtensions.AppConfigurationFileName), Config);
            File.WriteAllText(Path.Combine(_folder, "log4net.config"), "<log4net><root><level value=\"OFF\" /></root></log4net>");
            // As on an installed agent, except that the installation folder is this test's instead of the registry's.
            var container = AdministrationContainer.Create().RegisterInstance<IConfigurationSupplier>(new Installation { InstallationDirectoryPath = _folder });
            CmdletEnvironment.SetCmdletContextProvider(() => new UnityContext(container));
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private static Collection Run(string command, params object[] arguments)
        {
            using var shell = System.Management.Automation.PowerShell.Create();
            shell.AddCommand("Import-Module").AddArgument(typeof(NewCloudLinkClient).Assembly.Location).Invoke();
            shell.Commands.Clear();
            shell.AddCommand(command);
            foreach (var argument in arguments)
            {
                shell.AddArgument(argument);
            }

            return new Collection(shell.Invoke().Select(o => o.BaseObject).ToArray());
        }

        private sealed record Collection(object[] Items)
        {
            public Hashtable Table => Items.OfType<Hashtable>().Single();
            public string Text => string.Join("\n", Items.OfType<string>());
        }

        private IAppConfigReader Saved => AppConfigFactory.FromFile(Path.Combine(_folder, ConfigurationSupplierExtensions.AppConfigurationFileName));

        [Fact]
        public void ClientsAreAddedListedAndRemoved()
        {
            var added = Run("New-CloudLinkClient", "mobile").Table;

            var clients = Run("Get-CloudLinkClients").Table;
            Assert.Equal("1111", clients["portal"]);
            Assert.Equal(added[NewCloudLinkClient.ClientIdKey], clients["mobile"]);
            // The stored hash is that of the secret shown once, never the secret itself.
            var stored = Saved.GetCloudLinkClients().Single(c => c.Name == "mobile");
            Assert.Equal(stored.Hash, BouncyCastleHashing.PBKDF2_SHA256_GetHash((string)added[NewCloudLinkClient.SecretKey], stored.Salt, 10000, 42));

            Assert.Contains("'1111' was removed", Run("Remove-CloudLinkClient", "1111").Text);
            Assert.Contains("'nobody' could not be found", Run("Remove-CloudLinkClient", "nobody").Text);
            Assert.Equal(new[] { "mobile" }, Saved.GetCloudLinkClients().Select(c => c.Name));
        }

        [Fact]
        public void ApiSettingsAreChangedAndRead()
        {
            Run("Set-CloudLinkApiRoot", "agent-api");
            Run("Set-CloudLinkPort", 9443);
            Run("Set-CloudLinkTokenValidityPeriod", TokenType.User, 60000d);

            var settings = Run("Get-CloudLinkApiSettings").Table;
            Assert.Equal("agent-api", settings[GetCloudLinkApiSettings.ApiRoot]);
            Assert.Equal(9443, settings[GetCloudLinkApiSettings.Port]);
            Assert.Equal(60000d, settings[GetCloudLinkApiSettings.UserTokenValidityPeriod]);
        }

        [Fact]
        public void TokenSignerIsCreatedAndDescribed()
        {
            Assert.Contains("not set", Run("Get-CloudLinkTokenSignerInfo").Text);

            Run("Set-CloudLinkTokenSigner", "pfx-password", 30);

            var info = Run("Get-CloudLinkTokenSignerInfo").Table;
            Assert.Equal("CN=CloudLink Token Signer", info[GetCloudLinkTokenSignerInfo.IssuerName]);
            var certificate = Saved.GetSigningCertificate();
            Assert.True(certificate.HasPrivateKey);
            Assert.InRange((certificate.NotAfter - DateTime.Now).TotalDays, 29, 31);
        }

        [Fact]
        public void ExportedConfigurationIsImportedOnlyWithItsPassword()
        {
            var file = Path.Combine(_folder, "export.bin");
            Run("Export-CloudLinkConfig", "right", file);
            Run("Set-CloudLinkApiRoot", "changed");

            // A wrong key mostly fails the padding check ("check if password is correct"); about one
            // export in 256 (the salt is random) decrypts to bytes that the JSON reader refuses instead.
            Assert.Contains("failed.", Run("Import-CloudLinkConfig", "wrong", file).Text);
            Assert.Equal("changed", Saved.GetApiRoot());

            Run("Import-CloudLinkConfig", "right", file);
            Assert.Equal("cloudlink", Saved.GetApiRoot());
            Assert.Equal("1111", Saved.GetCloudLinkClients().Single().Id);
        }
    }
}
