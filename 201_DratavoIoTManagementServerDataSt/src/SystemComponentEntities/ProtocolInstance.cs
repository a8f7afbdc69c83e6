namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Data structure that contains information about an instance of a ProtocolAdapter's Protocol.
    /// </summary>
    public class ProtocolInstance : IDatabaseEntity
    {
        /// <summary>
        /// Id of the specific instance.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Name of the device.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The protocol address.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// The reference to the protocol from which this instance was spawned.
        /// </summary>
        public int? ProtocolToProtocolAdapterId { get; set; }

        /// <summary>
        /// Contains the serialized list of <see cref="RegisterAPIInfo"/>.
        /// </summary>
        public string RegisterAPISettingsJson { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is currently connected to a <see cref="ProtocolAdapter"/>.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// Back-reference to the instance of the Protocol that spawned this instance.
        /// </summary>
        public virtual ProtocolToProtocolAdapter ProtocolToProtocolAdapter { get; set; }

        /// <summary>
        /// Returns the string representation of this <see cref="ProtocolInstance"/>.
        /// </summary>
        /// <returns></returns>
        public override string ToString() =>
            $"{nameof(ProtocolInstance)}(Id={this.Id}, Name={this.Name}, Address={this.Address}, " +
            $"{nameof(this.ProtocolToProtocolAdapterId)}={this.ProtocolToProtocolAdapterId}, " +
            $"{nameof(this.IsConnected)}={this.IsConnected})";
    }
}
