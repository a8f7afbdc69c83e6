namespace Dratavo.IoT.RuleEngine
{
    /// <summary>
    /// Enum is used to identify the condition of a rule execution.
    /// </summary>
    public enum RuleEvalResult
    {
        /// <summary>
        /// This is the default value, so a RuleFiredEventArgs that never sets its result reports
        /// NotApplicable.
        /// </summary>
        NotApplicable,
        RuleFailed,
        RulePassed,
        RulePassedButNoTransition,
        RulePassedAndTransition,
        RulePassedButTimeConditionNotMet
    }
}
