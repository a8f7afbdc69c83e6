namespace Dratavo.HelpDesk.Framework.AccessControl.Providers
{
    using System.Collections.Generic;
    using Dratavo.HelpDesk.Framework.AccessControl.Database.Interface;

    /// <summary>
    /// The access rules of a user action on a resource.
    /// </summary>
    public interface ISecurityRulesProvider
    {
        IEnumerable<SecurityRuleData> GetRules(string resourceName, string userAction);
    }
}
