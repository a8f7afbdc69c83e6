/*
 * Serves the UI's main bundle gzip-compressed from an in-memory copy and passes every other
 * request on. Requests for .js and .css files first get a long-lived immutable cache header. A
 * request for main.<lowercase letters or digits>.js from a client accepting gzip is compressed
 * from the web root once, cached, and written directly, ending the pipeline. The middleware
 * instance and its cache are shared across requests, so a semaphore serializes building and
 * writing the cached bytes.
 */
using System.IO.Compression;
using System.Reflection;
using System.Text.RegularExpressions;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.OwinMiddleware;

internal class StaticFileMiddleware
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

    private readonly RequestDelegate next;

    public StaticFileMiddleware(RequestDelegate next) => this.next = next;

    /// <summary>
    /// Guards mainBytesCompressed and currentlyCompressedFileName together; the cache holds one
    /// entry, so a request for a different main file name replaces it.
    /// </summary>
    private readonly SemaphoreSlim mainBytesSemaphore = new(1, 1);
    private byte[] mainBytesCompressed;
    private string currentlyCompressedFileName = "";

    public async Task Invoke(HttpContext context)
    {
        var reqPath = context.Request.Path.Value;

        // A null path matches neither ending and falls through to the next middleware.
        if (new[] { ".js", ".css" }.Any(ending => reqPath?.EndsWith(ending, StringComparison.OrdinalIgnoreCase) ?? false))
        {
            context.Response.Headers.TryAdd("Cache-Control", "public, max-age=31536000, immutable");

            // this is a pretty special case for just serving the UI. We serve a precompressed main.*.js together with the correct header to enable running browsers to immediately use the file
            if (context.Request.Headers.AcceptEncoding.ToString().Contains("gzip") && Regex.IsMatch(reqPath, @"^/main\.[a-z0-9]+\.js\z", RegexOptions.None, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs)))
            {
                reqPath = reqPath[1..]; // remove leading slash
                
                var filePath = Path.Combine(MSParameterInfo.WebServerRoot, reqPath);

                context.Response.Headers.Add("Content-Encoding", "gzip");
                context.Response.ContentType = "text/javascript";
                await mainBytesSemaphore.WaitAsync();

                try
                {
                    if (mainBytesCompressed == null || currentlyCompressedFileName != reqPath)
                    {
                        Log.Debug("compressing and caching {ReqPath}", reqPath);
                        await using var sourceStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                        await using var compressedStream = new MemoryStream();
                        await using var gzipStream = new GZipStream(compressedStream, CompressionMode.Compress);
                        await sourceStream.CopyToAsync(gzipStream);
                        // Closing the gzip stream flushes the final compressed block before
                        // ToArray reads the buffer.
                        gzipStream.Close();
                        
                        mainBytesCompressed = compressedStream.ToArray();
                        currentlyCompressedFileName = reqPath;
                    }

                    await context.Response.Body.WriteAsync(mainBytesCompressed);
                }
                finally
                {
                        // Released in finally so a failed file read does not block later requests.
                        mainBytesSemaphore.Release();
                }

                return;
            }
        }

        await next(context);
    }
}
