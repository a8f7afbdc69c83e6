namespace Dratavo.Connect.ManagementServer.DataStructures.RuleEntities
{
    /// <summary>
    /// Rule row of dbo.Rules (columns as in TblRules).
    /// </summary>
    public class Rule
    {
        public int Id { get; set; }

        public string? Name { get; set; }

        public string? Description { get; set; }

        public string? RuleJson { get; set; }

        public RuleType RuleType { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public int CreatedBy { get; set; }

        public DateTimeOffset? LastFired { get; set; }

        /// <summary>
        /// Three states: true, false, or null when no result is stored.
        /// </summary>
        public bool? LastTransitionEval { get; set; }

        public string? LastEvaluationPassedDeviceIds { get; set; }

        /// <summary>
        /// New rules start active. A caller must set false to create an inactive one.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public string? TransitionStateJson { get; set; }

        public int ModifiedBy { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public virtual Permissions.SecurityUser? CreatedByUser { get; set; }

        public virtual Permissions.SecurityUser? ModifiedByUser { get; set; }

        public virtual RuleTypeEnumDetails? RuleTypeEnumDetails { get; set; }
    }
}
