namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Entry for a device group attribute.
    /// </summary>
    public class StoredPropertyDeviceGroupAttribute
    {
        /// <summary>
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// </summary>
        public int StoredPropertyId { get; set; }

        /// <summary>
        /// Indicates the default value of the stored prop device group attribute.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Indicates the ambiguity resolution value of the stored prop device group attribute.
        /// </summary>
        public string AmbiguityResolutionValue { get; set; }
    }
}
