/*
 * Resolves the objects that a timeout response needs, following the chain protocol, then device
 * type by API id, then profile, then the transaction started by a given message id. Each lookup
 * depends on the one before it, so the first null ends the chain and every later out value is left
 * null. The method is virtual, so a subclass can replace it.
 */
using System.Collections.Generic;
using Dratavo.IoT.ProtocolDefinitions.Loader;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.TransactionEngine.MessageHandlers;
namespace Dratavo.IoT.TransactionEngine.Transactions.MetaTransactions
{
    public class MetaTransactionHandlerMessageHelper
    {
        public virtual void ResolveMetatransactionRelatedObjects(string protocolId,
            string deviceProfileApiId,
            string profileId,
            string messageId,
            out Protocol protocol,
            out Device deviceDefinition,
            out Dictionary<string, ProfileProperty> profile,
            out Transaction transaction)
        {
            // Set before the lookups, so every early return leaves a defined null for the caller
            // to test.
            deviceDefinition = null;
            profile = null;
            transaction = null;

            protocol = MessageHelper.GetProtocol(protocolId);
            if (protocol == null)
            {
                return;
            }

            deviceDefinition = MessageHelper.GetDeviceTypeByApiId(protocol, deviceProfileApiId);
            if (deviceDefinition == null)
            {
                return;
            }

            profile = MessageHelper.GetDeviceProfile(protocol, profileId);
            if (profile == null)
            {
                return;
            }

            // Only the device type's own transactions are searched for the one started by
            // messageId.
            transaction = MessageHelper.GetReceiveInitiatedTransaction(deviceDefinition.Transaction, messageId);
            if (transaction == null)
            {
                return;
            }
        }

    }
}
