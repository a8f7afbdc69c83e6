namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System.Collections.Generic;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Operations;

/// <summary>
/// A parsed protocol definition: its messages, transactions and devices, and the semantic model
/// they are checked against.
/// </summary>
public interface IDomain
{
    ProtocolDefinition ProtocolDefinition { get; }

    List<Transaction> Transactions { get; }

    /// <summary>
    /// The messages of this domain and of the domains it imports.
    /// </summary>
    List<MessageCollection> AllMessages { get; }

    bool TryGetMessage(string messageId, out MessageCollection message);

    bool TryGetTransaction(string transactionId, out Transaction transaction);

    bool TryGetSemanticProperty(string propertyId, out ISemanticProperty property);

    ISemanticOperation GetSemanticOperation(string operationId);

    bool IsValidDeviceTransaction(string deviceId, string transactionSemanticId);

    bool IsValidSpecificDeviceProperty(string deviceId, string propertyId);
}
