/*
 * Holds the loaded protocols by id, along with two readiness flags. UpdateProtocolDefinitions
 * loads the received definitions, and StartAllowingConnections opens the engine to connections.
 * IsInitialized is true only after both have run, in either order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.TransactionEngine.MessageHandlers;
internal static class ProtocolManager
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType);
    private static readonly Dictionary<string, Protocol> Protocols = new();

    private static bool isAllowingConnections = false;
    private static bool isInitialized = false;

    internal static bool IsInitialized => isInitialized && isAllowingConnections;

    internal static bool GetProtocol(string id, out Protocol protocol)
    {
        // Every miss logs an error, including calls made through ValidProtocol.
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
        // Each definition loads into a new Protocol and replaces any entry with the same id only
        // if the load succeeds. A failed load is logged and the earlier entry is kept, and
        // protocols missing from the update are not removed.
        foreach (var pr in definitions.Definitions)
        {
            try
            {
                var protocol = new Protocol();
                protocol.Load(pr.Id, pr.Name, pr.Domain, pr.ProtocolProfile, pr.DeviceProfiles);
                Protocols[pr.Id] = protocol;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to load definition for protocol:{DefinitionName}", pr.Name);
            }
        }

        // Set even when the list was empty or every load failed.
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
