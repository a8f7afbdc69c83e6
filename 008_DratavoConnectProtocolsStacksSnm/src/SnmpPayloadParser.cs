using Lextm.SharpSnmpLib;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Snmp
{
    /// <summary>
    /// Builds the variable bindings of a request from its definition's payload.
    /// </summary>
    public static class SnmpPayloadParser
    {
        /// <summary>
        /// Get-style definitions send their constant payload (OIDs without values). A Set sends its templated
        /// entries, filled from the parser objects (for example Settings.ApiKey), and the user-assigned entries
        /// whose OID (dotted) is among the given values; other given values are ignored.
        /// </summary>
        public static IList<Variable> PopulatePayloadVariables(SnmpMessage msgDef, IList<BaseParserObject> parserObjects, Dictionary<string, object> userAssignedValues = null)
        {
            if (!msgDef.IsSetRequest())
            {
                return msgDef.GetRequestConstantPayloadVariableList?.Where(v => v != null).ToList() ?? [];
            }

            var variables = new List<Variable>();
            foreach (var payload in msgDef.SetRequestTemplatedPayloadVariableDefinitionsByOid?.Values ?? Enumerable.Empty<SnmpPayloadData>())
            {
                var value = JsonParserUtilsNG.GetPayload(parserObjects, payload.ValueParams, payload.ValueTemplate, PayloadHandlingFlag.Strict);
                AddVariable(variables, payload, value);
            }

            foreach (var payload in msgDef.SetRequestUserAssignedPayloadVariableDefinitionsByOid?.Values ?? Enumerable.Empty<SnmpPayloadData>())
            {
                if (userAssignedValues != null && userAssignedValues.TryGetValue(payload.Key, out var value))
                {
                    AddVariable(variables, payload, value);
                }
            }

            return variables;
        }

        private static void AddVariable(List<Variable> variables, SnmpPayloadData payload, object value)
        {
            var variable = SnmpPayloadData.CreateVariable(payload.Key, value, payload.DataType, payload.SnmpDataTypeOverride);
            if (variable != null)
            {
                variables.Add(variable);
            }
        }
    }
}
