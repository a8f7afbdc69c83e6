/*
 * Wraps an EmailActionTemplate as a low-priority messaging action request of type SentEmail,
 * grouped by the aggregation key it passes to the base class. Two static factories pick the
 * constructor. One takes the associated ids from the caller, and the other reads them from the
 * template's affected devices. The request is fire-and-forget when no callback is given, and
 * detaching ids throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Actions;

using Priorities = Dratavo.Connect.Common.ProcessingPriorities.Priorities;

namespace Dratavo.Connect.ManagementServer.Services.Messaging
{
    public class EmailSendActionRequest : MessagingActionRequest<string>
    {
        private readonly string title;
        private Priorities? priority;
        private IEnumerable<int> associatedIds;

        public override string Title => title;

        public override RequestTypeIds RequestTypeId => RequestTypeIds.SentEmail;

        public override Priorities? Priority => priority;

        /// <summary>
        /// Callback is held by the base class, so passing a null callback to either factory is what
        /// makes the request fire-and-forget.
        /// </summary>
        public override bool FireAndForget => Callback == null;

        public EmailActionTemplate EmailActionTemplate { get; private set; }

        protected override IEnumerable<int> AssociatedIds => associatedIds;
        
        /// <summary>
        /// Used when the caller already knows which ids the email relates to. Priority is fixed at
        /// Low and cannot be chosen here.
        /// </summary>
        public static EmailSendActionRequest BuildCommonActionRequest(IEnumerable<int> associatedIds,
            string aggregationKey, string title, EmailActionTemplate emailActionTemplate, ActionResultCallback callback)
        {
            return new EmailSendActionRequest(associatedIds, aggregationKey, title, emailActionTemplate, Priorities.Low,
                callback);
        }

        protected EmailSendActionRequest(IEnumerable<int> associatedIds, string aggregationKey, string title, EmailActionTemplate emailActionTemplate,
            Priorities priority, ActionResultCallback callback)
            : base(aggregationKey, callback)
        {
            this.title = title;
            EmailActionTemplate = emailActionTemplate;
            this.priority = priority;
            this.associatedIds = associatedIds;
        }
        
        /// <summary>
        /// Used when the ids should come from the devices listed in the template. Priority is fixed
        /// at Low here too.
        /// </summary>
        public static EmailSendActionRequest BuildDevicesRelatedActionRequest(string aggregationKey, string title,
            EmailActionTemplate emailActionTemplate, ActionResultCallback callback)
        {
            return new EmailSendActionRequest(aggregationKey, title, emailActionTemplate, Priorities.Low,
                callback);
        }

        protected EmailSendActionRequest(string aggregationKey, string title, EmailActionTemplate emailActionTemplate,
            Priorities priority, ActionResultCallback callback)
            : base(aggregationKey, callback)
        {
            this.title = title;
            EmailActionTemplate = emailActionTemplate;
            this.priority = priority;
            // A null template or null AffectedDevices gives an empty id list rather than null.
            // Select is lazy, so the ids are read from AffectedDevices each time AssociatedIds is
            // enumerated. For example, devices with ids 4 and 9 yield 4, 9.
            associatedIds = EmailActionTemplate?.AffectedDevices != null
                ? EmailActionTemplate.AffectedDevices.Select(x => x.Id)
                : Array.Empty<int>();
        }

        /// <inheritdoc cref="ActionRequestBase.Detach" />
        public override ActionRequestBase Detach(int idsNumberToDetach)
            => throw new NotSupportedException("Detaching is not supported for email requests.");

        public override void OverridePriority(Priorities Priorities)
        {
        }
    }
}
