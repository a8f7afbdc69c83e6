/*
 * Holds the loaded protocol definitions by id, along with two start-up flags.
 * UpdateProtocolDefinitions loads each definition into a new Protocol and replaces the entry for
 * its id. IsInitialized becomes true only after definitions have been updated and
 * StartAllowingConnections has been called, in either order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Serilog;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ProtocolDefinitions.Loader;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.TransactionEngine.MessageHandlers
{
    internal static class ProtocolManager
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Dictionary<string, Protocol> Protocols = new Dictionary<string, Protocol>();
        private static bool isAllowingConnections = false;
        private static bool isInitialized = false;

        internal static bool IsInitialized => isInitialized && isAllowingConnections;

        internal static bool GetProtocol(string id, out Protocol protocol)
        {
            // A null id makes the dictionary throw ArgumentNullException. A miss is logged as an
            // error on every call, including calls through ValidProtocol.
            if (!Protocols.TryGetValue(id, out protocol))
            {
                Log.Error("Failed to find protocol matching id:{Id}", id);
                return false;
            }

            return true;
        }

        internal static void UpdateProtocolDefinitions(Communication.ProtocolDefinitions definitions)
        {
            Log.Debug("Updating protocol definitions ...");
            foreach (var definition in definitions.Definitions)
            {
                try
                {
                    // The entry is replaced only after Load succeeds, so a failing definition
                    // keeps any earlier version for its id. Ids absent from the update keep their
                    // entries.
                    var paDefinition = new Protocol();
                    paDefinition.Load(definition.Id, definition.Name, definition.Domain, definition.ProtocolProfile, definition.DeviceProfiles);
                    Protocols[definition.Id] = paDefinition;
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "Failed to load definition for protocol:{DefinitionName}", definition.Name);
                }
            }

            // Set even when every definition failed to load.
            isInitialized = true;
            Log.Information("Done updating protocol definitions");
        }

        internal static void StartAllowingConnections()
        {
            Log.Debug("Start allowing PG connections.");
            isAllowingConnections = true;
        }

        internal static bool ValidProtocol(string id)
        {
            return GetProtocol(id, out _);
        }
    }
}
