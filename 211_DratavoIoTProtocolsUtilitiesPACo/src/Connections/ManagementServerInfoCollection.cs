/*
 * Keeps the current list of management server endpoints under a lock and reconciles it with a
 * newly received list. UpdateCollection compares the boss entry and the host:port pairs of both
 * lists inside the lock, and replaces the stored list with fresh copies when anything differs.
 * Then, outside the lock, it raises ManagementServersListUpdated with the added and removed
 * entries and BossChanged with the new boss. Handler exceptions are logged and make the return
 * value false instead of propagating. AddEndpoint only appends an endpoint whose host and port are
 * not yet present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.Protocols.Utilities.PACommon.Connections
{
    /// <summary>
    /// A collection of MS endpoints used in MsAverageCounter
    /// </summary>
    public class ManagementServerInfoCollection : IManagementServerInfoCollection
    {

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Guards every read and write of endpoints; the list field itself is reassigned in
        /// UpdateCollection, so this separate object is what gets locked.
        /// </summary>
        readonly object listLocker = new object();

        List<ManagementServerInfo> endpoints = new List<ManagementServerInfo>();


        /// <summary>
        /// Occurs when updated.
        /// </summary>
        public event Action<ManagementServerInfo> BossChanged;


        /// <summary>
        /// Occurs when updated.
        /// </summary>
        public event Action<IEnumerable<ManagementServerInfo>, IEnumerable<ManagementServerInfo>> ManagementServersListUpdated;


        public IEnumerable<ManagementServerInfo> Endpoints
        {
            get
            {
                lock (listLocker)
                {
                    // Returns a copy so callers can enumerate it while another thread adds to or
                    // replaces the stored list.
                    return endpoints.Select(x => x).ToList();
                }
            }
        }


        public void AddEndpoint(ManagementServerInfo endpoint)
        {
            lock (listLocker)
            {
                // Duplicates are judged by host and port only, so an existing entry keeps its own
                // IsBoss flag.
                if (!endpoints.Any(x=>x.Host == endpoint.Host && x.Port == endpoint.Port))
                {
                    endpoints.Add(endpoint);
                }
            }
        }


        /// <summary>
        /// Updates collection.
        /// </summary>
        /// <param name="newEndpoints">New endpoints.</param>
        /// <returns>True, if all processors finished well, false, if any of them failed.</returns>
        public bool UpdateCollection(IEnumerable<ManagementServerInfo> newEndpoints)
        {
            // The old contents are captured here only for the debug log below.
            var initString = ToString();

            ManagementServerInfo bossInMs;
            bool isBossChanged;
            List<ManagementServerInfo> added;
            List<ManagementServerInfo> removed;

            lock (listLocker)
            {
                var bossInThis = endpoints.FirstOrDefault(x => x.IsBoss);
                bossInMs = newEndpoints.FirstOrDefault(x => x.IsBoss);
                // Two lists with no boss count as unchanged. A boss moving from a:1 to a:2 differs
                // in port and counts as a change.
                isBossChanged = (bossInThis == null && bossInMs != null) || (bossInThis != null && bossInMs == null) || bossInThis?.Port != bossInMs?.Port || bossInThis?.Host != bossInMs?.Host;

                // Entries are matched by host and port, so an entry that differs only in its boss
                // flag is in neither added nor removed.
                added = newEndpoints.Where(x => !endpoints.Any(y => x.Host == y.Host && x.Port == y.Port)).ToList();
                removed = endpoints.Where(x => !newEndpoints.Any(y => x.Host == y.Host && x.Port == y.Port)).ToList();

                if (isBossChanged || added.Any() || removed.Any())
                {
                    //MS list, not containing this endpoint, MS can decide unregister us
                    endpoints = newEndpoints.Select(x => new ManagementServerInfo(x.Host, x.Port, x.IsBoss)).ToList();
                }
            }

            var isSuccess = true;
            var updateString = ToString();

            Log.Debug($"Start to update MSs collection from: ({initString}) to: ({updateString})");

            if (ManagementServersListUpdated != null)
            {
                if (added.Any() || removed.Any())
                {
                    try
                    {
                        ManagementServersListUpdated.Invoke(added, removed);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Can not process a added MSs info", e);
                        isSuccess = false;
                    }
                }
            }

            // BossChanged is invoked with null when the new list has no boss.
            if (isBossChanged && BossChanged != null)
            {
                try
                {
                    BossChanged.Invoke(bossInMs);
                }
                catch (Exception e)
                {
                    Log.Error("Can not update a boss info", e);
                    isSuccess = false;
                }
            }

            // True when no invoked handler threw, which includes the case where nothing changed.
            return isSuccess;
        }

        public override string ToString()
        {
            lock (listLocker)
            {
                return string.Join(", ", endpoints.Select(x => $"{x.Host}:{x.Port}({x.IsBoss})"));
            }
        }

    }
}
