using Serilog;
using Dratavo.IoT.Common.Logging;
using System.Management;
using System.Reflection;
using System.Runtime.Versioning;

namespace Dratavo.IoT.Installer.Common
{
    [SupportedOSPlatform("Windows")]
    public static class WMIServiceHelper
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Matches nameLike anywhere in the name. Only backslash and quote are escaped, so % and _
        /// in nameLike still act as wildcards.
        /// </summary>
        public static List<ServiceDescription> GetServiceInfo(string nameLike)
        {
            var services = new List<ServiceDescription>();

            var servicesCollection = new ManagementObjectSearcher(
                "SELECT * FROM Win32_Service where Name like '%" + EscapeWqlString(nameLike) + "%'").Get();
            foreach (var obj in servicesCollection.OfType<ManagementObject>().ToList())
            {
                var displayName = obj.Properties["DisplayName"].Value?.ToString() ?? "N/A";
                var name = obj.Properties["Name"].Value?.ToString();
                var pathName = obj.Properties["PathName"].Value?.ToString();
                var status = obj.Properties["State"].Value?.ToString() ?? "N/A";
                var serviceDescription = new ServiceDescription(name!, displayName, status, pathName);
                services.Add(serviceDescription);
            }
            return services;
        }

        /// <summary>
        /// Takes a list of installed exact name matches or wildcard inclusive service name patterns (_ = any char, % = any any chars)
        /// and returns a list of service descriptions as viewed by the Service Control Manager.
        /// </summary>
        /// <param name="servicePatterns">A list of service names or patterns used to search for services.</param>
        /// <param name="returnPlaceHolder">Whether to include an entry for absent services based on the input (without wildcards).</param>
        /// <returns>A list of <see cref="ServiceDescription"/> representing matching services. Matching patterns will not show up as placeholders.</returns>
        public static List<ServiceDescription> GetServiceDescriptions(ICollection<string> servicePatterns, bool returnPlaceHolder = false)
        {
            // An empty list returns early, because an empty WHERE clause would make the query
            // invalid.
            if (servicePatterns.Count == 0)
            {
                return [];
            }
            var servicesList = new List<ServiceDescription>();
            // Build WHERE clause dynamically
            var conditions = servicePatterns
                .Select(pattern => pattern.Contains('%') || pattern.Contains('_')
                    ? $"Name LIKE '{EscapeWqlString(pattern)}'"
                    : $"Name = '{EscapeWqlString(pattern)}'");
            // The conditions are joined with OR, so one query covers all patterns. A service
            // matching several patterns appears once.
            var whereClause = string.Join(" OR ", conditions);
            var query = $"SELECT * FROM Win32_Service WHERE {whereClause}";
            Log.Debug($"Executing WMI Query: {{WmiQuery}}", query);
            var searcher = new ManagementObjectSearcher(query);
            var serviceCollection = searcher.Get();
            var serviceNameAndObjects = serviceCollection?.OfType<ManagementObject>();
            ISet<string> serviceNamesFound = new HashSet<string>();
            if (serviceNameAndObjects != null)
                foreach (var serviceObj in serviceNameAndObjects)
                {
                    var serviceName = serviceObj["Name"]?.ToString();
                    var displayName = serviceObj["DisplayName"]?.ToString() ?? "N/A";
                    var status = serviceObj["State"]?.ToString() ?? "N/A";
                    var pathName = serviceObj["PathName"]?.ToString();
                    var matchingService = new ServiceDescription(serviceName!, displayName, status, pathName);
                    servicesList.Add(matchingService);
                    serviceNamesFound.Add(serviceName!);
                }
            // Include non-wildcard requests where no match was found
            if (returnPlaceHolder)
            {
                foreach (var pattern in servicePatterns)
                {
                    // Placeholders are added only for exact names; a wildcard pattern with no
                    // match adds nothing.
                    if (!pattern.Contains('%') && !pattern.Contains('_') && !serviceNamesFound.Contains(pattern))
                    {
                        servicesList.Add(new ServiceDescription(pattern, "N/A", "N/A"));
                    }
                }
            }
            return servicesList;
        }

        /// <summary>
        /// The names are exact matches, not patterns. WITHIN 1 makes WMI poll for changes every
        /// second. The watcher is returned unstarted, so the caller must start it.
        /// </summary>
        public static ManagementEventWatcher CreateServiceEventWatcher(IEnumerable<string> serviceNames)
        {
            var namesClause = string.Join(" OR ", serviceNames.Select(n => $"TargetInstance.Name = '{EscapeWqlString(n)}'"));
            var query = $"SELECT * FROM __InstanceModificationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_Service' and ({namesClause})";
            var eventQuery = new WqlEventQuery(query);
            return new ManagementEventWatcher(eventQuery);
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again. Null passes through as null.
        /// </summary>
        private static string? EscapeWqlString(string? value)
            => value?.Replace("\\", "\\\\").Replace("'", "\\'");
    }
}
