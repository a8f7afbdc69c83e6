using System.Net;
using System.Net.Sockets;
using System.Text;
using Dratavo.Connect.Protocols.Stacks.Rest;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Xunit;

namespace Dratavo.Connect.Protocols.Rest.Tests;

/// <summary>
/// Downloading a file from a device (FileFromDeviceDownloader): the file is handed on in chunks of the configured
/// buffer size, and the chunks of a text file together hold the device's text.
/// </summary>
public class FileDownloadTests
{
    [Fact]
    public async Task ATextFileWhoseChunkEndsInsideACharacterArrivesWhole()
    {
        // Chunks of 1 KB: the two bytes of the 'é' lie on both sides of the first chunk's end.
        var text = new string('a', 1023) + "é" + new string('b', 100);
        var port = FreePort();
        using var device = new HttpListener();
        device.Prefixes.Add($"http://127.0.0.1:{port}/");
        device.Start();
        var serve = Task.Run(async () =>
        {
            var context = await device.GetContextAsync();
            var body = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });

        var downloader = new FileFromDeviceDownloader(new FileDownloadFromDeviceSettings { MaxBufferSizeKb = 1 });
        var result = await downloader.DownloadAsync($"http://127.0.0.1:{port}/printer.log", new RestSettings(), AuthorizationType.Basic, new ReqRespDefinition(), CancellationToken.None);
        Assert.False(result.IsError, result.Message);

        var received = new StringBuilder();
        await foreach (var chunk in result.Chunks)
        {
            received.Append(chunk.Content);
        }
        await result.DisposeAsync();
        await serve.WaitAsync(TimeSpan.FromSeconds(5));

        Assert.Equal(text, received.ToString());
    }

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
