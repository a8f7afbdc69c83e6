namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// This is a join table mapping between <see cref="ProtocolDefinition"/> and <see cref="DeviceType"/> tables.
    /// </summary>
    public class ProtocolToDeviceType : IDatabaseEntity
    {
        /// <summary>
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// </summary>
        public int ProtocolId { get; set; }

        /// <summary>
        /// </summary>
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// </summary>
        public virtual ProtocolDefinition Protocol { get; set; }
    }
}
