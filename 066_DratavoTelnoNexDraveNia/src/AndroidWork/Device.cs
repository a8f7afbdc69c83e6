/*
 * Serializable device record that combines an Android ID, a management type, a policy and a
 * report.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.AndroidWork.DevicePolicy;
using Dratavo.TelnoNex.DraveNia.AndroidWork.NotificationSet;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class Device
    {
        [DataMember]
        public string AndroidId { get; set; }

        [DataMember]
        public DeviceManagementType ManagementType { get; set; }

        /// <summary>
        /// The type is written as DevicePolicy.DevicePolicy because inside this namespace the bare
        /// name DevicePolicy resolves to the imported namespace of the same name, not to the class.
        /// </summary>
        [DataMember]
        public DevicePolicy.DevicePolicy Policy { get; set; }

        [DataMember]
        public DeviceReport Report { get; set; }
    }
}
