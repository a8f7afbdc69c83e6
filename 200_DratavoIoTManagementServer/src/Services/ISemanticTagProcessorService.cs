/*
 * Declares one synchronous call that processes incoming alerts from a list of semantic tags for a
 * given device, protocol adapter and protocol.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Services;

public interface ISemanticTagProcessorService
{
    void ProcessIncomingAlerts(ApplicationDbContext context, List<SemanticTag> semanticTags,
        int deviceId, int protocolAdapterId, int protocolId);
}
