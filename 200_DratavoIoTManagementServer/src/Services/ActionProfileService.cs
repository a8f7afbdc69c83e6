/*
 * Validates action profile requests and forwards them to the database layer, then wraps the stored
 * entities in view objects for callers. Adding checks four things in order before the database
 * service saves the profile: the view exists, it has a name, it refers to an existing device type,
 * and no other profile uses the name. Listing fetches a page of results and maps each item to a
 * view, while deleting passes the id straight through. Every method takes the caller's database
 * context and hands it on unchanged.
 */
using System.Linq;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Helpers;
using Dratavo.IoT.ManagementServer.Services.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services
{
    public class ActionProfileService : IActionProfileService
    {
        public ActionProfileService(IActionProfileDatabaseService actionProfileDatabaseService, IDeviceTypesDatabaseService deviceTypesDatabaseService)
        {
            ActionProfileDatabaseService = actionProfileDatabaseService;
            DeviceTypesDatabaseService = deviceTypesDatabaseService;
        }

        private IActionProfileDatabaseService ActionProfileDatabaseService { get; }

        private IDeviceTypesDatabaseService DeviceTypesDatabaseService { get; }

        public ActionProfileView AddActionProfile(ApplicationDbContext context, ActionProfileView actionProfileView)
        {
            if (actionProfileView == null)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidArgumentActionProfile, "actionProfileView");
            }

            if (actionProfileView.Name == null)
            {
                throw new InvalidArgumentException(ErrorCode.AddActionProfileNoName, "Name");
            }

            // The device type is checked before the name, so a request with both a bad type and a
            // duplicate name reports the device type error.
            if (DeviceTypesDatabaseService.FindById(context, actionProfileView.DeviceTypeId) == null)
            {
                throw new EntityNotFoundException(ErrorCode.INVALID_DEVICE_TYPE_ID, actionProfileView.DeviceTypeId, $"Invalid device type id:'{actionProfileView.DeviceTypeId}'");
            }

            if (ActionProfileDatabaseService.FindByName(context, actionProfileView.Name) != null)
            {
                throw new InvalidArgumentException(ErrorCode.AddActionProfileNameInUse, actionProfileView.Name, $"Action profile name '{actionProfileView.Name}' is already in use");
            }

            return new ActionProfileView(ActionProfileDatabaseService.AddActionProfile(context, actionProfileView));
        }

        public PaginatedItems<ActionProfileView> GetActionProfiles(ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            var res = ActionProfileDatabaseService.GetActionProfiles(context, query, sortProperty, sortAsc, skip, take);
            var items = res.Items.Select(actionProfile => new ActionProfileView(actionProfile)).ToList();
            // TotalCount is copied unchanged from the database result; only the items are mapped
            // to views.
            return new PaginatedItems<ActionProfileView> { Items = items, TotalCount = res.TotalCount };
        }

        public void DeleteActionProfile(ApplicationDbContext context, int actionProfileId)
        {
            // An unknown id surfaces as the EntityNotFoundException thrown by the database
            // service.
            ActionProfileDatabaseService.Delete(context, actionProfileId);
        }
    }
}
