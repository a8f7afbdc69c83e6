using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews.Forms;

namespace Dratavo.IoT.ManagementServer.Services
{

    /// <summary>
    ///     ActionRulesService interface..
    /// </summary>
    public interface IActionRulesService
    {

        /// <summary>
        ///     Gets the device action form view based on action id and device id that given as parameter.
        /// </summary>
        /// <param name="dbContext">Database Object.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="actionId">The action identifier.</param>
        /// <returns>Returns device action form view.</returns>
        ValueTask<ActionFormView> GetDeviceAction(ApplicationDbContext dbContext, int deviceId, string actionId);

        /// <summary>
        ///     Gets the device action form views based on device id.
        /// </summary>
        /// <param name="dbContext">Database Object.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="evaluateHideCondition">if set to <c>true</c> [evaluate hide condition].</param>
        /// <param name="showForUnenrolledDevices">If true will return actions marked as showOnUnenrolledDevices.</param>
        /// <returns>Returns collection of device form view.</returns>
        ValueTask<IEnumerable<ActionFormView>> GetDeviceActions(ApplicationDbContext dbContext, int deviceId, bool evaluateHideCondition, bool showForUnenrolledDevices);

        /// <summary>
        /// Gets the device type action form views based on device type ids.
        /// </summary>
        /// <param name="dbContext">Database Object.</param>
        /// <param name="deviceTypeIds">The device type ids.</param>
        /// <param name="userPermissions">The user permissions.</param>
        /// <param name="permFilterDeviceIds">The perm filter device ids.</param>
        /// <param name="permFilterDeviceGroupIds">The perm filter device group ids.</param>
        /// <returns>
        /// Collection of device type form view.
        /// </returns>
        ValueTask<Dictionary<int, IEnumerable<ActionFormView>>> GetDeviceTypeActions(ApplicationDbContext dbContext, int[] deviceTypeIds, IReadOnlyDictionary<DataStructures.Permissions.PermissionTypes, DataStructures.Permissions.FunctionPermissions> userPermissions, int[] permFilterDeviceIds, int[] permFilterDeviceGroupIds);
    }
}
