namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// This is a join table mapping between ProtocolDefinition and ProtocolAdapter.
    /// </summary>
    public class ProtocolToProtocolAdapter : IDatabaseEntity
    {
        /// <summary>
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// </summary>
        public int ProtocolId { get; set; }

        /// <summary>
        /// </summary>
        public int ProtocolAdapterId { get; set; }

        /// <summary>
        /// The actual initialized status.
        /// </summary>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// </summary>
        public virtual ProtocolDefinition Protocol { get; set; }

        /// <summary>
        /// </summary>
        public virtual ProtocolAdapter ProtocolAdapter { get; set; }
    }
}
