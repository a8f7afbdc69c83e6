/*
 * Declares the contract for building device view data: loading the view for a device type,
 * producing info cards for one device, listing excluded properties per device type, turning
 * actions into form views, and returning a filtered, sorted, paged list of devices with their
 * notes and status flag history. Most members take the caller's ApplicationDbContext rather than
 * opening their own, so the caller controls the context lifetime.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Cards;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.DeviceViews;

public interface IDeviceViewService
{
    /// <summary>
    /// Takes no context and returns nothing, so whatever it loads stays inside the implementing
    /// service rather than being handed back to the caller.
    /// </summary>
    void LoadDeviceView(DeviceType type);

    // Cards
    IEnumerable<InfoCardView> GetInfoCards(ApplicationDbContext context, int deviceId, bool evaluateHideCondition);

    Dictionary<int, IEnumerable<string>> GetExcludedDeviceTypeProperties(ApplicationDbContext context, IEnumerable<int> deviceTypeIds);

    //Actions
    IEnumerable<ActionFormView> GetActionForms(IEnumerable<Action> actions);

    //Device Info with notes and flag
    Task<IEnumerable<DeviceWithNotesAndStatusFlagHistoryView>> GetDevicesInfoWithNotesAndStatusFlagHistory(
                                ApplicationDbContext context,
                                IReadOnlyList<int> deviceIds,
                                bool evaluateHideCondition,
                                ICollection<DeviceInDeviceGroup> deviceInDeviceGroups,
                                string query,
                                string sortProperty,
                                bool sortAsc,
                                int skip,
                                int take);
}
