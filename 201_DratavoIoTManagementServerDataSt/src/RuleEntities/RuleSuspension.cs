namespace Dratavo.IoT.ManagementServer.DataStructures.RuleEntities
{
    /// <summary>
    /// Holds rule disabled suspension informations
    /// </summary>
    public class RuleSuspension : IDatabaseEntity
    {
        /// <summary>
        /// Represents the unique identifier for this object, not the device.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Rule identifier.
        /// </summary>
        public int RuleId { get; set; }

        /// <summary>
        /// Represents the navigation property for rule.
        /// </summary>
        public virtual Rule Rule { get; set; }
    }
}
