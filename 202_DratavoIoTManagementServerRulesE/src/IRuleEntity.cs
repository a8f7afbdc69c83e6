/*
 * Declares a rule instance: its id, read-only lists of the device, type, group and group-type
 * contexts it covers, its time zone and time intervals, the lifecycle calls Start, Stop and
 * Delete, and callbacks through which selection triggers and events report back to it.
 */
using System.Collections.Generic;
using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.RuleEngine.Rule;

namespace Dratavo.IoT.ManagementServer.Rules.Engine
{
    public interface IRuleEntity
    {
        int Id { get; }
        IReadOnlyList<IDeviceContext> Devices { get; }
        IReadOnlyList<ITypeContext> DeviceTypes { get; }
        IReadOnlyList<IGroupContext> DeviceGroups { get; }
        IReadOnlyList<IGroupTypeContext> DeviceGroupTypes { get; }
        string TimeZoneId { get; }
        List<TimeInterval> TimeIntervals { get; }

        void Evaluate();
        void Start(bool initialTransitionEvalValue = false, IEnumerable<int> evalTrueDeviceIds = null);
        void Stop();
        void Delete();
        void SelectionTriggerFired(string selection, int deviceId);
        void SelectionTriggerHandleFailure(int deviceId);
        void EventFired();
    }
}
