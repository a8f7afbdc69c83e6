using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.LoggingService.Client.Buffer;
using Dratavo.Connect.LoggingService.Serialization.Binary;
using Serilog.Events;
using Serilog.Parsing;
using Xunit;

namespace Dratavo.Connect.LoggingService.Api.Tests;

public sealed class UploadTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own folder and Dispose removes
    /// it.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "ls-upload-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(dir))
        {
            Directory.Delete(dir, true);
        }
    }

    /// <summary>A pending log file as the logging client (049) writes it: MessagePack entries, deflated.</summary>
    private string ClientLogFile()
    {
        // Writes one Warning event from user "alice" with DeviceId dev-7; Single asserts that the
        // compress step left exactly one archive.
        var buffer = new LogBufferFile(Path.Combine(dir, "LogBuffer.bin"), new DeflateFileCompressor(), new MessagePackLogFileSerializer());
        buffer.Open();
        var template = new MessageTemplateParser().Parse("Device {DeviceId} offline");
        buffer.Append(new LogEvent(DateTimeOffset.UtcNow, LogEventLevel.Warning, null, template, [new LogEventProperty("DeviceId", new ScalarValue("dev-7"))]), "alice");
        buffer.CompressIntoFile();
        buffer.Close();
        return Directory.GetFiles(dir, "*.zip").Single();
    }

    [Fact]
    public async Task UploadedClientLogFileIsStoredAndAnswersCurrentLevel()
    {
        await using var host = await LoggingServiceHost.StartAsync(new TestLogDatabase { LogLevel = "INFO" });
        await using var file = File.OpenRead(ClientLogFile());

        // The upload answers with the level currently stored in the database.
        Assert.Equal("INFO", await host.Client.UploadLogFileAsync(file));

        var entry = Assert.Single(host.Database.InsertedLogs);
        // The string property is rendered with quotes, as Serilog does for string values.
        Assert.Equal("Device \"dev-7\" offline", entry.Message);
        Assert.Equal("dev-7", entry.DeviceId);
        Assert.Equal("alice", entry.UserName);
    }

    [Fact]
    public async Task UploadedEntriesAreForwardedToSyslogWithTheMessageTemplate()
    {
        // Bound before the host starts, because its port goes into the syslog configuration.
        using var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var database = new TestLogDatabase
        {
            SyslogConfig = new SyslogConfig
            {
                Enabled = true,
                SyslogProtocol = SyslogProtocol.UDP,
                ServerAddress = "127.0.0.1",
                ServerPort = ((IPEndPoint)listener.Client.LocalEndPoint!).Port,
                SyslogMessageFormat = SyslogMessageFormat.RFC_5424,
                MessageTemplate = "%LogSeverity% %DeviceId% by %Username%: %Message%",
            },
        };
        await using var host = await LoggingServiceHost.StartAsync(database);
        await using var file = File.OpenRead(ClientLogFile());

        await host.Client.UploadLogFileAsync(file);

        var text = Encoding.UTF8.GetString((await listener.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10))).Buffer);
        // The placeholders are replaced by the entry's level name, device id, user name and
        // rendered message.
        Assert.EndsWith("Warning dev-7 by alice: Device \"dev-7\" offline", text);
    }

    [Fact]
    public async Task NonMultipartUploadIsRefusedAndOtherPartsAreSkipped()
    {
        await using var host = await LoggingServiceHost.StartAsync();

        var plain = await host.Http.PostAsync("api/logs/upload", new StringContent("not a form"));
        var textPart = new MultipartFormDataContent { new StringContent("not a log file") };
        var skipped = await host.Http.PostAsync("api/logs/upload", textPart);

        // A body that is not multipart gives 500. A multipart body whose part is not a file is
        // accepted and stores nothing.
        Assert.Equal(HttpStatusCode.InternalServerError, plain.StatusCode);
        Assert.True(skipped.IsSuccessStatusCode);
        Assert.Empty(host.Database.InsertedLogs);
    }
}
