namespace Dratavo.HelpDesk.Framework.AccessControl.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dratavo.HelpDesk.Framework.AccessControl.Database.Interface;

    /// <summary>
    /// The stored access rules, read once (the first read that succeeds) and kept.
    /// </summary>
    public class SecurityRulesProvider : ISecurityRulesProvider
    {
        private readonly object _sync = new object();

        private List<SecurityRuleData> _rules;

        public SecurityRulesProvider(ISecurityRulesDataProvider dataProvider)
        {
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        }

        private ISecurityRulesDataProvider DataProvider { get; }

        public IEnumerable<SecurityRuleData> GetRules(string resourceName, string userAction)
        {
            lock (_sync)
            {
                // If GetAll throws, _rules stays null and the next call retries. The lock allows
                // one load at a time.
                if (_rules == null)
                {
                    _rules = DataProvider.GetAll().ToList();
                }
            }

            // Matching ignores case. Each call returns a new list, and _rules is never replaced
            // once set.
            return _rules.Where(rule => string.Equals(rule.ResourceName, resourceName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(rule.UserAction, userAction, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
