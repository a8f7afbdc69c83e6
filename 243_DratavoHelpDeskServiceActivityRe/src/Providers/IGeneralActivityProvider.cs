/*
 * Declares the lookups a general activity provider adds to the activity type provider contract: a
 * single activity or a batch of activities by id, and the child activities of one parent or of
 * several parents, each returning activity models.
 */
#region Imports

using System.Collections.Generic;
using System.Security.Claims;
using System.Web.Http;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;

#endregion

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    /// <summary>
    /// General activity type provider interface
    /// </summary>
    public interface IGeneralActivityProvider : IActivityTypeProvider
    {
        ActivityModel GetActivity(int activityId);
        IEnumerable<ActivityModel> GetActivities(IEnumerable<int> activityIds);
        IEnumerable<ActivityModel> GetActivitiesByParentId(int parentActivityId);
        IEnumerable<ActivityModel> GetActivitiesByParentIds(IEnumerable<int> parentActivityIds);
    }
}
