/*
 * Carries one named action input as an id with its list of string values.
 */
namespace Dratavo.Connect.ManagementServer.Rules.Engine2
{
    public class ActionInput
    {
        public string Id;
        public List<string> Values;
    }
}
