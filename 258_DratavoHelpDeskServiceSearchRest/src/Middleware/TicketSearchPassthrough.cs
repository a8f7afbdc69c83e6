/*
 * OWIN middleware that decides whether a ticket search or count request can be forwarded unchanged
 * to the tickets REST API instead of being answered by the search service. The constructor
 * registers a search mapping and a count mapping for every configured endpoint, falling back to
 * the "services" and "restApis" configuration sections when no config or connection factory is
 * supplied. For each request, CanPassthrough parses the query string and combines the base class's
 * check with rules on free-text search, parameters and sort keys naming ExtendedTicketModel
 * properties, a timeZoneOffset parameter, and a CSV Accept header. A request that breaks any of
 * these rules is left to the search service.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Microsoft.Owin;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.ModelBinders;
using Dratavo.HelpDesk.Framework.SelfHost.Configuration;
using Dratavo.HelpDesk.Framework.SelfHost.Middleware;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Ticket;

namespace Dratavo.HelpDesk.Service.Search.RestApi.Middleware
{
    public class TicketSearchPassthrough :
        ServiceAdapterMiddleware
    {
        public TicketSearchPassthrough(OwinMiddleware next)
        : this(next, null, null)
        { }

        public TicketSearchPassthrough(
            OwinMiddleware next, 
            ServiceConfigSection searchServiceConfig, 
            Func<IRestApiConnection> getTicketRestApiConnection)
        : base(
            next, 
            searchServiceConfig ?? GetSearchServiceConfig(), 
            getTicketRestApiConnection ?? GetTicketRestApiConnection,
            null)
        {
            // EndPoint holds a comma-separated list; empty entries from stray commas are skipped,
            // and each remaining entry gets both mappings.
            foreach (var endPoint in HostServiceConfig.EndPoint.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Both pass the whole query string on (the framework's mapping has no default values, so the
                // search's take=0 default is not added).
                Mappings.Add(new ServiceAdapterMapping(endPoint, "tickets", "search", false, new[] { "get" }, null, true));
                Mappings.Add(new ServiceAdapterMapping(endPoint, "tickets/count", "count", false, new[] { "get" }, null, true));
            }
        }

        protected override bool CanPassthrough(
            Uri requestUri, 
            IHeaderDictionary requestHeaders, 
            ServiceAdapterMapping requestMapping,
            Dictionary<string, string> requestValues)
        {
            var requestQueryParams = ParseQueryString(requestUri);
            var requestIsForTagSearch = IsTagSearch(requestQueryParams);
            // A missing mapping or destination route counts as not being the count route.
            var requestIsForCountRoute = requestMapping != null && !requestMapping.DestinationRoute.IsNullOrEmpty() && requestMapping.DestinationRoute.Equals("count", StringComparison.OrdinalIgnoreCase);

            // Text search is forwarded only when it is a tag search on the search route. Example:
            // searchText=%23printer on tickets passes, the same query on tickets/count is blocked,
            // and searchText=printer is blocked on either route.
            return
                base.CanPassthrough(requestUri, requestHeaders, requestMapping, requestValues)
                && (NoSearchText(requestQueryParams) || (requestIsForTagSearch && !requestIsForCountRoute))
                && NoUnsupportedQueryParameters(requestQueryParams)
                && NoUnsupportedHeaders(requestHeaders);
        }

        /// <summary>
        /// Reads the "ticketsRestApi" entry from the "restApis" configuration section; used only
        /// when the constructor receives no connection factory.
        /// </summary>
        private static IRestApiConnection GetTicketRestApiConnection()
        {
            var restApiConfigCollection =
                (RestApiConfigCollection)ConfigurationManager.GetSection("restApis");
            var restApiConfig = restApiConfigCollection.GetConfig("ticketsRestApi");

            return new RestApiConnection(restApiConfig, false);
        }

        /// <summary>
        /// Reads the "search" entry from the "services" configuration section; used only when the
        /// constructor receives no service config.
        /// </summary>
        private static ServiceConfigSection GetSearchServiceConfig()
        {
            var serviceConfigCollection =  (ServiceConfigCollection)ConfigurationManager.GetSection("services");
            return serviceConfigCollection.GetConfig("search");
        }

        /// <summary>
        /// DeclaredOnly limits this list to properties declared on ExtendedTicketModel itself, so
        /// inherited ticket properties stay usable in forwarded filters and sorts.
        /// </summary>
        private static readonly string[] ExtendedTicketModelProperties =
            typeof(ExtendedTicketModel)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Select(property => property.Name)
                .ToArray();

        private static bool NoSearchText(IEnumerable<KeyValuePair<string, string>> queryParams)
        {
            // A searchText parameter with an empty value counts as no search text.
            return !queryParams.Any(queryParam =>
                string.Equals(queryParam.Key, "searchText", StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrEmpty(queryParam.Value));
        }

        private static bool IsTagSearch(IEnumerable<KeyValuePair<string,string>> queryParams)
        {
            return queryParams.Any(queryParam =>
                string.Equals(queryParam.Key, "searchText", StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrEmpty(queryParam.Value) &&
                queryParam.Value.StartsWith("#", StringComparison.OrdinalIgnoreCase));
        }

        private static bool NoUnsupportedQueryParameters(IEnumerable<KeyValuePair<string, string>> queryParams)
        {
            // The presence of timeZoneOffset blocks forwarding whatever its value is, even when
            // empty.
            if (queryParams.Any(queryParam => string.Equals(queryParam.Key, "timeZoneOffset", StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            // Filters are query parameters named after the model's properties (FilterModelBinder), so a
            // single parameter naming an extended property is enough to block the request.
            if (queryParams.Any(queryParam => ExtendedTicketModelProperties.Contains(queryParam.Key, StringComparer.OrdinalIgnoreCase)))
            {
                return false;
            }

            // Every order parameter is checked, not just the first.
            foreach (var sortOrderCollectionString in queryParams.Where(queryParam => string.Equals(queryParam.Key, "order", StringComparison.OrdinalIgnoreCase)).Select(queryParam => queryParam.Value))
            {
                // The sort keys are comma-separated property names, "-" first for descending (SortOrderModelBinder).
                var sortOrderCollection = sortOrderCollectionString.Split(',').Select(key => key.Trim().TrimStart('-', '+', ' '));
                // Example: order="-X, +Y" gives the keys "X" and "Y"; forwarding stops if either
                // names an extended property, ignoring case.
                if (sortOrderCollection.Intersect(ExtendedTicketModelProperties, StringComparer.OrdinalIgnoreCase).Any())
                {
                    return false;
                }
            }

            return true;
        }

        private static bool NoUnsupportedHeaders(IHeaderDictionary requestHeaders)
        {
            // Only an Accept value equal to "text/csv", ignoring case, blocks forwarding; a header
            // listing several media types is compared as one whole string.
            return !string.Equals(requestHeaders["Accept"], "text/csv", StringComparison.OrdinalIgnoreCase);
        }

        private static List<KeyValuePair<string, string>> ParseQueryString(Uri requestUri)
        {
            var queryParams = new List<KeyValuePair<string, string>>();

            // An empty query gives one empty segment, which the pair check below drops, so the
            // result is an empty list.
            foreach (var paramKeyValueString in (requestUri.Query ?? string.Empty).TrimStart('?').Split('&'))
            {
                var paramKeyValueParts = paramKeyValueString.Split('=');
                // Segments without "=", or with more than one "=", are dropped. Only the value is
                // URL-decoded; keys are compared as they appear in the raw query.
                if (paramKeyValueParts.Length == 2)
                {
                    queryParams.Add(new KeyValuePair<string, string>(paramKeyValueParts[0], System.Net.WebUtility.UrlDecode(paramKeyValueParts[1])));
                }
            }

            return queryParams;
        }
    }
}
