/*
 * Describes one Slack message send as an action request that carries its template, title, priority
 * and the ids it concerns. One factory builds a common request at low priority with
 * caller-supplied ids. The other builds a device-related request at medium priority, whose ids
 * come from the template's affected devices. The aggregation key passed to either one decides
 * which requests SlackBucket groups together.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Actions;

namespace Dratavo.Connect.ManagementServer.Services.Messaging
{
    public class SlackSendActionRequest : MessagingActionRequest<string>
    {
        private string title;
        private Priorities? priority;
        private IEnumerable<int> associatedIds;

        public override string Title => title;

        public override RequestTypeIds RequestTypeId => RequestTypeIds.SentSlackMessage;

        public override Priorities? Priority => priority;

        /// <summary>
        /// With no callback, nobody waits for the outcome, so the request is marked
        /// fire-and-forget.
        /// </summary>
        public override bool FireAndForget => Callback == null;

        public SlackActionTemplate SlackActionTemplate { get; private set; }

        protected override IEnumerable<int> AssociatedIds => associatedIds;

        /// <summary>
        /// The associatedIds sequence is stored as given and is not copied here.
        /// </summary>
        public static SlackSendActionRequest BuildCommonActionRequest(IEnumerable<int> associatedIds, string aggregationKey, string title, SlackActionTemplate slackActionTemplate, ActionResultCallback callback)
        {
            return new SlackSendActionRequest(associatedIds, aggregationKey, title, slackActionTemplate, Priorities.Low, callback);
        }

        protected SlackSendActionRequest(IEnumerable<int> associatedIds, string aggregationKey, string title, SlackActionTemplate slackActionTemplate, Priorities priority, ActionResultCallback callback) : base(aggregationKey, callback)
        {
            this.title = title;
            SlackActionTemplate = slackActionTemplate;
            this.priority = priority;
            this.associatedIds = associatedIds;
        }

        public static SlackSendActionRequest BuildDevicesRelatedActionRequest(string aggregationKey, string title, SlackActionTemplate slackActionTemplate, ActionResultCallback callback)
        {
            return new SlackSendActionRequest(aggregationKey, title, slackActionTemplate, Priorities.Medium, callback);
        }

        protected SlackSendActionRequest(string aggregationKey, string title, SlackActionTemplate slackActionTemplate, Priorities priority, ActionResultCallback callback) : base(aggregationKey, callback)
        {
            this.title = title;
            SlackActionTemplate = slackActionTemplate;
            this.priority = priority;
            // Select is deferred, so the ids reflect the device list when they are enumerated. For
            // example, devices with ids 4 and 9 yield 4, 9. A null template or null device list
            // gives an empty collection instead.
            associatedIds = SlackActionTemplate?.AffectedDevices != null ? SlackActionTemplate?.AffectedDevices.Select(x => x.Id) : [];
        }

        public override ActionRequestBase Detach(int idsNumberToDetach)
        {
            throw new System.NotImplementedException();
        }

        public override void OverridePriority(Priorities Priorities)
        {
        }
    }
}
