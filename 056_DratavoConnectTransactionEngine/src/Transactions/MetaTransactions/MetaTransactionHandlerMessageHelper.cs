using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.TransactionEngine.MessageHandlers;
using System.Collections.Generic;

namespace Dratavo.Connect.TransactionEngine.Transactions.MetaTransactions
{
    using Transaction = Dratavo.Connect.ProtocolDefinitions.Parser.Transaction;

    /// <summary>
    /// Produces objects related for a specific device, profile and a transaction 
    /// </summary>
    public class MetaTransactionHandlerMessageHelper
    {
        /// <summary>
        /// Extracts the required objects: protocol, device definition, profile properties, transaction definition.
        /// Not thrown an exception if not all objects are found, as a part of a task is accomplished.
        /// </summary>
        public virtual void ResolveMetatransactionRelatedObjects(string protocolId,
            string deviceProfileApiId,
            string profileId,
            string messageId,
            out Protocol protocol,
            out Device deviceDefinition,
            out Dictionary<string, ProfileProperty> profile,
            out Transaction transaction)
        {
            // All outputs are set to null first, so an early return leaves every later lookup
            // null.
            deviceDefinition = null;
            profile = null;
            transaction = null;

            // Each lookup depends on the one before: the device type and profile need the
            // protocol, and the action needs the device definition.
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

            transaction = MessageHelper.GetReceiveInitiatedTransaction(deviceDefinition.Transaction, messageId);
        }
    }
}
