using System;

namespace Dratavo.IoT.RuleEngine.Rule
{
    /// <summary>
    /// RuleFiredEventArgs is being initialized and returned whenever a rule fires. It contains
    /// the current rule's unique key and evaluation result.
    /// </summary>
    public class RuleFiredEventArgs : EventArgs
    {
        /// <summary>
        /// Rule's unique key.
        /// </summary>
        public string RuleKey { get; set; }
        /// <summary>
        /// Rule's evaluation result. Expression is considered true, as well as
        /// in the case if it passed, but it doesnt indicate it is a transition trigger.Third case
        /// is when the Expression is true, and the rule it is a transition trigger.
        /// </summary>
        public RuleEvalResult RuleEvalResult { get; set; }
    }
}
