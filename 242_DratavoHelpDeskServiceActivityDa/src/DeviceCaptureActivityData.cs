using System.Data.SqlClient;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    /// <summary>
    /// Device capture activity data.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public class DeviceCaptureActivityData : IActivityTypeData
    {
        /// <summary>
        /// Gets or sets the identifier of the activity.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int ActivityId { get; set; }

        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        /// <value>
        /// The device identifier.
        /// </value>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the mobicontrol connection identifier.
        /// </summary>
        /// <value>
        /// The mobicontrol connection identifier.
        /// </value>
        public int? McConnectionId { get; set; }

        /// <summary>
        /// Gets or sets the name of the mobicontrol connection.
        /// </summary>
        /// <value>
        /// The name of the mobicontrol connection.
        /// </value>
        public string McConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public int Status { get; set; }

        /// <summary>
        /// Gets or sets the type of the capture.
        /// </summary>
        /// <value>
        /// The type of the capture.
        /// </value>
        public int CaptureType { get; set; }

        /// <summary>
        /// Initializes a new instance of the Dratavo.HelpDesk.Service.Activity.Database.Interface.DeviceCaptureActivityData class.
        /// </summary>
        public DeviceCaptureActivityData()
        {
        }
    }
}
