namespace Dratavo.HelpDesk.Service.Contracts.Snapshot
{
    using System.Runtime.Serialization;
    using Dratavo.HelpDesk.Framework.Configuration;

    /// <summary>
    /// The snapshot service settings: how long an unsaved snapshot is kept and how often expired ones are removed.
    /// </summary>
    [DataContract]
    public class SnapshotConfig
    {
        [DataMember(Name = "expiryIntervalHours")]
        [ConfigurationSetting("SnapshotConfig.ExpiryIntervalHours", Required = true)]
        public int ExpiryIntervalHours { get; set; }

        [DataMember(Name = "cleanupIntervalHours")]
        [ConfigurationSetting("SnapshotConfig.CleanupIntervalHours", Required = true)]
        public int CleanupIntervalHours { get; set; }
    }
}
