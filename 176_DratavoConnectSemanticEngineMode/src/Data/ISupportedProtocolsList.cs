/*
 * Supplies the converted list of protocols supported by a device definition.
 */
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine.Models.Data;

public interface ISupportedProtocolsList
{
    List<SupportedProtocolDataType> GetSupportedProtocols();
}
