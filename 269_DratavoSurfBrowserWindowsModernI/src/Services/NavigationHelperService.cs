using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <see cref="INavigationHelperService" />
    internal sealed class NavigationHelperService : INavigationHelperService
    {
        /// <summary>
        /// An absolute http(s) url, or a host name with a dot and no spaces ("example.com/path").
        /// </summary>
        public bool IsUrl(string text)
        {
            return TryGetUri(text, out _);
        }

        /// <summary>
        /// The host of the url in lower case without a leading "www."; null when it is no url.
        /// </summary>
        public string GetDomain(string url)
        {
            if (!TryGetUri(url, out var uri))
            {
                return null;
            }

            var host = uri.Host.ToLowerInvariant();
            return host.StartsWith("www.", StringComparison.Ordinal) ? host.Substring(4) : host;
        }

        public List<string> GetDomains(List<string> urlList)
        {
            return (urlList ?? new List<string>()).Select(GetDomain).Where(domain => !string.IsNullOrEmpty(domain)).Distinct().ToList();
        }

        /// <summary>
        /// Entries are hosts, domains ("*.example.com" too) or urls; a host matches an entry equal to
        /// it or to one of its parent domains, so "mail.example.com" is in a list with "example.com".
        /// </summary>
        public bool IsUrlInTheList(ISet<string> urlList, string url)
        {
            var host = GetDomain(url);
            if (urlList == null || string.IsNullOrEmpty(host))
            {
                return false;
            }

            foreach (var entry in urlList)
            {
                var domain = GetDomain(entry?.Trim().TrimStart('*', '.'));
                if (!string.IsNullOrEmpty(domain) && (host == domain || host.EndsWith("." + domain, StringComparison.Ordinal)))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool TryGetUri(string text, out Uri uri)
        {
            uri = null;
            if (string.IsNullOrWhiteSpace(text) || text.Trim().Contains(' '))
            {
                return false;
            }

            text = text.Trim();
            if (Uri.TryCreate(text, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return true;
            }

            // No scheme: a host name needs a dot ("example.com", "example.com:8080/path").
            return !text.Contains("://") && Uri.TryCreate(Uri.UriSchemeHttp + "://" + text, UriKind.Absolute, out uri) && uri.Host.Contains('.');
        }
    }
}
