/*
 * Set of protocol definitions sent to the transaction engine; its log form shows only how many
 * there are.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class ProtocolDefinitions
    {
        public List<ProtocolDefinition> Definitions { get; set; } = new();

        public override string ToString()
        {
            return $"{nameof(ProtocolDefinitions)} #Definitions:{Definitions.Count}";
        }
    }
}
