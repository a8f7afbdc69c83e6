using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Dratavo.Connect.FileStoreService.ErrorHandling;

namespace Dratavo.Connect.FileStoreService.Tests;

/// <summary>
/// Shares one FileStoreHost, and so one storage folder, with the other tests in its collection;
/// xUnit runs tests in a collection one after another.
/// </summary>
[Collection(nameof(FileStoreHost))]
public class UploadTests(FileStoreHost host)
{
    private async Task<HttpResponseMessage> UploadAsync(string purpose, HttpContent content)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, $"upload?filePurpose={purpose}") { Content = content };
        request.Headers.Authorization = FileStoreHost.Bearer(host.TokenCertificate);
        return await host.Https.SendAsync(request);
    }

    private static MultipartFormDataContent Form(string fileName, byte[] bytes)
    {
        return new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", fileName } };
    }

    [Fact]
    public async Task Upload_WritesTheFileAsTokenInThePurposeFolder_ThenStopsAtTheDatabase()
    {
        var bytes = Encoding.UTF8.GetBytes("firmware image 1.2.3");

        var response = await UploadAsync("Firmware", Form("printer fw.bin", bytes));

        // The 500 comes from the database step, after the file is already written, so exactly one
        // file stays on disk.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal(ErrorCode.InternalServerError, (await response.Content.ReadFromJsonAsync<ErrorView>()).ErrorCode);
        var stored = Assert.Single(Directory.GetFiles(Path.Combine(host.StorageFolder, "Firmware")));
        // The stored name is a 36-character GUID plus the uploaded extension; "printer fw.bin"
        // itself is not kept.
        Assert.Matches("^[0-9a-f-]{36}\\.bin$", Path.GetFileName(stored));
        Assert.Equal(bytes, File.ReadAllBytes(stored));
    }

    [Fact]
    public async Task Upload_OfAKeyFile_IsStoredEncrypted()
    {
        var bytes = Encoding.UTF8.GetBytes("not really a pfx, but named like one");

        await UploadAsync("Certificate", Form("device.pfx", bytes));

        var stored = Directory.GetFiles(Path.Combine(host.StorageFolder, "Certificate")).Single();
        // Only the .pfx name triggers encryption here, since the content is plain text.
        Assert.NotEqual(bytes, File.ReadAllBytes(stored));
        await using var file = File.OpenRead(stored);
        // The cast assumes DecryptFromStreamAsync hands back a MemoryStream.
        var decrypted = (MemoryStream)await host.DataProtector.DecryptFromStreamAsync(file);
        Assert.Equal(bytes, decrypted.ToArray());
    }

    [Theory]
    [InlineData("not multipart")]
    [InlineData("two files")]
    [InlineData("empty file")]
    public async Task Upload_RejectsABadForm_WithoutWritingAnything(string form)
    {
        HttpContent content = form switch
        {
            "not multipart" => new ByteArrayContent([1, 2, 3]) { Headers = { ContentType = new MediaTypeHeaderValue("application/octet-stream") } },
            "two files" => new MultipartFormDataContent { { new ByteArrayContent([1]), "a", "a.txt" }, { new ByteArrayContent([2]), "b", "b.txt" } },
            _ => Form("empty.txt", []),
        };

        var response = await UploadAsync("Configuration", content);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // An empty file has its own code; the other two bad forms share InvalidMultipartForm.
        var expected = form == "empty file" ? ErrorCode.EmptyOrMissingFileContent : ErrorCode.InvalidMultipartForm;
        Assert.Equal(expected, (await response.Content.ReadFromJsonAsync<ErrorView>()).ErrorCode);
        // Validation fails before the purpose folder is even created.
        Assert.False(Directory.Exists(Path.Combine(host.StorageFolder, "Configuration")));
    }
}
