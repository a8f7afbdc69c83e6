/*
 * Declares how device view data is built: loading a view for a device type, info cards for one
 * device, excluded properties per device type, forms for actions, and a paged list of devices with
 * notes and status flag history. Methods that read stored state take the caller's
 * ApplicationDbContext; LoadDeviceView and GetActionForms do not.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews.Cards;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.DeviceViews
{
    public interface IDeviceViewService
    {
        void LoadDeviceView(DeviceType type);
        IEnumerable<InfoCardView> GetInfoCards(ApplicationDbContext context, int deviceId, bool evaluateHideCondition);
        Dictionary<int, IEnumerable<string>> GetExcludedDeviceTypeProperties(ApplicationDbContext context,
          IEnumerable<int> deviceTypeIds);
        IEnumerable<ActionFormView> GetActionForms(IEnumerable<Action> actions);
        /// <summary>
        /// Applies free-text query, sorting and skip/take paging over the given device ids, uses
        /// device-in-group links supplied by the caller, and takes evaluateHideCondition as
        /// GetInfoCards does.
        /// </summary>
        Task<IEnumerable<DeviceWithNotesAndStatusFlagHistoryView>> GetDevicesInfoWithNotesAndStatusFlagHistory(ApplicationDbContext context,
            IReadOnlyList<int> deviceIds, bool evaluateHideCondition, ICollection<DeviceInDeviceGroup> deviceInDeviceGroups, string query, string sortProperty,
             bool sortAsc, int skip, int take);
    }
}
