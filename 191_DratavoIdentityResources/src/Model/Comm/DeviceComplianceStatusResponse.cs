using System.Collections.Generic;

namespace Dratavo.Identity.Resources.Model.Comm
{
    /// <summary>
    /// Device compliance status response
    /// </summary>
    public class DeviceComplianceStatusResponse
    {
        /// <summary>
        /// Determine if the API has executed successfully.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// List of device compliance status.
        /// </summary>
        public List<DeviceComplianceStatus> DeviceComplianceStatuses { get; set; }
    }
}
