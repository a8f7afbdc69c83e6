using System;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.FileStoreService.Services.FileManagement;

namespace Dratavo.Connect.FileStoreService.Helpers;

/// <summary>
/// Lets a caller (the management server forwarding a request) choose the base of the download
/// links in the response through the fs-override-baseDownloadUrl header.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class FileUrlOverrideAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        if (context.HttpContext.Request.Headers.TryGetValue(FileStoreHeaders.OverrideFileBaseUrl, out var baseUrl) && !string.IsNullOrWhiteSpace(baseUrl))
        {
            context.HttpContext.RequestServices.GetRequiredService<IFileUrlOverrideService>().OverrideBaseDownloadUrl(baseUrl.ToString());
        }
    }
}
