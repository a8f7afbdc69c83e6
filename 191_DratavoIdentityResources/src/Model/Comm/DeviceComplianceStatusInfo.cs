/*
 * Update request carrying a session key and an array of device compliance statuses.
 */
namespace Dratavo.Identity.Resources.Model.Comm
{
    public class DeviceComplianceStatusInfo
    {
        public string SessionKey { get; set; }
        public DeviceComplianceStatus[] DeviceComplianceStatuses { get; set; }
    }
}
