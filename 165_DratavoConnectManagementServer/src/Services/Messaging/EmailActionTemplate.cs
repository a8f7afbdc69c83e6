/*
 * Carries the content and addressing of one email: recipients, subject, plain and optional HTML
 * bodies, named attachment streams, optional feedback data, template id, action name and the
 * devices it concerns.
 */
using System.Collections.Generic;
using System.IO;

using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Messaging
{
    public class EmailActionTemplate
    {
        public EmailMessageTypes MessageType { get; set; }
        public string[] Recipients { get; set; }
        public string Subject { get; set; } // Email message subject.
        public string PlainBody { get; set; } // Plain text email body.
        public string? HtmlBody { get; set; } // Html format of the email body.
        public Dictionary<string, Stream> AttachmentStreams { get; set; }
        public EmailFeedbackView? EmailFeedback { get; set; }
        public string ActionName { get; set; }
        public int EmailTemplateId { get; set; }
        /// <summary>
        /// When set, BuildDevicesRelatedActionRequest takes the associated ids from these devices,
        /// and EmailsBucket joins them across all its requests.
        /// </summary>
        public IEnumerable<IDevice>? AffectedDevices { get; set; }
    }
}
