namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Contains .profile and .xml of Protocol.
    /// </summary>
    public class ProtocolDefinition : IDatabaseEntity
    {
        /// <summary>
        /// The unique identifier for this definition.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The constant, unique identifier of the .profile bound to this protocol.
        /// </summary>
        public string InternalId { get; set; }

        /// <summary>
        /// The name of the protocol. Can be empty for standard profile based protocols.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The .profile.
        /// </summary>
        public string ProtocolProfile { get; set; }

        /// <summary>
        /// Contains the .xml file stringified.
        /// </summary>
        public string ProtocolAdapterDef { get; set; }

        /// <summary>
        /// Contains the JsonSerialized list of <see cref="RegisterAPIInfo"/>.
        /// </summary>
        public string RegisterAPISettingsJson { get; set; }

        /// <summary>
        /// Indicates if the protocol is initialized automatically by the protocol adapter upon starting.
        /// </summary>
        public bool IsInitializedByDefault { get; set; }
    }
}
