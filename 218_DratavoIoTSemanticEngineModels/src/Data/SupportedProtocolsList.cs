/*
 * Converts the parsed supported protocols into SupportedProtocolDataType entries once, at
 * construction, and returns that same list on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class SupportedProtocolsList : ISupportedProtocolsList
    {
        private readonly List<SupportedProtocolDataType> _protocols;

        public SupportedProtocolsList(
            IEnumerable<SupportedProtocol> protocols)
        {
            // A null input produces an empty list rather than null.
            _protocols = protocols?
                .Select(ConvertSupportedProtocolToDatatype)
                .ToList() ?? new List<SupportedProtocolDataType>();
        }

        public List<SupportedProtocolDataType> GetSupportedProtocols()
        {
            return _protocols;
        }

        private static SupportedProtocolDataType ConvertSupportedProtocolToDatatype(SupportedProtocol protocol)
        {
            // Only Label and ProtocolInternalId are copied. Name keeps its default "?" and
            // ProtocolId stays 0, so ToString shows "?" together with the label.
            var proto = new SupportedProtocolDataType
            {
                Label = protocol.Label,
                ProtocolInternalId = protocol.ProtocolId,
            };

            return proto;
        }
    }
}
