using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services.Rules
{
    /// <summary>
    /// Builds the text for a rule firing. The wording depends on the rule type and on whether the
    /// action succeeded.
    /// </summary>
    public interface IRuleMessageCreationService
    {
        /// <summary>
        /// Creates a firing message for a rule. This message is formatted based on rule type between Action, Automation and Individual Automation rules
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="ruleId">The rule identifier.</param>
        /// <param name="action">Action name.</param>
        /// <param name="devices">Array of device names.</param>
        /// <param name="success">Successful firing of action.</param>
        string CreateRuleFiringMessage(ApplicationDbContext context, int ruleId, string action, string[] devices, bool success);
    }
}
