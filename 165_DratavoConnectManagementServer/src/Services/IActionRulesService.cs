using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Parser;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Action Rules service.
/// </summary>
public interface IActionRulesService
{
    /// <summary>
    /// Gets the action for the device.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="deviceId">The device id.</param>
    /// <param name="actionId">The id of the action.</param>
    /// <returns>The action.</returns>
    ValueTask<ActionFormView?> GetDeviceAction(ApplicationDbContext dbContext, int deviceId, string actionId);

    /// <summary>
    /// Gets the actions for the device.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="deviceId">The device id.</param>
    /// <param name="evaluateHideCondition">Whether to evaluate the hide condition of the action and filter the action out if needed.</param>
    /// <param name="showForUnenrolledDevices">Whether to return the device actions for unenrolled devices, too. The hide condition for the action can be ignored too.</param>
    /// <returns>The actions.</returns>
    ValueTask<IEnumerable<ActionFormView>> GetDeviceActions(ApplicationDbContext dbContext, int deviceId, bool evaluateHideCondition, bool showForUnenrolledDevices);

    /// <summary>
    /// Gets the action for the device type.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="deviceTypeIds">The device type ids.</param>
    /// <param name="userPermissions">
    /// Per feature special permissions assigned to the user.
    /// If given, only those features will be returned that user has permission for.
    /// </param>
    /// <param name="permFilterDeviceIds">
    /// Device ids that by providing a device type id would enforce permission checks based on the
    /// devices referenced by this array.
    /// </param>
    /// <param name="permFilterDeviceGroupIds">
    /// Groups ids that by providing a device type id would enforce permission checks based on the
    /// groups referenced by this array.
    /// </param>
    /// <returns>The actions.</returns>
    ValueTask<Dictionary<int, IEnumerable<ActionFormView>>> GetDeviceTypeActions(
        ApplicationDbContext dbContext, int[] deviceTypeIds,
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions>? userPermissions,
        int[] permFilterDeviceIds, int[] permFilterDeviceGroupIds);
}
