using System.Collections.Generic;
using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model.Comm
{
    /// <summary>
    /// Device compliance status model
    /// </summary>
    public class DeviceComplianceStatus
    {
        /// <summary>
        /// List of targeted device identifiers.
        /// </summary>
        public List<string> DeviceIds { get; set; }

        /// <summary>
        /// Device compliance status.
        /// </summary>
        public DeviceComplianceStatusEnum ComplianceStatus { get; set; }
    }
}
