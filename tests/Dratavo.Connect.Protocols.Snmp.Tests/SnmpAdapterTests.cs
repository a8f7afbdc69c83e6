using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Snmp;
using Dratavo.Connect.Protocols.Tests;
using Lextm.SharpSnmpLib;
using Xunit;

namespace Dratavo.Connect.Protocols.Snmp.Tests;

/// <summary>
/// The SNMP adapter program between a transaction engine and an SNMP agent on 127.0.0.1.
/// </summary>
[Collection(Name)]
[CollectionDefinition(Name, DisableParallelization = true)]
public class SnmpAdapterTests : IDisposable
{
    /// <summary>
    /// Every test here shares the adapter's fixed Home folder, so the collection turns off parallel
    /// runs.
    /// </summary>
    private const string Name = "SNMP adapter program";
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private readonly TestCertificates certs = new();

    [Fact]
    public async Task AdapterStartsAndIntroducesItselfToTheTransactionEngine()
    {
        int port = SnmpAdapterHost.FreePort();
        using var transactionEngine = new TransactionEngineStub(certs, port);
        SnmpAdapterHost.WriteSettings(certs, port);

        using var adapter = SnmpAdapterHost.Start();
        var info = await adapter.Await(transactionEngine.AdapterInfo, Wait);

        Assert.True(info.Cid == SnmpAdapterHost.ComponentId, adapter.Output);
        Assert.Equal("SNMP", info.PaType);
        Assert.False(adapter.HasExited);
    }

    [Fact]
    public void ValidateWritesAValidResultWithoutAServer()
    {
        var folder = Directory.CreateTempSubdirectory("snmp-validate-").FullName;
        var key = RandomNumberGenerator.GetBytes(32);
        var protector = new NgAESDataProtector("secure pa validation data", key);
        var input = Path.Combine(folder, "input.dat");
        var output = Path.Combine(folder, "out", "result.dat");
        // This address is reserved for documentation, and no agent answers there. Validation
        // therefore has to pass without contacting the agent.
        var agent = new SnmpSettings { ApiIpAddress = "192.0.2.10", ApiKey = "public", ApiSecret = "private" };
        var actions = new JsonObject { ["InitActions"] = new JsonArray(new JsonObject { ["ApiId"] = SnmpDefinitions.ApiId, ["Resource"] = SnmpDefinitions.InitializeResource(agent) }) };
        File.WriteAllText(input, protector.Encrypt(actions.ToJsonString()));

        using var adapter = SnmpAdapterHost.Start("--validate", "--validate_inputFilePath", input, "--validate_outputFilePath", output, "--validate_encryptionKey", Convert.ToBase64String(key));

        Assert.True(adapter.WaitForExit(TimeSpan.FromSeconds(60), out var exitCode), adapter.Output);
        Assert.True(exitCode == 0 && File.Exists(output), adapter.Output);
        var result = JsonNode.Parse(protector.Decrypt(File.ReadAllText(output))!)!;
        // Unlike the REST validate test, this one requires IsValid to be true.
        Assert.True(result["IsValid"]!.GetValue<bool>(), adapter.Output);
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task GetAndSetReachTheAgentAndAnswerTheServer()
    {
        using var agent = new SnmpAgent("public", "private");
        // The trap port is unused in this test but is part of the registered settings.
        var (transactionEngine, adapter) = await StartWithAgentAsync(agent, SnmpAdapterHost.FreeUdpPort());
        using var _ = transactionEngine;
        using var __ = adapter;

        var info = await adapter.Await(transactionEngine.Send(DeviceAction("GetInfo", 10, null)), Wait);
        // The message id, Info, comes from SuccessResponseMessageId in GetInfo.
        Assert.True(info.mid == "Info", info.inputNgJson);
        var values = JsonNode.Parse(info.inputNgJson)!["body"]!["Resource"]!;
        // Resource keys are the OIDs with dots replaced by dashes; this key is SysNameOid.
        Assert.Equal("printer-1", values["1-3-6-1-2-1-1-5-0"]!.GetValue<string>());
        Assert.Equal("ZT411-203dpi ZPL", values["1-3-6-1-2-1-47-1-1-1-1-13-0"]!.GetValue<string>());

        var set = await adapter.Await(transactionEngine.Send(DeviceAction("SetLocation", 11, new JsonObject { ["1-3-6-1-2-1-1-6-0"] = "Dock 7" })), Wait);
        Assert.True(set.mid == "Success", set.inputNgJson);
        // The set has to land in the agent's own table, not just in the reply.
        Assert.Equal("Dock 7", agent.Values[SnmpAgent.SysLocationOid].ToString());
    }

    [Fact]
    public async Task SetWithACommunityTheAgentRefusesIsAnErrorAndChangesNothing()
    {
        // The settings send "private" as the write community, which this agent refuses. It
        // therefore never answers, and the adapter must report Error.
        using var agent = new SnmpAgent("public", "other-secret");
        var (transactionEngine, adapter) = await StartWithAgentAsync(agent, SnmpAdapterHost.FreeUdpPort());
        using var _ = transactionEngine;
        using var __ = adapter;

        var set = await adapter.Await(transactionEngine.Send(DeviceAction("SetLocation", 12, new JsonObject { ["1-3-6-1-2-1-1-6-0"] = "Dock 7" })), Wait);

        Assert.True(set.mid == "Error", set.inputNgJson);
        // "Dock 4" is the agent's initial sysLocation, so the value is unchanged.
        Assert.Equal("Dock 4", agent.Values[SnmpAgent.SysLocationOid].ToString());
    }

    [Fact]
    public async Task TrapFromTheAgentBecomesAnAlertToTheServer()
    {
        using var agent = new SnmpAgent("public", "private");
        int trapPort = SnmpAdapterHost.FreeUdpPort();
        var (transactionEngine, adapter) = await StartWithAgentAsync(agent, trapPort);
        using var _ = transactionEngine;
        using var __ = adapter;

        // The wait is registered before any trap is sent so the alert cannot arrive unobserved.
        var alert = transactionEngine.Received("PrinterAlert").Task;
        // Alert id 3 is not among the template's alert ids, so only the second trap gives an alert.
        agent.SendTrap(trapPort, SnmpDefinitions.AlertEnterprise, new Variable(new ObjectIdentifier("1.3.6.1.4.1.10642.1.1"), new Integer32(3)),
            new Variable(new ObjectIdentifier("1.3.6.1.4.1.10642.1.2"), new OctetString("Paper low")));
        // The pause lets the first trap be handled before the second. An alert wrongly raised for
        // id 3 would then be the one received and fail the asserts.
        await Task.Delay(500);
        agent.SendTrap(trapPort, SnmpDefinitions.AlertEnterprise, new Variable(new ObjectIdentifier("1.3.6.1.4.1.10642.1.1"), new Integer32(7)),
            new Variable(new ObjectIdentifier("1.3.6.1.4.1.10642.1.2"), new OctetString("Head open")));

        var resource = JsonNode.Parse((await adapter.Await(alert, Wait)).inputNgJson)!["body"]!["Resource"]!;
        // alert-id comes from the "code" binding, which is variable index 0 of the trap.
        Assert.Equal("7", resource["alert-id"]!.GetValue<string>());
        Assert.Equal("Head open", resource["alert-level-text"]!.GetValue<string>());
    }

    private static InputNG DeviceAction(string messageId, uint transactionId, JsonNode resource) =>
        new(messageId) { TransactionId = transactionId, ApiId = SnmpDefinitions.ApiId, ApiInstanceId = "127.0.0.1", DeviceId = "XXRBJ191800123", Resource = resource };

    /// <summary>
    /// Starts the adapter against a transaction engine and initializes the definitions with the agent registered.
    /// </summary>
    private async Task<(TransactionEngineStub, SnmpAdapterHost)> StartWithAgentAsync(SnmpAgent agent, int trapPort)
    {
        int port = SnmpAdapterHost.FreePort();
        var transactionEngine = new TransactionEngineStub(certs, port);
        SnmpAdapterHost.WriteSettings(certs, port);
        var adapter = SnmpAdapterHost.Start();
        await adapter.Await(transactionEngine.AdapterInfo, Wait);

        // This registers the stub as the management server boss before the protocol is
        // initialized.
        var boss = await adapter.Await(transactionEngine.Send(new InputNG("SyncManagementServersList") { TransactionId = 1, Resource = new JsonObject { ["ManagementServerBoss"] = $"127.0.0.1:{port}" } }), Wait);
        Assert.Equal("Success", boss.mid);
        // ApiKey is the agent's read community and ApiSecret is used for sets. Port is the agent's
        // live UDP port.
        var settings = new SnmpSettings { ApiIpAddress = "127.0.0.1", ApiKey = agent.ReadCommunity, ApiSecret = "private", Port = agent.Port, TrapPort = trapPort };
        var initialized = await adapter.Await(transactionEngine.Send(new InputNG("InitializeProtocol4") { TransactionId = 2, ApiId = SnmpDefinitions.ApiId, Resource = SnmpDefinitions.InitializeResource(settings) }), Wait);
        Assert.True(initialized.mid == "Success", initialized.inputNgJson + adapter.Output);
        return (transactionEngine, adapter);
    }

    /// <summary>
    /// Every test may write settings, so Home is removed after each one.
    /// </summary>
    public void Dispose() => SnmpAdapterHost.DeleteSettings();
}
