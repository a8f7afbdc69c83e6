namespace Dratavo.HelpDesk.Framework.SelfHost.Middleware
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A route of the host service that is answered by another service: requests matching
    /// <c>{endPoint}/{sourceRoute}</c> (and, with <see cref="MapSubRoutes"/>, the paths below it) are sent to
    /// <see cref="DestinationRoute"/>, whose {placeholders} take the values of the source route.
    /// </summary>
    public class ServiceAdapterMapping
    {
        public ServiceAdapterMapping(string endPoint, string sourceRoute, string destinationRoute, bool mapSubRoutes, string[] methods = null, string[] queryParameters = null, bool mapQueryString = false)
        {
            EndPoint = endPoint ?? string.Empty;
            SourceRoute = sourceRoute ?? string.Empty;
            DestinationRoute = destinationRoute ?? string.Empty;
            MapSubRoutes = mapSubRoutes;
            Methods = methods;
            QueryParameters = queryParameters;
            MapQueryString = mapQueryString;
        }

        public string EndPoint { get; }

        public string SourceRoute { get; }

        public string DestinationRoute { get; }

        public bool MapSubRoutes { get; }

        /// <summary>
        /// The HTTP methods mapped; null for all.
        /// </summary>
        public string[] Methods { get; }

        /// <summary>
        /// The query parameters passed on when the query string is mapped; null for all.
        /// </summary>
        public string[] QueryParameters { get; }

        public bool MapQueryString { get; }

        /// <summary>
        /// Matches the request path; on a match fills the values of the source route's placeholders and gives the
        /// path below the route (empty unless sub-routes are mapped).
        /// </summary>
        public bool TryMatch(string method, string path, Dictionary<string, string> values, out string subRoute)
        {
            subRoute = null;
            if (Methods != null && !Methods.Any(candidate => string.Equals(candidate, method, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            var template = Segments(EndPoint).Concat(Segments(SourceRoute)).ToArray();
            var segments = Segments(path).ToArray();
            if (segments.Length < template.Length || (!MapSubRoutes && segments.Length != template.Length))
            {
                return false;
            }

            var found = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < template.Length; i++)
            {
                if (template[i].StartsWith("{", StringComparison.Ordinal) && template[i].EndsWith("}", StringComparison.Ordinal))
                {
                    found[template[i].Substring(1, template[i].Length - 2)] = Uri.UnescapeDataString(segments[i]);
                }
                else if (!string.Equals(template[i], segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            foreach (var value in found)
            {
                values[value.Key] = value.Value;
            }

            subRoute = string.Join("/", segments.Skip(template.Length));
            return true;
        }

        /// <summary>
        /// The destination route with its placeholders replaced by the values, and the sub-route below it.
        /// </summary>
        public string BuildDestinationPath(IDictionary<string, string> values, string subRoute)
        {
            var path = string.Join("/", Segments(DestinationRoute).Select(segment =>
                segment.StartsWith("{", StringComparison.Ordinal) && segment.EndsWith("}", StringComparison.Ordinal)
                    ? Uri.EscapeDataString(values[segment.Substring(1, segment.Length - 2)])
                    : segment));
            return string.IsNullOrEmpty(subRoute) ? path : (path.Length == 0 ? subRoute : path + "/" + subRoute);
        }

        private static IEnumerable<string> Segments(string path)
        {
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
