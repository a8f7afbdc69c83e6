/*
 * Resolves a URL to its web-filter categories, serving them from a local cache keyed by host name
 * and otherwise asking a remote URL service, then caching the answer. GetCategories reduces the
 * URL to a host and checks the category provider. Only on a miss does it go through
 * GetCategoriesForUrl and MakeApiCallAndGetResponse, which builds the request body from the
 * payload configuration. ClearExpiredCategories uses the same request path against the
 * configuration endpoint to learn the retain period before pruning the cache. Error codes from the
 * service are logged and passed back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Model;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services;

internal sealed class CategoryService : ICategoryService
{
    /// <summary>
    /// Cached in place of an empty category list, so a host the service returned with no categories
    /// is still stored and later hits return ["uncategorized"].
    /// </summary>
    private const string NotAvaialbleString = "uncategorized";

    private const string ClassName = "CategoryService";

    /// <summary>
    /// Static, so every instance in the process sends the same device id; a new GUID is made each
    /// time the type is loaded.
    /// </summary>
    private static readonly string _deviceId = Guid.NewGuid().ToString();

    private readonly ISurfPayloadService _surfPayloadService;

    private readonly ICategoryProvider _categoryProvider;

    private readonly IHttpClientFactory _httpClientFactory;

    private readonly ITraceLogger _logger;

    public CategoryService(
        ISurfPayloadService surfPayloadService,
        ICategoryProvider categoryProvider,
        IHttpClientFactory httpClientFactory,
        ITraceLogger traceLogger)
    {
        CommonUtils.ValidateParam(surfPayloadService, nameof(surfPayloadService));
        CommonUtils.ValidateParam(categoryProvider, nameof(categoryProvider));
        CommonUtils.ValidateParam(httpClientFactory, nameof(httpClientFactory));
        CommonUtils.ValidateParam(traceLogger, nameof(traceLogger));

        _surfPayloadService = surfPayloadService;
        _categoryProvider = categoryProvider;
        _httpClientFactory = httpClientFactory;
        _logger = traceLogger;
    }

    public async Task<(List<string>, CategoryErrorCodes)> GetCategories(string url)
    {
        CommonUtils.ValidateParam(url, nameof(url));
        _logger.Debug($"{ClassName} Categories will be return for url {url}");

        string? hostName;
        try
        {
            var uri = new Uri(url);
            hostName = uri.Host;
            hostName = hostName.StartsWith("www.") ? hostName.Substring(4) : hostName;
        }
        catch (UriFormatException)
        {
            _logger.Debug($"{ClassName} Unable to retrieve hostname for url {url}");
            throw;
        }

        // A non-null result is the comma-separated string stored earlier by AddCategories. Empty
        // parts are dropped and the rest trimmed, e.g. "news, sports,,tech" becomes ["news",
        // "sports", "tech"].
        var categories = _categoryProvider.GetCategories(hostName);
        if (categories != null)
        {
            _logger.Debug($"{ClassName} Found categories in database for hostname {hostName}");

            return (
            categories.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList(),
            CategoryErrorCodes.None);
        }

        var result = await this.GetCategoriesForUrl(url);
        var categoryModel = result.Item1;
        var categoryErrorCode = result.Item2?.ErrorCode;
        // No categories means the request failed or the service sent an error. The list is then
        // null, and the service's error code (or -1 when there is none) is converted with None as
        // the fallback.
        if (categoryModel?.Categories == null)
        {
            return (null, CommonUtils.EnumTryParse(categoryErrorCode ?? -1, CategoryErrorCodes.None));
        }

        // Joined with ", " so the cached form splits back into the same items on a later hit.
        categories = string.Join(", ", categoryModel.Categories);

        // An empty list is cached as NotAvaialbleString, but this call still returns the empty
        // list.
        categories = !string.IsNullOrWhiteSpace(categories) ? categories : NotAvaialbleString;

        _logger.Debug($"{ClassName} Fetched categories for hostname {hostName} are {categories}");
        _categoryProvider.AddCategories(hostName, categories);

        return (categoryModel.Categories, CategoryErrorCodes.None);
    }

    /// <summary>
    /// Callers cannot await this method. The cache is left untouched when the configuration request
    /// yields nothing.
    /// </summary>
    public async void ClearExpiredCategories()
    {
        var (urlFilterConfiguration, errorModel) = await this.GetUrlFilterConfiguration();

        if (urlFilterConfiguration != null)
        {
            _categoryProvider.ClearExpiredCategories(urlFilterConfiguration.RetainPeriod);
        }
        else
        {
            _logger.Error($"{ClassName} Unable to fetch url filter configuration");
        }
    }

    private static Dictionary<string, string> GetRequestHeaders()
    {
        return new Dictionary<string, string>
        {
            { "Connection", "Keep-Alive" }
        };
    }

    private async Task<(UrlStatus?, CategoryErrorModel?)> GetCategoriesForUrl(string url)
    {
        // The URL travels in the request body, not in the endpoint path.
        var (categoriesModel, errorModel) = await this.MakeApiCallAndGetResponse<UrlStatus>("urlstatuses/url", url);
        return (categoriesModel, errorModel);
    }

    private async Task<(UrlFilterConfiguration?, CategoryErrorModel?)> GetUrlFilterConfiguration()
    {
        // No URL is passed, so the body carries only the device and registration fields.
        var (configurationModel, configurationErrorModel) = await this.MakeApiCallAndGetResponse<UrlFilterConfiguration>("configuration");
        return (configurationModel, configurationErrorModel);
    }

    private UrlFilterRequestBody GetUrlFilterRequestBody(string? url = null)
    {
        var urlFilteringSettings = _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.UrlFilteringSettings;
        if (urlFilteringSettings == null)
        {
            // Names the first missing level of the configuration. The exception is caught in
            // MakeApiCallAndGetResponse, so callers see (null, null).
            var exceptionMessage = _surfPayloadService.GetPayloadConfig() == null ? "Unable to get payload config" : _surfPayloadService.GetPayloadConfig().CvPayloadList == null ? "CvPayloadList is null" : "Url filter setting is null";
            _logger.Error($"{ClassName} {exceptionMessage}.");
            throw new NullReferenceException($"{exceptionMessage}.");
        }

        UrlFilterRequestBody urlFilterRequest = new UrlFilterRequestBody
        {
            DeviceId = _deviceId,
            AgentVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString(),
            RegistrationCode = urlFilteringSettings.RegCode,
            InstallationId = urlFilteringSettings.InstallationId
        };

        // Url stays unset for the configuration request.
        if (url != null)
        {
            urlFilterRequest.Url = url;
        }

        return urlFilterRequest;
    }

    private async Task<(TModel?, CategoryErrorModel?)> MakeApiCallAndGetResponse<TModel>(string apiEndPoint, string? url = null)
        where TModel : class
    {
        // A new client is made on each call. HttpClient rejects Timeout changes after its first
        // request, so the timeout is set right after creation.
        HttpClient client = _httpClientFactory.CreateClientForCategoryService();
        CommonUtils.AddHeadersToHttpClient(client, true, GetRequestHeaders());

        // HttpClient default timeout is 100s, setting it to 10 seconds
        client.Timeout = TimeSpan.FromSeconds(10);

        try
        {
            HttpResponseMessage response =
                await client.PostAsJsonAsync(apiEndPoint, GetUrlFilterRequestBody(url));

            (TModel? contentResult, CategoryErrorModel? errorModel) = await response.CheckAndDeserializeHttpResponse<TModel, CategoryErrorModel>(true);
            // -1 stands for "no error code". Only a real code is logged; the error model is
            // returned either way.
            var errorCode = errorModel?.ErrorCode ?? -1;

            if (errorModel != null && errorCode != -1)
            {
                this.HandleErrorAndPrintLog(CommonUtils.EnumTryParse(errorCode, CategoryErrorCodes.None));
            }

            return (contentResult, errorModel);
        }
        catch (Exception e)
        {
            // Any failure is logged with the endpoint and ends as (null, null). This covers a
            // timeout, a network error and the missing-settings exception from
            // GetUrlFilterRequestBody.
            _logger.Error(
                string.Format(
                    "{0} Got exception while calling api. Api: {1}{2} error: {3}",
                    ClassName,
                    client.BaseAddress,
                    apiEndPoint,
                    e.Message));
        }

        return (null, null);
    }

    private void HandleErrorAndPrintLog(CategoryErrorCodes categoryErrorCode)
    {
        // None, and any code not listed here, logs nothing.
        switch (categoryErrorCode)
        {
            case CategoryErrorCodes.None:
                break;
            case CategoryErrorCodes.MissingParam:
                _logger.Error($"{ClassName} Missing mandatory parameter while updating web filter categories");
                break;
            case CategoryErrorCodes.InfoValid:
                this._logger.Error($"{ClassName} Web filter registration information is invalid");
                break;
            case CategoryErrorCodes.ServiceUnavailable:
                this._logger.Error($"{ClassName} URL service is not available");
                break;
            case CategoryErrorCodes.OrganisationDisabled:
                this._logger.Error($"{ClassName} URL service is disabled");
                break;
        }
    }
}
