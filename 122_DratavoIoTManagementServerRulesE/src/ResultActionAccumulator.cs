using System.Text;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Utility;

#nullable enable
namespace Dratavo.IoT.ManagementServer.Rules.Engine2
{
    internal class ResultActionAccumulator
    {
        /// <summary>
        /// Keyed by block position plus action name and inputs, so the same action with the same
        /// inputs in one sequential block merges into one result whose entities are unioned.
        /// </summary>
        private Dictionary<string, ResultAction> actionSigToDevices = new();

        public void accumulate(ActionBlock actionBlock, int seqIndex)
        {
            // Example: block 2, action "Reboot" with input delay=5 gives "Sequential Action Block
            // #2-Reboot(delay=5)". Input order in the dictionary affects the key.
            string actionSignature = $"Sequential Action Block #{seqIndex}-{GetSignature(actionBlock)}";
            ResultAction resultAction;
            if (!actionSigToDevices.ContainsKey(actionSignature))
            {
                resultAction = new();
                resultAction.actionName = actionBlock.actionName;
                resultAction.inputs = actionBlock.inputs;
                resultAction.flow = actionBlock.flow;
                // The first block seen for a key decides inputs and flow; later blocks with the
                // same key only add entities.
                actionSigToDevices[actionSignature] = resultAction;
            }
            resultAction = actionSigToDevices[actionSignature]!;
            resultAction.relevantEntities.AddOther(actionBlock.relevantEntities);
        }


        public List<ResultAction> GetList()
        {
            return actionSigToDevices.Values.ToList();
        }

        private string GetSignature(ActionBlock actionBlock)
        {
            StringBuilder sb = new();
            sb.Append(actionBlock.actionName);
            sb.Append("(");
            if (actionBlock.inputs.HasEntries())
            {
                foreach (KeyValuePair<string, ActionInput> input in actionBlock.inputs)
                {
                    // Pairs are joined with no separator, so different inputs can produce the same
                    // text and merge.
                    sb.Append($"{input.Key}={string.Join(",", input.Value.Values)}");
                }
            }
            sb.Append(")");
            return sb.ToString();
        }
    }
}
