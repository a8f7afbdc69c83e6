/*
 * Sends a file download whose body a caller-supplied callback writes straight to the response
 * stream. ExecuteResultAsync enables synchronous IO when that feature is present. It then hands
 * off to an executor built on FileResultExecutorBase, which sets the content type and
 * download-name headers before passing the response body to the callback.
 */
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
namespace Dratavo.Connect.ManagementServer.Utilities;

/// <summary>
/// Custom action result that streams file content using a callback method.
/// </summary>
public class FileStreamCallbackResult : FileResult
{
    private readonly Func<Stream, Task> asyncStreamHandler;

    public FileStreamCallbackResult(string contentType, string fileDownloadName, Func<Stream, Task> asyncStreamHandler) : base(contentType)
    {
        FileDownloadName = fileDownloadName;
        this.asyncStreamHandler = asyncStreamHandler;
    }

    public override Task ExecuteResultAsync(ActionContext context)
    {
        var loggerFactory = context.HttpContext.RequestServices.GetRequiredService<Microsoft.Extensions.Logging.ILoggerFactory>();

        // Set AllowSynchronousIO to True to avoid '500 internal server error' errors
        var syncIOFeature = context.HttpContext.Features.Get<IHttpBodyControlFeature>();
        if (syncIOFeature != null)
        {
            syncIOFeature.AllowSynchronousIO = true;
        }

        var executor = new FileStreamCallbackExecutor(loggerFactory);
        return executor.Execute(context, this);
    }

    private class FileStreamCallbackExecutor(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        :
            FileResultExecutorBase(CreateLogger<FileStreamCallbackExecutor>(loggerFactory))
    {
        public async Task Execute(ActionContext context, FileStreamCallbackResult result)
        {
            // No file length, no range processing, no last-modified date and no entity tag are
            // given, so no Content-Length or range headers are derived, and the body is written
            // whatever this returns.
            SetHeadersAndLog(context, result, null, false, null, null);

            // The callback owns the whole body, and the request finishes only after its task
            // completes.
            await result.asyncStreamHandler(context.HttpContext.Response.Body).ConfigureAwait(false);
        }
    }
}
