/*
 * Lists the Windows services whose name contains the given prefix and turns each name into a
 * ServiceNamesEnum value. The lookup goes through WMIServiceHelper.GetServiceInfo, which matches
 * with a WQL LIKE '%prefix%' clause, so a service that has the text anywhere in its name is
 * returned, not only one that starts with it. Names that do not parse are logged as errors and
 * left out of the result. Every service found, parsed or not, is also written as one Debug table.
 */
using Serilog;
using Dratavo.Connect.Common.Installer;
using System.Text;

namespace Dratavo.Connect.Installer.Common
{
    public class InstallStatusChecker
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(InstallStatusChecker));

        /// <summary>
        /// Checks for installed product microservices by name.
        /// </summary>
        /// <returns>The set of installed services.</returns>
        public static List<ServiceNamesEnum> CheckForInstalledServices(string serviceNamePrefix)
        {
            var installedServices = new List<ServiceNamesEnum>();

            var serviceDisplayNames = WMIServiceHelper.GetServiceInfo(serviceNamePrefix);
            var builder = new StringBuilder();
            builder.Append($"{serviceDisplayNames.Count} Connect Services Found:").AppendLine();
            foreach (var serviceDesc in serviceDisplayNames)
            {
                // The name is padded to 30 columns and the display name to 50, both left-aligned,
                // so the Debug output lines up as a table.
                builder.Append($"  {serviceDesc.ServiceName,-30} {serviceDesc.DisplayName,-50} {serviceDesc.PathName}").AppendLine();
                // Enum.TryParse is called without ignoreCase, so a service name must match the
                // spelling and casing of an enum member exactly.
                if (Enum.TryParse(serviceDesc.ServiceName, out ServiceNamesEnum service))
                {
                    installedServices.Add(service);
                }
                else
                {
                    Log.Error("Could not parse service name '{ServiceServiceName}' into known enumeration", serviceDesc.ServiceName);
                }
            }
            Log.Debug(builder.ToString());

            return installedServices;
        }
    }
}
