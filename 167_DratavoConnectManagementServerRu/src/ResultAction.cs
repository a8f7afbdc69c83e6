/*
 * Describes an action produced by rule evaluation: name, inputs, flow, relevant entities and the
 * devices it actually applies to. The constructor gives every instance its own empty
 * RelevantEntities.
 */
using System.Text;

using Dratavo.Connect.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public class ResultAction
    {
        public HashSet<int> actualDeviceIds = [];
        public string actionName;
        public ActionFlow flow;
        public Dictionary<string, ActionInput> inputs;
        public RelevantEntities relevantEntities;

        public ResultAction()
        {
            relevantEntities = new RelevantEntities();
        }

        public override string ToString()
        {
            var ret = new StringBuilder();

            ret.Append(actionName);
            ret.Append("(");
            if (inputs.HasEntries())
            {
                foreach (var kv in inputs)
                {
                    // No separator is appended between inputs here, so two inputs print back to
                    // back as a=1b=2.
                    ret.Append($"{kv.Key}={string.Join(",", kv.Value.Values)}");
                }
            }

            ret.Append(")");
            // Only the count of actual devices is printed, not their ids.
            ret.Append($" - {actualDeviceIds.Count} actual devices");

            return ret.ToString();
        }
    }
}
