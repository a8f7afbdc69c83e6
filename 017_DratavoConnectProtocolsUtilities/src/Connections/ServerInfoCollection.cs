/*
 * Holds the current list of server endpoints behind a lock and turns a fresh list into change
 * events. UpdateCollection compares entries by host and port and swaps in copies of the new list
 * when membership or the boss differs. After the lock is released it raises ServersListUpdated
 * with the added and removed entries, then BossChanged with the new boss. This order lets a
 * subscriber that adds connections have them in place before the boss is resolved.
 */
using System.Reflection;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

public class ServerInfoCollection : IServerInfoCollection
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);

    public string FriendlyName { get; init; }
    public event Action<ServerInfo> BossChanged;
    public event Action<IEnumerable<ServerInfo>, IEnumerable<ServerInfo>> ServersListUpdated;

    private readonly object listLocker = new();
    private List<ServerInfo> endpoints = new();

    public ServerInfoCollection(string friendlyName)
    {
        FriendlyName = friendlyName;
    }

    public IEnumerable<ServerInfo> Endpoints
    {
        get
        {
            lock (listLocker)
            {
                // Returns a new list, so callers can enumerate it without holding the lock; the
                // ServerInfo items are immutable.
                return endpoints.Select(x => x).ToList();
            }
        }
    }

    public void AddEndpoint(ServerInfo endpoint)
    {
        lock (listLocker)
        {
            // An endpoint whose host and port are already present is ignored, and no event is
            // raised for an addition.
            if (!endpoints.Any(x => x.Host == endpoint.Host && x.Port == endpoint.Port))
            {
                endpoints.Add(endpoint);
            }
        }
    }

    public bool UpdateCollection(IEnumerable<ServerInfo> newEndpoints)
    {
        var oldValue = ToString();

        bool bossChanged;
        List<ServerInfo> newEndpointsNotInCurrentList;
        List<ServerInfo> currentEndpointsNotInNewList;
        ServerInfo newBoss;

        lock (listLocker)
        {
            var oldBoss = endpoints.FirstOrDefault(x => x.IsBoss);
            newBoss = newEndpoints.FirstOrDefault(x => x.IsBoss);
            // Changed when exactly one side has a boss, or both do with a different host or port.
            // For example, old a:1 and new a:2 counts as a change, while neither side having a
            // boss does not.
            bossChanged = (oldBoss != null || newBoss != null) && (oldBoss == null || newBoss == null || oldBoss.Port != newBoss.Port
                                                                                                      || oldBoss.Host != newBoss.Host);

            newEndpointsNotInCurrentList = newEndpoints
                .Where(x => !endpoints.Any(y => x.Host == y.Host && x.Port == y.Port)).ToList();
            currentEndpointsNotInNewList = endpoints
                .Where(x => !newEndpoints.Any(y => x.Host == y.Host && x.Port == y.Port)).ToList();

            // The stored list is replaced only on a boss or membership change; differences only in
            // the IsBoss flags of other entries leave the old list in place.
            if (bossChanged || newEndpointsNotInCurrentList.Any() || currentEndpointsNotInNewList.Any())
            {
                // Stored as new ServerInfo copies in a materialized list, so later changes to the
                // source enumerable do not affect it.
                endpoints = newEndpoints.Select(x => new ServerInfo(x.Host, x.Port, x.IsBoss)).ToList();
            }
        }

        var succeeded = true;
        var newValue = ToString();
        Log.Debug($"Start to update {FriendlyName} collection from: ({oldValue}) to: ({newValue})");
        // Each handler failure is logged and makes the result false, but it does not stop the boss
        // event below from being raised.
        if (ServersListUpdated != null && (newEndpointsNotInCurrentList.Any() || currentEndpointsNotInNewList.Any()))
        {
            try
            {
                ServersListUpdated.Invoke(newEndpointsNotInCurrentList, currentEndpointsNotInNewList);
            }
            catch (Exception ex)
            {
                Log.Error($"Can not process a added {FriendlyName}s info", ex);
                succeeded = false;
            }
        }

        if (bossChanged && BossChanged != null)
        {
            try
            {
                BossChanged.Invoke(newBoss);
            }
            catch (Exception ex)
            {
                Log.Error($"Can not update a {FriendlyName} boss info", ex);
                succeeded = false;
            }
        }

        return succeeded;
    }

    public override string ToString()
    {
        lock (listLocker)
        {
            return $"{FriendlyName} " + string.Join(", ", endpoints.Select(x => $"{x.Host}:{x.Port}({x.IsBoss})"));
        }
    }
}
