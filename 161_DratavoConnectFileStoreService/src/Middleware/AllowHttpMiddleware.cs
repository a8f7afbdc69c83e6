/*
 * Gates requests by transport: HTTPS requests always continue down the pipeline, while plain HTTP
 * ones get 403 and "Error" unless allowed.
 */
using Microsoft.AspNetCore.Http;

namespace Dratavo.Connect.FileStoreService.Middleware;

public class AllowHttpMiddleware
{
    private readonly RequestDelegate _next;
    public readonly string[] EndpointsToAllow = ["root-download"];

    public AllowHttpMiddleware(RequestDelegate next) => _next = next;

    public async Task Invoke(HttpContext context)
    {
        if (context.Request.IsHttps)
        {
            await _next(context);
            return;
        }

        // Case-sensitive substring match, so any path containing "root-download" anywhere passes
        // over HTTP.
        if (EndpointsToAllow.Any(context.Request.Path.Value!.Contains))
        {
            await _next(context);
            return;
        }

        context.Response.StatusCode = 403;
        await context.Response.WriteAsync("Error");
    }
}
