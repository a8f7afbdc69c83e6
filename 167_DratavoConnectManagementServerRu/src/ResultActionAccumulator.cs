/*
 * Merges the actions that fire during a rule evaluation so that identical actions become one
 * ResultAction. Both accumulate overloads find or create the entry keyed by sequence index plus
 * action name and inputs. They then add either one device id or a set of entities to that entry,
 * and GetList returns the merged entries.
 */
using System.Text;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Utility;

#nullable enable
namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public class ResultActionAccumulator
    {
        /// <summary>
        /// Keyed by signature; for example, seqIndex 0 and action reboot with input delay [5] give
        /// "Sequential Action Block #0-reboot(delay=5)".
        /// </summary>
        private Dictionary<string, ResultAction> actionSigToDevices = new();

        /// <summary>
        /// The action applies to the given device only (a condition held for it).
        /// </summary>
        public void accumulate(ActionBlock actionBlock, int deviceId, int seqIndex)
        {
            GetResultAction(actionBlock, seqIndex).actualDeviceIds.Add(deviceId);
        }

        /// <summary>
        /// The action applies to the given entities; its devices are resolved later.
        /// </summary>
        public void accumulate(ActionBlock actionBlock, RelevantEntities relevantEntities, int seqIndex)
        {
            GetResultAction(actionBlock, seqIndex).relevantEntities.AddOther(relevantEntities);
        }

        /// <summary>
        /// The first block seen for a signature supplies name, inputs and flow; flow is not in the
        /// signature, so later matching blocks reuse the first flow.
        /// </summary>
        private ResultAction GetResultAction(ActionBlock actionBlock, int seqIndex)
        {
            string actionSignature = $"Sequential Action Block #{seqIndex}-{GetSignature(actionBlock)}";
            if (!actionSigToDevices.ContainsKey(actionSignature))
            {
                ResultAction resultAction = new();
                resultAction.actionName = actionBlock.actionName;
                resultAction.inputs = actionBlock.inputs;
                resultAction.flow = actionBlock.flow;
                actionSigToDevices[actionSignature] = resultAction;
            }
            return actionSigToDevices[actionSignature]!;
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
                    // Entries are appended with no separator, so inputs a=[1] and b=[2,3] give
                    // "(a=1b=2,3)".
                    sb.Append($"{input.Key}={string.Join(",", input.Value.Values)}");
                }
            }
            sb.Append(")");
            return sb.ToString();
        }
    }
}
