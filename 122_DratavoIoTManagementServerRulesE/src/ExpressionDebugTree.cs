/*
 * Builds an ExpressionDebugNode tree as a stack: PushNew opens a child of the current node, Pop
 * returns to its parent, and the setters write to whichever node is current.
 */
using Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public class ExpressionDebugTree
{
    public string ruleName;

    public ExpressionDebugNode root;
    private ExpressionDebugNode curr;

    public ExpressionEvalResult evalResult;

    /// <summary>
    /// The first call creates the root and later calls attach under curr, so AddInfo and the other
    /// setters need at least one PushNew before them.
    /// </summary>
    public void PushNew()
    {
        var node = new ExpressionDebugNode();
        if (root == null)
        {
            root = node;
        }
        else
        {
            node.parent = curr;
            curr.kids.Add(node);
        }
        curr = node;
    }

    public void Pop()
    {
        if (curr != root)
        {
            curr = curr.parent;
        }
    }

    public void AddInfo(string info)
    {
        curr.infos.Add(info);
    }

    internal void SetResult(ExpressionEvalResultEnum result)
    {
        curr.result = result;
    }

    public void SetDevices(List<int> devices)
    {
        curr.devices = devices;
    }

    public void SetType(string type)
    {
        curr.type = type;
    }

    public override string ToString()
    {
        return root.ToString(0);
    }
}
