/*
 * Holds one action input id with its list of string values.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public class ActionInput
{
    public string Id;
    public List<string> Values;
}
