/*
 * Exposes two device id sets, not processed and marked as processed, with overloads that mark or
 * forget a single, nullable or many ids, and one that forgets all.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking
{
    public interface IDeviceIdTracker
    {
        HashSet<int> NotProcessedIds { get; }
        HashSet<int> MarkedAsProcessedIds { get; }
        void ForgetAsProcessed(int? deviceId);
        void ForgetAsProcessed(int deviceId);
        void ForgetAsProcessed(IEnumerable<int> deviceIds);
        void ForgetAsProcessedAll();
        void MarkAsProcessed(int? deviceId);
        void MarkAsProcessed(int deviceId);
        void MarkAsProcessed(IEnumerable<int> deviceIds);
    }
}
