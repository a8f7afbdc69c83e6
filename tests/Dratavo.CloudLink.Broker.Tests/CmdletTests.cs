using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text.Json.Nodes;
using Dratavo.CloudLink.Broker.Administration.CloudLink;
using Dratavo.NetStandard.Abstractions.Cryptography;
using Xunit;

namespace Dratavo.CloudLink.Broker.Tests;

public sealed class CmdletTests
{
    private static PowerShell CreateShell()
    {
        var shell = PowerShell.Create();
        // Loads the module from the assembly that holds the cmdlets. Commands are cleared so the
        // next AddCommand starts a new pipeline.
        shell.AddCommand("Import-Module").AddArgument(typeof(SetCloudLinkConfiguration).Assembly.Location).Invoke();
        shell.Commands.Clear();
        return shell;
    }

    [Fact]
    public void GetCloudLinkConfigurationKeysListsTheBrokerSettingsAndMarksSecrets()
    {
        using var shell = CreateShell();
        var keys = shell.AddCommand("Get-CloudLinkConfigurationKeys").Invoke().Select(o => o.ToString()).ToList();

        // Settings that are stored protected are listed with the suffix "(Encrypted)".
        Assert.Contains("DatabaseConfiguration:ConnectionString (Encrypted)", keys);
        Assert.Contains("HealthCheckConfiguration:Endpoint", keys);
        Assert.Contains("AuthorizationServiceConfiguration:TokenSigningCertificate:Password (Encrypted)", keys);
    }

    [Fact]
    public void SetCloudLinkConfigurationWritesPlainAndProtectedValuesTheBrokerReads()
    {
        using var environment = new BrokerEnvironment();
        var path = Path.Combine(environment.Folder, "appsettings.json");
        File.WriteAllText(path, environment.CreateSettings().ToJsonString());
        using var shell = CreateShell();

        shell.AddCommand("Set-CloudLinkConfiguration").AddArgument(path).AddArgument("HealthCheckConfiguration:Endpoint").AddArgument("/alive").Invoke();
        // Without clearing, the next AddCommand would join this pipeline.
        shell.Commands.Clear();
        shell.AddCommand("Set-CloudLinkConfiguration").AddArgument(path).AddArgument("DatabaseConfiguration:ConnectionString").AddArgument("Server=127.0.0.1").Invoke();
        shell.Commands.Clear();
        // An unknown key is reported in the output, not thrown.
        var refused = shell.AddCommand("Set-CloudLinkConfiguration").AddArgument(path).AddArgument("No:Such:Key").AddArgument("x").Invoke();

        var settings = JsonNode.Parse(File.ReadAllText(path))!;
        Assert.Equal("/alive", (string)settings["HealthCheckConfiguration"]!["Endpoint"]!);
        var stored = (string)settings["DatabaseConfiguration"]!["ConnectionString"]!;
        Assert.NotEqual("Server=127.0.0.1", stored);
        // The protected value decrypts with the environment's Protector, the same key the broker
        // uses.
        Assert.Equal("Server=127.0.0.1", environment.Protector.DecryptText(stored));
        Assert.Contains(refused, o => o.ToString().Contains("not supported"));
    }
}
