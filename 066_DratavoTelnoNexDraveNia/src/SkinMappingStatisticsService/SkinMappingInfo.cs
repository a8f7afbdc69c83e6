/*
 * Links a device id to a skin id and exposes the id through IHaveDeviceId.
 */
using Dratavo.TelnoNex.DraveNia.Interfaces;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.SkinMappingStatisticsService
{
    [DataContract]
    public class SkinMappingInfo : IHaveDeviceId
    {
        [DataMember]
        public string DeviceId { get; set; }

        [DataMember]
        public string SkinId { get; set; }
    }
}
