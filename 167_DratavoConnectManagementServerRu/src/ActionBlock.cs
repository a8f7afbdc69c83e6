/*
 * Holds one action of a rule (its name, named inputs, the entities it targets and a flow
 * reference) and renders it as readable text. UsesProperty compares the property id only against
 * the action name.
 */
using System.Text;

using Dratavo.Connect.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public class ActionBlock
    {
        public string actionName;
        public Dictionary<string, ActionInput> inputs;

        public bool UsesProperty(string propertyId)
        {
            if (actionName == propertyId)
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            var ret = new StringBuilder();
            ret.Append(actionName);

            ret.Append("(");
            if (inputs.HasEntries())
            {
                var insertComma = false;
                foreach (var kv in inputs)
                {
                    if (insertComma)
                    {
                        ret.Append(", ");
                    }
                    // Each input prints as key=values joined by commas, with inputs separated by
                    // ", ". The entity text follows the closing parenthesis, e.g. SetMode(mode=on)
                    // devices [3,4].
                    ret.Append($"{kv.Key}={string.Join(",", kv.Value.Values)}");
                    insertComma = true;
                }
            }

            ret.Append(")");

            if (relevantEntities != null)
            {
                ret.Append(relevantEntities.ToString());
            }

            return ret.ToString();
        }

        public RelevantEntities relevantEntities = null!;
        public ActionFlow flow = null!;
    }
}
