using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// Applies the url filtering settings of the payload: allowed urls always open, blocked urls
    /// never do, and any other url is blocked when the web filter service puts it in a blocked
    /// category. Without settings, or with filtering off, every url is allowed.
    /// </summary>
    internal sealed class UrlFilteringService : IUrlFilteringService
    {
        private const string ClassName = nameof(UrlFilteringService);
        private readonly ISurfPayloadService _surfPayloadService;
        private readonly INavigationHelperService _navigationHelperService;
        private readonly ICategoryService _categoryService;
        private readonly ITraceLogger _logger;

        public UrlFilteringService(ISurfPayloadService surfPayloadService, INavigationHelperService navigationHelperService, ICategoryService categoryService, ITraceLogger logger)
        {
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            _navigationHelperService = navigationHelperService ?? throw new ArgumentNullException(nameof(navigationHelperService));
            _categoryService = categoryService ?? throw new ArgumentNullException(nameof(categoryService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<bool> IsUrlAllowedAsync(string url)
        {
            var settings = _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.UrlFilteringSettings;
            // Pages of the browser itself (surf://, about:) are no web urls and are not filtered.
            if (settings == null || !settings.Enabled || !_navigationHelperService.IsUrl(url))
            {
                return true;
            }

            if (_navigationHelperService.IsUrlInTheList(new HashSet<string>(settings.AllowedUrls ?? new List<string>()), url))
            {
                return true;
            }

            if (_navigationHelperService.IsUrlInTheList(new HashSet<string>(settings.BlockedUrls ?? new List<string>()), url))
            {
                _logger.Info($"{ClassName} {url} is blocked by the url list.");
                return false;
            }

            if (settings.BlockedCategories == null || settings.BlockedCategories.Count == 0)
            {
                return true;
            }

            var (categories, _) = await _categoryService.GetCategories(url);
            var blockedCategory = categories?.FirstOrDefault(category => settings.BlockedCategories.Contains(category, StringComparer.OrdinalIgnoreCase));
            if (blockedCategory != null)
            {
                _logger.Info($"{ClassName} {url} is blocked by its category {blockedCategory}.");
                return false;
            }

            return true;
        }
    }
}
