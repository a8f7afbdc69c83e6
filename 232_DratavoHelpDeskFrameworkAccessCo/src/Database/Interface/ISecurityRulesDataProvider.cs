namespace Dratavo.HelpDesk.Framework.AccessControl.Database.Interface
{
    using System.Collections.Generic;

    /// <summary>
    /// An access rule: the user action on the resource is allowed to identities holding the claim.
    /// </summary>
    public class SecurityRuleData
    {
        public string ResourceName { get; set; }

        public string UserAction { get; set; }

        public string ClaimType { get; set; }

        public string ClaimValue { get; set; }
    }

    /// <summary>
    /// The stored access rules.
    /// </summary>
    public interface ISecurityRulesDataProvider
    {
        IEnumerable<SecurityRuleData> GetAll();
    }
}
