/*
 * Supplies an entity's supported protocols as SupportedProtocolDataType entries.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public interface ISupportedProtocolsList
    {
        List<SupportedProtocolDataType> GetSupportedProtocols();
    }
}
