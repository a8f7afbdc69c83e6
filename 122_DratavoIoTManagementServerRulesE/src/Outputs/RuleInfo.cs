/*
 * Carries a rule's numeric id, its name and its RuleType as public fields.
 */
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Outputs
{
    public class RuleInfo
    {
        public int id;
        public string name;
        public RuleType type;
    }
}
