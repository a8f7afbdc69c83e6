/*
 * Tracks device ids as not processed or marked as processed, with single, nullable and bulk
 * overloads for marking and forgetting.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking
{
    public interface IDeviceIdTracker
    {
        HashSet<int> NotProcessedIds { get; }

        HashSet<int> MarkedAsProcessedIds { get; }

        void ForgetAsProcessed(int? deviceId);

        void ForgetAsProcessed(int deviceId);

        void ForgetAsProcessed(IEnumerable<int> deviceIds);

        /// <summary>
        /// Forgets every marked id in one call.
        /// </summary>
        void ForgetAsProcessedAll();

        void MarkAsProcessed(int? deviceId);
        
        void MarkAsProcessed(int deviceId);

        void MarkAsProcessed(IEnumerable<int> deviceIds);
    }
}
