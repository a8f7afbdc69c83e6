/*
 * Links one action configuration to one device type by numeric ids, with an Id of its own and a
 * navigation property to the related Actionconfiguration object.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Configurations;

namespace Dratavo.IoT.ManagementServer.DataStructures
{
    public class ActionConfigurationDeviceType : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        public int ActionConfigurationId
        {
            get; set;
        }

        public int DeviceTypeId
        {
            get; set;
        }

        public virtual ActionConfiguration Actionconfiguration
        {
            get; set;
        }

    }

}
