using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Runtime.Versioning;
using Serilog;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Installer.Common;

[SupportedOSPlatform("Windows")]
public static class WMIServiceHelper
{
    private const string NA = "N/A";

    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);
    
    /// <summary>
    /// Matches nameLike anywhere in the name, because it is wrapped in '%' on both sides. Missing
    /// DisplayName or State becomes "N/A"; Name and PathName may stay null.
    /// </summary>
    public static List<ServiceDescription> GetServiceInfo(string nameLike)
    {
        // Retrieve information about the log collector from the Service Control Manager
        // We get PathName to retrieve the folder where the service is installed
        var query = $"SELECT * FROM Win32_Service where Name like '%{EscapeWql(nameLike)}%'";
        var searcher = new ManagementObjectSearcher(query);

        var result = new List<ServiceDescription>();
        var collection = searcher.Get().OfType<ManagementObject>().ToList();
        foreach (var service in collection)
        {
            var displayName = service.Properties["DisplayName"].Value?.ToString() ?? NA;
            var serviceName = service.Properties["Name"].Value?.ToString();
            var pathName = service.Properties["PathName"].Value?.ToString();
            var state = service.Properties["State"].Value?.ToString() ?? NA;

            var serviceDescription = new ServiceDescription(serviceName, displayName, state, pathName);
            result.Add(serviceDescription);
        }

        return result;
    }
    
    /// <summary>
    /// Patterns containing '%' or '_' become LIKE conditions and all others become exact matches,
    /// OR-ed into a single query.
    /// </summary>
    public static List<ServiceDescription> GetServiceDescriptions(ICollection<string> servicePatterns, bool returnPlaceHolder = false)
    {
        // avoid unnecessary queries if no services
        if (servicePatterns.Count == 0)
        {
            return new List<ServiceDescription>();
        }
        
        var result = new List<ServiceDescription>();
        
        var wqlConditions = servicePatterns.Select(pattern =>
            pattern.Contains('%') || pattern.Contains('_')
                ? $"Name LIKE '{EscapeWql(pattern)}'"  // LIKE comparison for wildcards
                : $"Name = '{EscapeWql(pattern)}'");   // Exact match

        var query = $"SELECT * FROM Win32_Service WHERE {string.Join(" OR ", wqlConditions)}";
        Log.Debug("Executing WMI Query: {WmiQuery}", query);
        
        // Retrieve information about the log collector from the Service Control Manager
        // We get PathName to retrieve the folder where the service is installed
        var searcher = new ManagementObjectSearcher(query);
        // Missing DisplayName or State becomes "N/A", but Name and PathName may stay null.
        var queryResult = searcher.Get()?.OfType<ManagementObject>();
        
        var processedServiceNames = new HashSet<string>();
        
        if (queryResult != null)
        {
            foreach (var service in queryResult)
            {
                var serviceName = service["Name"]?.ToString();
                var displayName = service["DisplayName"]?.ToString() ?? NA;
                var state = service["State"]?.ToString() ?? NA;
                var pathName = service["PathName"]?.ToString();

                result.Add(new ServiceDescription(serviceName, displayName, state, pathName));
                processedServiceNames.Add(serviceName);
            }
        }
        
        // Placeholders are added only for exact names that returned no match, because a wildcard
        // pattern has no single name to report. The set lookup is case-sensitive.
        if (returnPlaceHolder)
        {
            foreach (var serviceName in servicePatterns)
            {
                // only exact matches
                if (!serviceName.Contains('%') && !serviceName.Contains('_') && !processedServiceNames.Contains(serviceName))
                {
                    result.Add(new ServiceDescription(serviceName, NA, NA));
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// Polls every second for modifications to the named services. An empty list leaves "()" in the
    /// WHERE clause, which gives an invalid query.
    /// </summary>
    public static ManagementEventWatcher CreateServiceEventWatcher(IEnumerable<string> serviceNames)
    {
        var conditions = string.Join(" OR ", serviceNames.Select(n =>
            $"TargetInstance.Name = '{EscapeWql(n)}'"
        ));

        var wmiQuery = $"SELECT * FROM __InstanceModificationEvent " +
                       $"WITHIN 1 " +
                       $"WHERE TargetInstance ISA 'Win32_Service' and ({conditions})";

        return new ManagementEventWatcher(new WqlEventQuery(wmiQuery));
    }

    /// <summary>
    /// Backslashes are escaped first so the backslashes added for quotes are not doubled. For
    /// example, a'b becomes a\'b. Null input returns null.
    /// </summary>
    private static string EscapeWql(string value)
    {
        return value?.Replace("\\", "\\\\").Replace("'", "\\'");
    }
    
}
