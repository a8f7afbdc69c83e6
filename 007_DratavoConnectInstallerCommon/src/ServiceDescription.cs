/*
 * Holds one Windows service's name, display name, state text and executable path as mutable
 * properties.
 */
namespace Dratavo.Connect.Installer.Common;

public class ServiceDescription
{
    public string ServiceName { get; set; }

    public string DisplayName { get; set; }

    public string Status { get; set; }

    public string PathName { get; set; }

    /// <summary>
    /// pathName defaults to null, so callers that know only name and state can omit it.
    /// </summary>
    public ServiceDescription(string serviceName, string displayName, string status, string pathName = null)
    {
        ServiceName = serviceName;
        DisplayName = displayName;
        Status = status;
        PathName = pathName;
    }
    
}
