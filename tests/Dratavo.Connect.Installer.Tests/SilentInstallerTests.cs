using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Text;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.LocalSettings;
using Xunit;

namespace Dratavo.Connect.Installer.Tests;

// 177: the silent installer run as a program, the way an operator starts it.
public class SilentInstallerTests
{
    private static (int ExitCode, string Output) Run(params string[] args) => RunIn(AppContext.BaseDirectory, args);

    /// <summary>
    /// Starts the installer dll through dotnet, as an operator would, and returns stdout followed
    /// by stderr.
    /// </summary>
    private static (int ExitCode, string Output) RunIn(string programDirectory, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(programDirectory, "Dratavo.Connect.SilentInstaller.dll"));
        args.ToList().ForEach(start.ArgumentList.Add);
        using var process = Process.Start(start)!;
        // Stderr is drained asynchronously while stdout is read, so a full stderr pipe cannot
        // stall the child while stdout is being read.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd() + error.Result;
        // Fails the test if the installer has not exited within 60 seconds.
        Assert.True(process.WaitForExit(60_000));
        return (process.ExitCode, output);
    }

    [Fact]
    public void HelpPrintsTheVerbs()
    {
        var (_, output) = Run("-help");

        foreach (var verb in new[] { "-newadmin <username> <password>", "-newapiclient <clientId> <clientSecret>", "-renamepa <REST | SNMP | ONVIF | MQTT | MQTTRPC> <newName>", "-msConfigOverride-aaaaa.bbbbb=xxxxx", "-help" })
        {
            Assert.Contains(verb, output);
        }
    }

    [Fact]
    public void InstallWithoutRightsOrPayloadStopsWithItsMessage()
    {
        var (exitCode, output) = Run();

        Assert.NotEqual(0, exitCode);
        // Without root the rights check answers; with root the run gets as far as looking for the
        // payload in its own dll.
        Assert.Contains(Environment.IsPrivilegedProcess ? "Could not find useable payload within Dratavo.Connect.SilentInstaller.dll" : "Please run as root or user with sudo priviledge", output);
    }

    [Fact]
    public void RenamePaWritesTheNewNameIntoTheAdapterSettings()
    {
        // The rename needs root, so an unprivileged run can only check the refusal.
        if (!Environment.IsPrivilegedProcess)
        {
            Assert.Contains("Please run as root", Run("-renamepa", "MQTT", "Line 3").Output);
            return;
        }

        // The program with its own InstallerConfig.xml naming a test adapter folder, and a payload
        // assembly (build info only) given as the first argument.
        var work = Directory.CreateTempSubdirectory("silent-installer-").FullName;
        // A unique component name keeps this test's adapter settings apart from any real
        // adapter's.
        var component = "Protocols.Stacks.Mqtt.Test" + Guid.NewGuid().ToString("N");
        var settingsFile = Paths.GetPathForAppConfigJson(component);
        try
        {
            var program = Path.Combine(work, "program");
            CopyDirectory(AppContext.BaseDirectory, program);
            File.WriteAllText(Path.Combine(program, "InstallerConfig.xml"), $"""
                <InstallerConfig>
                  <InstallerSettings>
                    <add key="OverallMode" value="Install" />
                    <add key="RootCertificateMode" value="GenerateNew" />
                    <add key="PerformanceProfile" value="Small" />
                    <add key="SQLServerHost" value="127.0.0.1" />
                  </InstallerSettings>
                  <Service ServiceName="SOTICONNECTPAMQTT" Path="Mqtt/Mqtt" AppSettingsDestinationPath="{component}" Install="false" />
                </InstallerConfig>
                """);
            var payload = Path.Combine(work, "payload");
            Directory.CreateDirectory(payload);
            // The build info is key=value lines; the resources assembly needs no build info, so it
            // gets an empty one.
            WritePayloadAssembly(Path.Combine(payload, "DRATAVO Connect Installer.dll"), "VersionNumber=2026.1.0\nBuildNumber=1");
            WritePayloadAssembly(Path.Combine(payload, "Dratavo.Connect.Installer.Resources.Main.dll"), "");
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFile)!);
            File.WriteAllText(settingsFile, """{ "AppSettings": { "componentId": "pa-1" } }""");

            // Relative to the program folder: a first argument starting with "/" would be read as an option.
            var (exitCode, output) = RunIn(program, "../payload/DRATAVO Connect Installer.dll", "-renamepa", "MQTT", "Line 3");

            // The output becomes the failure message, so a non-zero exit shows what the installer
            // printed.
            Assert.True(exitCode == 0, output);
            Assert.Equal("Line 3", JsonNode.Parse(File.ReadAllText(settingsFile))!["AppSettings"]!["oneTimeInitSettings"]!["overridePaName"]!.ToString());
        }
        finally
        {
            Directory.Delete(work, true);
            Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(settingsFile))!, true);
        }
    }

    private static void CopyDirectory(string source, string target)
    {
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(target, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            // No overwrite: the target folder is freshly created, so every file is copied once.
            File.Copy(file, copy);
        }
    }

    /// <summary>An assembly whose only content is the BuildInfo.txt resource the installer reads.</summary>
    private static void WritePayloadAssembly(string path, string buildInfo)
    {
        // Spaces in the file name become dots in the assembly name.
        var builder = new PersistedAssemblyBuilder(new AssemblyName(Path.GetFileNameWithoutExtension(path).Replace(' ', '.')), typeof(object).Assembly);
        builder.DefineDynamicModule("Payload");
        var metadata = builder.GenerateMetadata(out var il, out var fieldData);
        var resources = new BlobBuilder();
        var content = Encoding.UTF8.GetBytes(buildInfo);
        // The offset is taken before the length and bytes are written, so it points at this
        // resource's 4-byte length prefix.
        metadata.AddManifestResource(ManifestResourceAttributes.Public, metadata.GetOrAddString("Payload.BuildInfo.txt"), default, (uint)resources.Count);
        resources.WriteInt32(content.Length);
        resources.WriteBytes(content);
        var pe = new BlobBuilder();
        // A library header: the assembly has no entry point and is only read for its resource.
        new ManagedPEBuilder(PEHeaderBuilder.CreateLibraryHeader(), new MetadataRootBuilder(metadata), il, fieldData, managedResources: resources).Serialize(pe);
        File.WriteAllBytes(path, pe.ToArray());
    }
}
