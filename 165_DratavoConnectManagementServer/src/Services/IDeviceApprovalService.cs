namespace Dratavo.Connect.ManagementServer.Services;

using Database;
using DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;

/// <summary>
/// A service which handles logic between devices management and permissions.
/// </summary>
public interface IDeviceApprovalService
{
    /// <summary>
    /// Must be called before approval runs, since the firing service is handed in here and not
    /// through the constructor.
    /// </summary>
    void Init(IDeviceActionFiringService deviceActionFiringService);
    /// <summary>
    /// Handlers are added and removed in pairs; unregister the same handler instance that was
    /// registered.
    /// </summary>
    void RegisterDeviceEnrolledListener(DeviceEnrolledHandler handler);
    void UnRegisterDeviceEnrolledListener(DeviceEnrolledHandler handler);

    /// <summary>
    /// Approve devices.
    /// </summary>
    /// <param name="context">database object; will be used for save changes.</param>
    /// <param name="devices">device identifiers.</param>
    Task ApproveDevicesAsync(ApplicationDbContext context, IEnumerable<int> devices);

    /// <summary>
    /// Approve devices within enrollment rule and check which stage was assigned (approved or pre-approved).
    /// </summary>
    /// <param name="context">Database object; will be used for save changes.</param>
    /// <param name="devices">A list of device identifiers which should be approved.</param>
    public Task<(IDictionary<int, bool> approvalResults, bool deviceLimitReached)> ApproveDevicesForEnrollmentRule(
        ApplicationDbContext context,
        IEnumerable<IDevice> devices);
}
