using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dratavo.Diagnostics;
using Dratavo.ERG.Common;
using Dratavo.ERG.Entities;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Server.Server;

namespace Dratavo.ERG.Server.Utils
{
    /// <summary>
    /// Frees connection states that have been idle longer than their wait time and forgets devices
    /// whose session is older than IPCleanUpTimeInSec.
    /// </summary>
    public class CleanUp
    {
        private IProgramTrace logger;
        private ConfigurationReader config;

        public CleanUp(IProgramTrace logger, ConfigurationReader config)
        {
            this.logger = logger;
            this.config = config;
        }

        /// <summary>
        /// mainCall: the background loop, one pass every CleanupThreadWaitTimeInMilSec, run for the
        /// life of the server. Otherwise one pass, made because the state list went over
        /// MaxStateMemoryLimit; it frees idle states only when at least CleanUpTaskStateCount are idle.
        /// </summary>
        public void StartCleanUp(bool mainCall)
        {
            do
            {
                if (mainCall)
                {
                    Thread.Sleep(config.CleanupThreadWaitTimeInMilSec);
                }
                try
                {
                    List<StateObject> idleStates;
                    lock (ProxyServer.stateList)
                    {
                        idleStates = ProxyServer.stateList.Where(x => x != null && (DateTime.Now - x.lastActive).TotalMilliseconds > x.WaitTime).ToList();
                    }
                    if (mainCall || idleStates.Count >= config.CleanUpTaskStateCount)
                    {
                        foreach (StateObject state in idleStates)
                        {
                            state.Dispose();
                        }
                        logger.Write(TraceLevel.Verbose, string.Empty, "Idle states cleaned up: " + idleStates.Count);
                    }

                    if (mainCall)
                    {
                        DateTime expiry = DateTime.Now.AddSeconds(-config.IPCleanUpTimeInSec);
                        foreach (string key in ValidDeviceListWrapper.ValidDeviceIDList.Where(x => x.Value.DeviceRegisterTime < expiry).Select(x => x.Key).ToList())
                        {
                            DeviceInfo removed;
                            ValidDeviceListWrapper.TryRemove(key, out removed, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Write(TraceLevel.Error, string.Empty, ex.GetMessageForException());
                }
            }
            while (mainCall);
        }
    }
}
