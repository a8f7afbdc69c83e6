using System.Collections.Generic;

namespace Dratavo.Identity.Resources.Model.Comm
{
    /// <summary>
    /// Device compliance status request.
    /// </summary>
    public class DeviceComplianceStatusRequest
    {
        /// <summary>
        /// List of compliance status of the device
        /// </summary>
        public List<DeviceComplianceStatus> DeviceComplianceStatuses { get; set; }
    }
}
