using System;
using System.IO;
using Unity;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common.Config;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;
using Xunit;

namespace Dratavo.CloudLink.PowerShell.Tests
{
    public sealed class AgentConfigProtectionTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("cloudlink-protect-").FullName;

        private sealed class Installation : IConfigurationSupplier
        {
            public string InstallationDirectoryPath { get; init; }
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void TheShippedAgentConfigProtectsTheBrokerSectionWithTheCryptoProvider()
        {
            var path = Path.Combine(_folder, ConfigurationSupplierExtensions.AppConfigurationFileName);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "AgentApp.config"), path);
            var container = AdministrationContainer.Create().RegisterInstance<IConfigurationSupplier>(new Installation { InstallationDirectoryPath = _folder });
            var config = container.Resolve<IAppConfig>();
            var shipped = config.FindSection<BrokerConfigurationSection>("outbound").Brokers["agent-1"].Value;

            container.Resolve<IEncryptSectionHandler>().ProtectSection<BrokerConfigurationSection>("outbound");

            Assert.Equal(nameof(ConfigurationCryptoProvider), config.FindSection<BrokerConfigurationSection>("outbound").SectionInformation.ProtectionProvider.Name);
            if (!OperatingSystem.IsWindows())
            {
                // The provider keeps its RSA key in a CAPI machine key container, which only Windows has.
                Assert.Contains("CAPI", Record.Exception(config.Save).ToString());
                return;
            }

            config.Save();
            Assert.DoesNotContain(shipped, File.ReadAllText(path));
            Assert.Equal(shipped, AppConfigFactory.FromFile(path).FindSection<BrokerConfigurationSection>("outbound").Brokers["agent-1"].Value);
        }
    }
}
