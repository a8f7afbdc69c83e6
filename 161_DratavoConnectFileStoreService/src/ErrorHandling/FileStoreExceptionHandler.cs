using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Serilog;
using Dratavo.Connect.FileStoreService.ErrorHandling.Exceptions;

namespace Dratavo.Connect.FileStoreService.ErrorHandling;

/// <summary>
/// Turns an exception that escapes a request into a JSON ErrorView, with the HTTP status picked by
/// exception type (500 for anything that is not a BaseException).
/// </summary>
public static class FileStoreExceptionHandler
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(FileStoreExceptionHandler));

    public static IApplicationBuilder UseConnectExceptionHandler(this IApplicationBuilder app)
    {
        // Every exception that escapes the later middleware and the controllers is answered by
        // Handle.
        return app.UseExceptionHandler(x => x.Run(Handle));
    }

    private static async Task Handle(HttpContext context)
    {
        // With no exception feature or a non-BaseException error, the answer stays 500 with
        // InternalServerError.
        var errorView = new ErrorView { ErrorCode = ErrorCode.InternalServerError };
        var statusCode = HttpStatusCode.InternalServerError;

        var error = context.Features.Get<IExceptionHandlerFeature>()?.Error;
        if (error is BaseException fileStoreException)
        {
            errorView.ErrorCode = fileStoreException.ErrorCode;
            errorView.Parameter = fileStoreException.Parameter;
            // Other BaseException types keep their own error code but answer 500.
            statusCode = fileStoreException switch
            {
                EntityNotFoundException => HttpStatusCode.NotFound,
                InvalidArgumentException or InvalidStateException => HttpStatusCode.BadRequest,
                _ => HttpStatusCode.InternalServerError
            };
        }

        // Logged at Error level even when the answer is 404 or 400.
        Log.Error(error, "An error occured for request:'{Request}' error code {ErrorCode}", context.Request.GetDisplayUrl(), errorView.ErrorCode);
        context.Response.StatusCode = (int)statusCode;
        await context.Response.WriteAsJsonAsync(errorView);
    }
}
