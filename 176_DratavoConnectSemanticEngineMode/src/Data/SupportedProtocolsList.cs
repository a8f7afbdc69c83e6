/*
 * Converts the parsed supported protocols once, at construction, and returns that same list on
 * every call.
 */
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine.Models.Data;

public class SupportedProtocolsList : ISupportedProtocolsList
{
    public SupportedProtocolsList(IEnumerable<Dratavo.Connect.SemanticEngine.Parser.SupportedProtocol>? protocols)
    {
        // A null input gives an empty list rather than null.
        this._protocols = protocols?.Select(ConvertSupportedProtocolToDatatype).ToList() ?? [];
    }

    public List<SupportedProtocolDataType> GetSupportedProtocols()
    {
        return this._protocols;
    }

    private static SupportedProtocolDataType ConvertSupportedProtocolToDatatype(SupportedProtocol protocol)
    {
        // Only the label and the protocol id are copied, so Name keeps its default "?" and
        // ProtocolId stays 0.
        return new SupportedProtocolDataType
        {
            Label = protocol.Label,
            ProtocolInternalId = protocol.ProtocolId
        };
    }

    private readonly List<SupportedProtocolDataType> _protocols;
}
