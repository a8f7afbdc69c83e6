using System.Collections.Generic;

using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Handles alerts carried as semantic tags from device messages.
/// </summary>
public interface ISemanticTagProcessorService
{
    /// <summary>
    /// Process the incoming <see cref="SemanticTag" /> alert and it's properties.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="semanticTags">SemanticTag to be processed.</param>
    /// <param name="deviceId"> The device Id in incoming request.</param>
    /// <param name="protocolAdapterId"> The protocol adapter Id in incoming request.</param>
    /// <param name="protocolId">The protocol Id in incoming request.</param>
    void ProcessIncomingAlerts(ApplicationDbContext context, List<SemanticTag> semanticTags, int deviceId, int protocolAdapterId, int protocolId);
}
