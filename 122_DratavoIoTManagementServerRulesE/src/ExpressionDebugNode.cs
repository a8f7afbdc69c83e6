/*
 * One node of an expression evaluation trace, holding its type, notes, result, produced actions
 * and child nodes.
 */
using System.Text;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public class ExpressionDebugNode
{
    public List<ExpressionDebugNode> kids = new();
    public List<string> infos = new();
    public List<int> devices = new();
    public List<string> resultActions = new();
    public string type;
    public ExpressionDebugNode parent;
    public ExpressionEvalResultEnum result;

    /// <summary>
    /// Indents four spaces per level, so level 2 gives eight spaces, and recurses into the kids at
    /// level plus one; devices and parent are not printed.
    /// </summary>
    public string ToString(int level = 0)
    {
        var tab = new string(' ', level * 4);
        var sb = new StringBuilder();
        sb.AppendLine($"{tab}type: {type}");
        foreach (var info in infos)
        {
            sb.AppendLine($"{tab}info: {info}");
        }
        sb.AppendLine($"{tab}result: {result}");
        foreach (var resultAction in resultActions)
        {
            sb.AppendLine($"{tab}action: {resultAction}");
        }
        foreach (var kid in kids)
        {
            sb.AppendLine($"{kid.ToString(level + 1)}");
        }

        return sb.ToString();
    }
}
