using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Email;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;

namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Providers
{
    /// <summary>
    /// The activities an inbound e-mail adds to a ticket, created for the e-mail's sender.
    /// </summary>
    public interface IActivityProvider
    {
        Task<IEnumerable<AttachmentActivityModel>> CreateAttachmentActivities(InboundEmailModel email, UserInfoModel user);

        /// <summary>
        /// recipientIds and recipientCcIds are user ids, kept apart from the sender passed in user.
        /// </summary>
        Task<ActivityModel> CreateInboundEmailActivity(string ticketId, InboundEmailModel email, string status,
            IList<int> recipientIds, IList<int> recipientCcIds, UserInfoModel user);

        /// <summary>
        /// The given activities are attached under the activity with this id.
        /// </summary>
        Task AddChildActivities(int parentActivityId, IEnumerable<AttachmentActivityModel> childActivities);

        Task AddAttachmentActivities(ActivityModel parentActivity, InboundEmailModel email, UserInfoModel user);
    }
}
