/*
 * Describes an action resolved out of a rule and ready to run, carrying its inputs, failure flow,
 * relevant entities and the concrete device ids it will act on.
 */
using System.Text;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

///<summary>
/// action outside of expression ready to be executed
///</summary>
public class ResultAction
{
    public HashSet<int> actualDeviceIds;
    public string actionName;
    public Dictionary<string, ActionInput> inputs;
    public RelevantEntities relevantEntities;
    public ActionFlow flow;

    public ResultAction()
    {
        relevantEntities = new RelevantEntities();
    }

    /// <summary>
    /// Reads actualDeviceIds.Count, so that set must be assigned before this is called;
    /// relevantEntities is always created by the constructor.
    /// </summary>
    public override string ToString()
    {
        var s = new StringBuilder();
        s.Append(actionName);
        s.Append("(");

        if (inputs.HasEntries())
        {
            foreach (var input in inputs)
            {
                s.Append($"{input.Key}={string.Join(",", input.Value.Values)}");
            }
        }

        s.Append(")");
        s.Append(relevantEntities.ToString());
        s.Append($" - {actualDeviceIds.Count} actual devices");
        return s.ToString();
    }
}
