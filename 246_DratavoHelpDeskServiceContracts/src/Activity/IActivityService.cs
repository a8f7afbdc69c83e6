namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The activity service: the activity streams of tickets.
    /// </summary>
    public interface IActivityService : IBasicConnection
    {
        Task<ActivityModel> CreateActivity(ActivityModel activityModel);

        Task<ActivityModel> CreateChildActivity(int id, ActivityModel newActivity);

        Task<ActivityModel> GetActivity(int id);
    }
}
