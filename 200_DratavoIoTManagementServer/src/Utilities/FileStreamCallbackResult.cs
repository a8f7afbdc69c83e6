using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    /// <summary>
    /// Utility for handling file streaming.
    /// This is required becuase FileStreamResult calls AllowSynchronousIO = false, which disables some usefull behavior.
    /// </summary>
    public class FileStreamCallbackResult : FileResult
    {
        private readonly Func<System.IO.Stream, Task> asyncStreamHandler;

        /// <param name="fileDownloadName"> Name of the file to display in content disposition header. Leave null to not include the header. </param>
        /// <param name="asyncStreamHandler"> Function that takes a stream and completes writing to that stream. Ex. (stream => fileMemoryStream.WriteTo(stream)) </param>
        public FileStreamCallbackResult(
            string contentType,
            string fileDownloadName,
            Func<System.IO.Stream, Task> asyncStreamHandler) : base(contentType)
        {
            FileDownloadName = fileDownloadName;
            this.asyncStreamHandler = asyncStreamHandler;
        }

        /// <summary>
        /// Synchronous IO is turned on before the handler runs, so handlers that write
        /// synchronously to the response body can work. This is skipped when the server exposes no
        /// body-control feature.
        /// </summary>
        public override Task ExecuteResultAsync(ActionContext context)
        {
            var loggerFactory = context.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>();
            var bodyControlFeature = context.HttpContext.Features.Get<IHttpBodyControlFeature>();
            if (bodyControlFeature != null)
            {
                bodyControlFeature.AllowSynchronousIO = true;
            }
            var executor = new FileStreamCallbackExecutor(loggerFactory);
            return executor.Execute(context, this);
        }

        
        /// <summary>
        /// Private executor that extends FileResultExecutorBase to write our stream 
        /// </summary>
        private class FileStreamCallbackExecutor : FileResultExecutorBase
        {
            public FileStreamCallbackExecutor(ILoggerFactory loggerFactory)
                : base(CreateLogger<FileStreamCallbackExecutor>(loggerFactory)) { }

            public async Task Execute(ActionContext context, FileStreamCallbackResult result)
            {
                // Headers, including content disposition when a download name is given, are set
                // here with no length and no range support. They must be set before the handler
                // writes, because the response starts with the first write.
                SetHeadersAndLog(context, result, null, false);
                
                // The response has not started at this point. The asyncStreamHandler should start it since
                // the headers can't be changed after this is called.
                await result.asyncStreamHandler(context.HttpContext.Response.Body).ConfigureAwait(false);
            }
        }
    }
}
