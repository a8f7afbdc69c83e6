/*
 * Declares device approval. Init supplies the IDeviceActionFiringService, enrolled-device
 * listeners can be registered and removed, and approval runs either by device id or for an
 * enrollment rule.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Actions;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IDeviceApprovalService
{
    void Init(IDeviceActionFiringService deviceActionFiringService);
    void RegisterDeviceEnrolledListener(DeviceEnrolledHandler handler);
    void UnRegisterDeviceEnrolledListener(DeviceEnrolledHandler handler);
    Task ApproveDevicesAsync(ApplicationDbContext context, IEnumerable<int> devices);
    /// <summary>
    /// Returns a bool per device, keyed by int, together with a flag for a de-duplication error.
    /// </summary>
    Task<(IDictionary<int, bool> result, bool hasDeDupError)> ApproveDevicesForEnrollmentRule(ApplicationDbContext context, IEnumerable<IDevice> devices);
}
