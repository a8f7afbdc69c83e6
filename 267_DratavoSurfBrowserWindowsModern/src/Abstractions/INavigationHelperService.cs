using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Url and domain helpers used for navigation, caching and routing decisions.
    /// </summary>
    public interface INavigationHelperService
    {
        bool IsUrl(string text);

        string GetDomain(string url);

        List<string> GetDomains(List<string> urlList);

        /// <summary>
        /// True when the url's host is one of the hosts or domains in the list (subdomains included).
        /// </summary>
        bool IsUrlInTheList(ISet<string> urlList, string url);
    }
}
