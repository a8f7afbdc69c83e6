/*
 * Composes a one-line report of a rule firing: the rule is fetched by id through the injected
 * database service, its type, name and id plus the action fill the firing template, and a success
 * or failure clause listing the devices follows it.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Database;
using System;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.Rules
{
    public class RuleMessageCreationService : IRuleMessageCreationService
    {
        /// <summary>
        /// Doubled quotes in this verbatim string yield literal quotes around the rule name and the
        /// action.
        /// </summary>
        public static readonly string RuleFiringMessagePart = @"Fired {0} rule:""{1}"" (id={2}) - Attempted executing action:""{3}"" - ";

        public static readonly string RuleFailureMessagePart = @"Failed for device(s):{0}";

        public static readonly string RuleSuccessMessagePart = @"Succeeded for device(s):{0}";

        public RuleMessageCreationService(IRulesDatabaseService rulesDatabaseService)
        {
            RulesDatabaseService = rulesDatabaseService;
        }
        private IRulesDatabaseService RulesDatabaseService { get; }

        public string CreateRuleFiringMessage(ApplicationDbContext context, int ruleId, string action, string[] devices, bool success)
        {
            var rule = RulesDatabaseService.FindById(context, ruleId);

            // A rule id that finds no rule and a null device array both raise
            // ArgumentNullException.
            if (rule == null || devices == null)
            {
                throw new ArgumentNullException();
            }

            // Docgen: START_REGION IRuleMessageCreationService
            var part1 = string.Format(RuleFiringMessagePart, rule.RuleType.ToString(), rule.Name, rule.Id, action);
            var devicesList = string.Join(",", devices);
            // For example, devices a and b with success true give "Succeeded for device(s):a,b".
            var part2 = success ? string.Format(RuleSuccessMessagePart, devicesList) : string.Format(RuleFailureMessagePart, devicesList);
            var result = part1 + part2;

            return result;
            // Docgen: END_REGION
        }
    }
}
