/*
 * Plain holder for one service's name, display name, state text and optional executable path,
 * filled from WMI results or used as a placeholder for an absent service.
 */
namespace Dratavo.IoT.Installer.Common
{
    public class ServiceDescription
    {
        public ServiceDescription(string serviceName, string displayName, string status, string? pathName = null)
        {
            ServiceName = serviceName;
            DisplayName = displayName;
            Status = status;
            PathName = pathName;
        }

        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public string Status { get; set; }
        public string? PathName { get; set; }
    }
}
